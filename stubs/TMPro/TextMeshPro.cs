// Stands in for TextMesh Pro: the UI text component holds its text, font and style (nothing drawn).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        public virtual string text { get => m_text; set { m_text = value ?? ""; SetVerticesDirty(); } }
        public TMP_FontAsset font { get => m_fontAsset; set { m_fontAsset = value; SetAllDirty(); } }
        public float fontSize = 36f;
        public void SetText(string text) => this.text = text;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
