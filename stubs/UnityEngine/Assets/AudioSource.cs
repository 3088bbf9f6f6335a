// Part of the stand-in for the Unity engine (assets): plays a clip silently; it is playing until
// the clip's length has passed (at pitch speed, in unscaled time, as audio runs).
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;

        [System.NonSerialized] bool m_Playing;
        [System.NonSerialized] float m_Position;   // seconds into the clip at m_Stamp
        [System.NonSerialized] float m_Stamp;      // Time.unscaledTime of the last update of m_Position

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set { Advance(); m_Pitch = value; }
        }

        // Playback position in seconds; set before Play to start there.
        public float time
        {
            get { Advance(); return m_Position; }
            set
            {
                Advance();
                m_Position = Mathf.Max(0f, value);
            }
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return m_Playing;
            }
        }

        // A disabled or inactive source does not play. Playing again while playing restarts it.
        public void Play()
        {
            Advance();
            if (!isActiveAndEnabled || m_Clip == null) return;
            if (m_Playing || m_Position >= m_Clip.length) m_Position = 0f;
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Position = 0f;
            m_Stamp = Time.unscaledTime;
        }

        void Advance()
        {
            float now = Time.unscaledTime;
            float dt = now - m_Stamp;
            m_Stamp = now;
            if (!m_Playing) return;
            if (!isActiveAndEnabled || m_Clip == null)
            {
                Stop();
                return;
            }
            if (dt > 0f) m_Position += dt * Mathf.Abs(m_Pitch);
            if (m_Position >= m_Clip.length)
            {
                m_Playing = false;
                m_Position = 0f;
            }
        }
    }
}
