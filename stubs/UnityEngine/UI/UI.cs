// Stand-in for UnityEngine.UI, UnityEngine.EventSystems and TMPro (Unity's UI): plain components in the hierarchy.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    // UI components live on a RectTransform (AddComponent gives the GameObject one).
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's Graphic, this one draws nothing. Setting color or raycastTarget only stores
    /// the value and marks nothing dirty.
    /// </summary>
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }
    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        float fill = 1f;
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public bool preserveAspect { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
    }

    /// <summary>
    /// Unity's Button invokes onClick on pointer clicks and submit events. This Button handles no
    /// input events, so onClick runs only when code calls Invoke on it.
    /// </summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new();
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        string value = "";
        public Text textComponent { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new();
        public OnChangeEvent onValueChanged { get; set; } = new();
        public int characterLimit { get; set; }
        /// <summary>
        /// isFocused is fixed at false here, whereas Unity's InputField reports whether it is being
        /// edited.
        /// </summary>
        public bool isFocused => false;
        // Setting the text shows it in the text component and raises onValueChanged, as Unity does.
        public string text
        {
            get => value;
            set
            {
                var n = value ?? "";
                if (characterLimit > 0 && n.Length > characterLimit) n = n.Substring(0, characterLimit);
                if (n == this.value) return;
                this.value = n;
                if (textComponent != null) textComponent.text = n;
                onValueChanged.Invoke(n);
            }
        }
    }

    /// <summary>
    /// Unity's layout groups, ContentSizeFitter and ScrollRect move and resize children. These only
    /// store their settings and never arrange, resize or scroll anything.
    /// </summary>
    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new();
        public TextAnchor childAlignment { get; set; }
    }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
    }

    public class Mask : UIBehaviour { }
    public class RectMask2D : UIBehaviour { }
    public class Shadow : UIBehaviour { public Vector2 effectDistance { get; set; } = new(1f, -1f); }
    public class Outline : Shadow { }

    // Host API: the player's eyes and hands on the uGUI.
    public static class UiHost
    {
        static string Label(Component c) => c is Text t ? t.text : c is TMPro.TMP_Text m ? m.text : null;

        // Clicks the active, interactable Button that Find gives.
        public static bool Click(string text)
        {
            var b = Find(text);
            if (b == null || !b.interactable) return false;
            b.onClick.Invoke();
            return true;
        }

        // The active Button whose label GUI.Labels clicks by `text`, the whole label first, then an interactable one. "ROW > TEXT"
        // takes the first such button after a label starting with ROW (else containing it) in the label's
        // row, or the button that label is on.
        public static Button Find(string text)
        {
            int gt = text.IndexOf(" > ");
            string row = gt < 0 ? null : text.Substring(0, gt).Trim();
            text = (gt < 0 ? text : text.Substring(gt + 3)).Trim();
            bool Has(Button b, System.Func<string, bool> label) => b != null && b.enabled && System.Array.Exists(b.GetComponentsInChildren<Graphic>(false), c => c.enabled && Label(c) is string s && label(s));
            bool Is(Button b) => Has(b, s => GUI.Labels(s, text));
            var found = new List<(int rank, Button b)>();
            foreach (var g in GameObject.Walk(false))
            {
                if (row == null) { found.AddRange(g.GetComponents<Button>().Where(Is).Select(b => (0, b))); continue; }
                foreach (var c in g.GetComponents<Graphic>())
                {
                    string s = Label(c) is string l ? GUI.Strip(l).Trim() : "";
                    int rank = s.StartsWith(row) ? 0 : s.Contains(row) ? 2 : -1;
                    if (rank < 0 || c.transform.parent == null) continue;
                    var own = c.GetComponentInParent<Button>();
                    var ts = c.transform.parent.GetComponentsInChildren<Transform>(false);
                    var b = own != null ? (Is(own) ? own : null) : ts.Skip(System.Array.IndexOf(ts, c.transform) + 1).Select(t => t.GetComponent<Button>()).FirstOrDefault(Is);
                    if (b != null) found.Add((rank, b));
                }
            }
            return found.OrderBy(f => f.rank).ThenBy(f => Has(f.b, s => GUI.Strip(s).Trim() == text) ? 0 : 1).ThenBy(f => f.b.interactable ? 0 : 1).Select(f => f.b).FirstOrDefault();
        }

        // The texts of every Text/TMP_Text active in the hierarchy, tags stripped, in hierarchy order;
        // an image with a named sprite shows as [name].
        public static List<string> VisibleTexts()
        {
            var r = new List<string>();
            foreach (var g in GameObject.Walk(false))
                foreach (var c in g.GetComponents<Graphic>())
                    if (c.enabled && Label(c) is string s && GUI.Strip(s).Trim() is var t && t.Length > 0) r.Add(t);
                    else if (c.enabled && c is Image im && im.sprite != null && im.sprite.name.Length > 0) r.Add("[" + im.sprite.name + "]");
            return r;
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.MaskableGraphic { public string text { get; set; } = ""; }
    public class TextMeshProUGUI : TMP_Text { }
}
