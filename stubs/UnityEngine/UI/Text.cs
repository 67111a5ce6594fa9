// Stand-in for the Unity engine's legacy Text (UnityEngine.UI): holds its text and style; nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
    }
}
