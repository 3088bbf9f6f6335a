/*
 * Ship display component holding a fire sprite and a smoke particle system.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPShip : MonoBehaviour {
    public Image FireSprite;
    public ParticleSystem SmokeParticles;

    public void Update() {
        
    }
}
