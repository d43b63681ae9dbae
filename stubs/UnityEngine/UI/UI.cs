// Stand-in for UnityEngine.UI, UnityEngine.EventSystems and TMPro (Unity's UI): plain components in the hierarchy.
using System.Collections.Generic;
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

        // Clicks the active, interactable Button whose label (tags stripped) is `text`;
        // "ROW > TEXT" clicks it only in a row (the button's parent) showing a text that contains ROW.
        public static bool Click(string text)
        {
            int gt = text.IndexOf(" > ");
            string row = gt < 0 ? null : text.Substring(0, gt).Trim();
            if (gt >= 0) text = text.Substring(gt + 3);
            foreach (var g in GameObject.Walk(false))
                foreach (var b in g.GetComponents<Button>())
                {
                    if (!b.enabled || !b.interactable) continue;
                    if (row != null && !System.Array.Exists(b.transform.parent.GetComponentsInChildren<Text>(false), t => GUI.Strip(t.text).Contains(row))) continue;
                    foreach (var c in b.GetComponentsInChildren<Graphic>(false))
                        if (c.enabled && Label(c) is string s && GUI.Strip(s).Trim() == text.Trim()) { b.onClick.Invoke(); return true; }
                }
            return false;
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
