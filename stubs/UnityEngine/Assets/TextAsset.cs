// Part of the stand-in for the Unity engine (assets): a text file asset.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string m_Text;

        public TextAsset(string text) { m_Text = text ?? ""; }

        public string text { get { return m_Text; } }
    }
}
