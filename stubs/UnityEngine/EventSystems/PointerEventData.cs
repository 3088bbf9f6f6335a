// Part of the stand-in for the Unity engine (EventSystems): the data of one pointer event.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
            useDragThreshold = true;
        }

        // Screen position of the pointer and its movement since the last event.
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public bool useDragThreshold { get; set; }
    }

    // Only the type: a PointerEventData is made for one.
    public class EventSystem : UIBehaviour
    {
    }
}
