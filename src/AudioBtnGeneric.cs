/*
 * Plays the shared button-down and button-up sounds from the scene's AudioManager when this UI
 * element is pressed and released.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class AudioBtnGeneric : UIBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        Scene.Instance.AudioManager.ButtonDown.PlayOrNull();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Scene.Instance.AudioManager.ButtonUp.PlayOrNull();
    }
}
