/*
 * Holds a planet's name plus its planet and slime sprites, set in the inspector.
 */
using UnityEngine;

public class Planet : MonoBehaviour
{
    public string Name;
    public Sprite PlanetSprite;

    public Sprite SlimeSprite;
}
