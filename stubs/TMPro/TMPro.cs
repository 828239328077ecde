// Stand-in for TextMesh Pro (TMPro): nothing is drawn; the text components keep their text and color, and
// TMP_InputField keeps its text and fires its events as in Unity.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;

        public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }

        public void SetText(string text)
        {
            this.text = text;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? string.Empty;
                if (m_Text == newText) return;
                m_Text = newText;
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }
}
