// Part of the stand-in for the Unity engine (UI): a button; a click calls its onClick listeners.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler
    {
        // The listeners the scene binds to the button (the host adds them).
        public class ButtonClickedEvent
        {
            readonly List<Action> m_Listeners = new List<Action>();

            public void AddListener(Action call) { m_Listeners.Add(call); }

            public void Invoke()
            {
                foreach (var call in m_Listeners.ToArray())
                    call();
            }
        }

        [NonSerialized] readonly ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } }

        // Only an active, enabled and interactable button clicks.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !interactable) return;
            m_OnClick.Invoke();
        }
    }
}
