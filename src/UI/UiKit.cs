using System;
using UnityEngine;
using UnityEngine.UI;

namespace RagnarokValheim.UI
{
    /// <summary>
    /// Peças de interface (uGUI) do painel RO e das barras: textos, botões, linhas, ícones e
    /// barras de progresso. Largura ou altura -1 = livre (o layout ou o conteúdo decide).
    /// </summary>
    public static class UiKit
    {
        public static readonly Color Gold = new Color(1f, 0.84f, 0f);
        public static readonly Color Muted = new Color(0.63f, 0.63f, 0.63f);
        public static readonly Color ExpBase = new Color(0.35f, 0.72f, 0.35f);
        public static readonly Color ExpJob = new Color(0.9f, 0.6f, 0.2f);

        private static GameObject _tooltipPrefab;

        /// <summary>Handle of a bar made by MakeBar.</summary>
        public class Bar
        {
            public RectTransform Fill;
            public Text Caption;

            /// <summary>The fill is anchored from the left edge to the fraction, clamped to 0..1.</summary>
            public void Set(float fraction, string text)
            {
                Fill.anchorMax = new Vector2(Mathf.Clamp01(fraction), 1f);
                Caption.text = text;
            }
        }

        /// <summary>Remembers the game's tooltip prefab; Tooltip hands it to every UITooltip it adds.</summary>
        public static void SetTooltipPrefab(GameObject prefab) { _tooltipPrefab = prefab; }

        public static RectTransform Box(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        /// <summary>Horizontal row of fixed height; children keep their own widths, centred vertically.</summary>
        public static RectTransform Row(Transform parent, float height, float spacing)
        {
            var rt = Box(parent, "row");
            var h = rt.gameObject.AddComponent<HorizontalLayoutGroup>();
            h.spacing = spacing;
            h.childAlignment = TextAnchor.MiddleLeft;
            h.childControlWidth = true;
            h.childControlHeight = true;
            h.childForceExpandWidth = false;
            h.childForceExpandHeight = false;
            Size(rt.gameObject, -1f, height);
            return rt;
        }

        /// <summary>Vertical column: children take the full width and their own height; padding is the same on every side.</summary>
        public static VerticalLayoutGroup VLayout(GameObject go, float spacing, int padding = 0)
        {
            var v = go.AddComponent<VerticalLayoutGroup>();
            v.spacing = spacing;
            v.padding = new RectOffset(padding, padding, padding, padding);
            v.childControlWidth = true;
            v.childControlHeight = true;
            v.childForceExpandWidth = true;
            v.childForceExpandHeight = false;
            return v;
        }

        public static Text Label(Transform parent, string text, int fontSize, Color color, float width = -1f, float height = -1f,
            TextAnchor anchor = TextAnchor.MiddleLeft)
        {
            var rt = Box(parent, "label");
            var t = rt.gameObject.AddComponent<Text>();
            t.text = text;
            t.fontSize = fontSize;
            t.color = color;
            t.alignment = anchor;
            t.supportRichText = true;
            Size(rt.gameObject, width, height);
            return t;
        }

        /// <summary>Button with a background image and a centred label; a click runs onClick.</summary>
        public static Button Btn(Transform parent, string text, float width, float height, Action onClick, int fontSize = 15)
        {
            var rt = Box(parent, "button");
            var bg = rt.gameObject.AddComponent<Image>();
            bg.color = new Color(0.32f, 0.22f, 0.12f, 0.95f);
            var b = rt.gameObject.AddComponent<Button>();
            b.targetGraphic = bg;
            b.onClick.AddListener(() => onClick());
            Size(rt.gameObject, width, height);
            var label = Label(rt, text, fontSize, Color.white, -1f, -1f, TextAnchor.MiddleCenter);
            label.raycastTarget = false;
            Stretch(label.rectTransform);
            return b;
        }

        /// <summary>Square image; a null sprite leaves an empty square that callers tint.</summary>
        public static Image Icon(Transform parent, Sprite sprite, float size)
        {
            var rt = Box(parent, "icon");
            var img = rt.gameObject.AddComponent<Image>();
            img.sprite = sprite;
            img.preserveAspect = true;
            Size(rt.gameObject, size, size);
            return img;
        }

        /// <summary>Background, fill and a centred caption. Width -1 takes the rest of the row.</summary>
        public static Bar MakeBar(Transform parent, float width, float height, Color fill, int fontSize)
        {
            var rt = Box(parent, "bar");
            rt.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.55f);
            Size(rt.gameObject, width, height);
            if (width < 0f) Flexible(rt.gameObject);
            var f = Box(rt, "fill");
            Stretch(f);
            var fi = f.gameObject.AddComponent<Image>();
            fi.color = fill;
            fi.raycastTarget = false;
            var bar = new Bar { Fill = f, Caption = Label(rt, "", fontSize, Color.white, -1f, -1f, TextAnchor.MiddleCenter) };
            bar.Caption.raycastTarget = false;
            Stretch(bar.Caption.rectTransform);
            bar.Set(0f, "");
            return bar;
        }

        /// <summary>
        /// Fixes the size for layouts (LayoutElement min and preferred) and for parents without
        /// one (sizeDelta). A -1 side is left free.
        /// </summary>
        public static void Size(GameObject go, float width, float height)
        {
            var le = Layout(go);
            var rt = (RectTransform)go.transform;
            var sd = rt.sizeDelta;
            if (width >= 0f) { le.minWidth = width; le.preferredWidth = width; sd.x = width; }
            if (height >= 0f) { le.minHeight = height; le.preferredHeight = height; sd.y = height; }
            rt.sizeDelta = sd;
        }

        /// <summary>Fills the parent: anchors 0..1 and zero offsets.</summary>
        public static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        /// <summary>Takes the width left over in a row (spacers, long labels).</summary>
        public static void Flexible(GameObject go) { Layout(go).flexibleWidth = 1f; }

        /// <summary>The game's hover tooltip on target, with the prefab given to SetTooltipPrefab.</summary>
        public static void Tooltip(GameObject target, string title, string text)
        {
            var tip = target.GetComponent<UITooltip>();
            if (tip == null) tip = target.AddComponent<UITooltip>();
            tip.m_tooltipPrefab = _tooltipPrefab;
            tip.m_topic = title;
            tip.m_text = text;
        }

        private static LayoutElement Layout(GameObject go)
        {
            var le = go.GetComponent<LayoutElement>();
            return le != null ? le : go.AddComponent<LayoutElement>();
        }
    }
}
