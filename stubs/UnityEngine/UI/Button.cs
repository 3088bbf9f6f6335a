// Part of the stand-in for the Unity engine (UI): a button. The scene's bindings are delivered by
// the host as presses of the bound method, so a click here has nothing more to call.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler
    {
        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }
    }
}
