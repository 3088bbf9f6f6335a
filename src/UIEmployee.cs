/*
 * One hire row for larvae level Index. It shows that level's cost, offers the button only while
 * the current level equals Index and the cost is affordable, and swaps to a bouncing hired marker
 * once the level passes Index.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIEmployee : MonoBehaviour
{
    public Button BTN_Hire;
    public RectTransform RT_Hired;
    public AudioSourceRandomizer Sound_Hired;
    public DynamicTextSet DynamicText;

    [NonSerialized]
    public int Index;

    public void Initialise(int index)
    {
        Index = index;

        DynamicText.Require();
        // The displayed id is one-based.
        DynamicText.SetDynamic("Id", Index + 1);
    }

    public void Update()
    {
        var game = Game.Instance;
        var larvae = game.Larvae;

        var cost = larvae.Cost_Level(Index);

        DynamicText.SetDynamic("Cost", UIGame.StringifyValue(cost.Amount));
        DynamicText.Push();

        BTN_Hire.interactable = game.Larvae.Level == Index && game.CanAfford(cost);
        BTN_Hire.gameObject.SetActive(game.Larvae.Level <= Index);

        RT_Hired.gameObject.SetActive(game.Larvae.Level > Index);

        float animTime = larvae.TimeSinceLevel(Index+1);

        // The bounce covers the first 3 seconds after reaching level Index+1.
        RT_Hired.transform.localScale = Vector3.one * 
            Easing.Bounce2(0f, 1f, 4, 1.5f, 4f * Mathf.InverseLerp(0f, 3f, animTime), 0.4f);
    }

    public void Hire()
    {
        if (Game.Instance.Larvae.LevelUp(true))
            AudioSourceRandomizerExt.PlayOrNull(Sound_Hired);
    }
}
