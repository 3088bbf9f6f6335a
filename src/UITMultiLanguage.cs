/*
 * Writes the MultiLang value into the Text component on the same object once, in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class UITMultiLanguage : MonoBehaviour
{
    public MultiLang Text;

    public void Awake()
    {
        GetComponent<Text>().text = Text;
    }
}
