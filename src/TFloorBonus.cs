/*
 * Holds one floor bonus's settings and look: Initialise tints its graphics from the floor's meta
 * colour through ShiftRed, ClickWifi shows a fixed information popup, and SetVisibility switches
 * its particle objects.
 */
using UnityEngine;
using UnityEngine.UI;

public class TFloorBonus : MonoBehaviour {
    public enum Effects {
        FivePercent,
        Double
    }

    public Effects Effect;
    public string Description;
    public Sprite Icon;
    public int AreaIndex;
    public bool IsFloating;
    public Graphic[] Graphics;
    public ParticleSystem[] Particles;


    public string Name {
        get { return name; }
    }

    public void Initialise(UITowerFloor floor) {
        for (var i = 0; i < Graphics.Length; i++)
            Graphics[i].color = Graphics[i].color.ShiftRed(floor.Meta.Color);
    }

    public void ClickWifi() {
        Game.Instance.ShowInformation("Wifi", "Wifi gives your entire hotel a 5% bonus!",
            Currency.None, Icon);
    }

    public void SetVisibility(float visibility) {
        // Particles are on only while visibility is below one half: 0.3 turns them on, 0.5 or more
        // turns them off.
        var state = visibility < 0.5f;
        for (var i = 0; i < Particles.Length; i++)
            Particles[i].gameObject.SetActive(state);
    }
}
