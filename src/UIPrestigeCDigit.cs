/*
 * Holds the text, reward image and light graphic of one display digit.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPrestigeCDigit : MonoBehaviour
{

    public Text Text;
    public Image Reward;
    public Graphic Light;
}
