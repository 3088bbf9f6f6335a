/*
 * Plays the assigned down and up sounds on pointer press and release; either one may be left
 * unassigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AudioPointerDown : UIBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public AudioSourceRandomizer DownAudio;
    public AudioSourceRandomizer UpAudio;
    public void OnPointerDown(PointerEventData eventData)
    {
        if (DownAudio != null)
        {

            DownAudio.Play();
        }
        
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (UpAudio != null)
        {
            UpAudio.Play();
        }
    }
}
