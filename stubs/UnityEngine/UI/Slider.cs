// Part of the stand-in for the Unity engine (UI): a bar with a value from 0 to 1; the fill rect's
// anchors follow the value along the direction; a change of the value raises onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom,
        }

        [SerializeField] RectTransform m_FillRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_Value;

        // The range is Unity's default, 0 to 1.
        const float k_MinValue = 0f;
        const float k_MaxValue = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public RectTransform fillRect
        {
            get { return m_FillRect; }
            set { m_FillRect = value; UpdateVisuals(); }
        }

        public Direction direction
        {
            get { return m_Direction; }
            set
            {
                if (m_Direction == value) return;
                m_Direction = value;
                UpdateVisuals();
            }
        }

        public float value
        {
            get { return m_Value; }
            set
            {
                value = Mathf.Clamp(value, k_MinValue, k_MaxValue);
                if (m_Value == value) return;
                m_Value = value;
                UpdateVisuals();
                onValueChanged.Invoke(value);
            }
        }

        // The fill spans from the start edge of the direction to the value.
        void UpdateVisuals()
        {
            if (m_FillRect == null) return;
            float n = Mathf.InverseLerp(k_MinValue, k_MaxValue, m_Value);
            bool vertical = m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
            bool reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            float from = reverse ? 1f - n : 0f;
            float to = reverse ? 1f : n;
            Vector2 min = vertical ? new Vector2(0f, from) : new Vector2(from, 0f);
            Vector2 max = vertical ? new Vector2(1f, to) : new Vector2(to, 1f);
            m_FillRect.anchorMin = min;
            m_FillRect.anchorMax = max;
        }
    }
}
