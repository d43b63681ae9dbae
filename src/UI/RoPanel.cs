/*
 * Adds a "Ragnarok" window to Valheim's inventory screen. A Harmony postfix on InventoryGui.Awake
 * attaches one RoPanel to the inventory object and clones the inventory's Skills tab button so
 * that it opens this window. On the first open, the panel builds a wood window with its own tab
 * bar and a scrolling content column. Rebuild draws every page from scratch: it clears the
 * content, recolors the tabs and dispatches on _page, and button callbacks change game or config
 * state and then call Rebuild again. While the window is visible, Update compares a signature
 * string every 0.3 s and rebuilds only when it changes. Static entry points for the hotkey, Kafra
 * stations and outside refreshes all go through the single Instance.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using RagnarokValheim.Content;
using RagnarokValheim.Core;
using RagnarokValheim.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RagnarokValheim.UI
{
    /// <summary>Janela Ragnarok: uma aba inserida dentro da janela de inventário do Valheim.</summary>
    public class RoPanel : MonoBehaviour
    {
        /// <summary>
        /// Set by Setup after each InventoryGui.Awake. Every static entry point checks it for null
        /// first, so nothing here responds until an inventory GUI has awakened.
        /// </summary>
        public static RoPanel Instance;

        /// <summary>
        /// Root of the window, created lazily by BuildWindow on the first Open. Its active flag is
        /// what Toggle, Update, RefreshIfOpen and OpenFromHotkey treat as "window open".
        /// </summary>
        private GameObject _window;
        /// <summary>
        /// Scrolled column that every page builder fills. Rebuild destroys all of its children
        /// before drawing a page, so nothing on a page outlives one rebuild.
        /// </summary>
        private RectTransform _content;
        /// <summary>
        /// Last page shown. It is kept while the window is closed, so Toggle and the hotkey reopen
        /// the same page.
        /// </summary>
        private Page _page = Page.Status;
        /// <summary>
        /// Signature taken at the start of each Rebuild. Update redraws only when a freshly
        /// computed signature differs from this one.
        /// </summary>
        private string _signature;
        /// <summary>
        /// Countdown in seconds for the throttled check in Update. It starts at zero, so the first
        /// visible frame checks at once and then every 0.3 s.
        /// </summary>
        private float _refresh;
        /// <summary>
        /// _tabServer holds the "Servidor" button, which is visible only for the host.
        /// </summary>
        private Button _tabStatus, _tabSkills, _tabEquip, _tabServer, _tabJournal, _tabWiki;
        /// <summary>
        /// Sub-tab index on the Coleções page, set only by the sub-tab buttons, so it ranges over
        /// the JournalSections indexes 0 to 5.
        /// </summary>
        private int _journalSection;
        /// <summary>
        /// Sub-tab index on the Wiki page. Index 2 draws the world sections inline, and any value
        /// from 4 up falls to the cards view.
        /// </summary>
        private int _wikiSection;
        /// <summary>
        /// Station handed over by OpenKafra. BuildKafra measures the player's distance to it before
        /// offering any service.
        /// </summary>
        private RoStation _kafra;
        /// <summary>
        /// Sub-tab labels. Their index order must match the switch in BuildJournal: 0 journey, 1
        /// food, 2 quests, 3 achievements, 4 card album, 5 group.
        /// </summary>
        private static readonly string[] JournalSections = { "Jornada", "Alimentos", "Missões", "Conquistas", "Álbum de cartas", "Grupo" };
        /// <summary>
        /// Experience bars on the Status page, each paired with true for the base bar and false for
        /// the job bar. UpdateLive refreshes them in place, and Rebuild empties the list together
        /// with the content.
        /// </summary>
        private readonly List<KeyValuePair<UiKit.Bar, bool>> _expBars = new List<KeyValuePair<UiKit.Bar, bool>>();

        /// <summary>Novidades do update — aparecem no Guia para quem já tinha o mod (uma vez).</summary>
        public static readonly string[] News = new[]
        {
            "<b>Jornada:</b> Coleções → Jornada tem um capítulo por bioma com tarefas e recompensa; o próximo objetivo aparece no rastreador. Marcos de nível em 30/50/70/90/120/150.",
            "<b>Nível recomendado</b> nos portais, no mapa e na Kafra (aviso ao entrar muito abaixo).",
            "<b>Relíquias de classe:</b> Sacerdote/Arcebispo (cura com regeneração, mais alcance), Bardo/Trovador (aura maior, flechas que deixam lento), Mercenário/Sicário (sangramento, sombra sempre crítica). Basta ter no inventário.",
            "<b>Mudança de classe dá presente:</b> 1ª classe = arma de classe I; 2ª e 3ª = relíquia, Essências e Emblemas.",
            "<b>Forja estágios V e VI</b> (A Rainha e Fader) para todas as linhas.",
            "<b>Conjuntos de classe intermediários</b> (Pântano em diante). Bônus de conjunto de classe agora só valem para a família certa; drops favorecem as classes do grupo (70%).",
            "<b>Emblemas de Classe:</b> caem de MVPs; troque na Kafra pela peça que falta ou por uma relíquia perdida.",
            "<b>Torre:</b> desafios de classe nos andares de chefe (Emblemas, títulos e Aura da Torre).",
            "<b>Correção:</b> concluir uma instância no céu agora conta como masmorra concluída.",
        };

        /// <summary>
        /// Food and Kafra have no tab button of their own. Food is drawn as a journal sub-section
        /// and lights the Coleções tab. Kafra is reached only through OpenKafra.
        /// </summary>
        public enum Page { Status, Skills, Equip, Food, Journal, Wiki, Kafra, Server }

        /// <summary>
        /// Harmony runs the nested Postfix after every InventoryGui.Awake, so each new inventory
        /// GUI gets its own tab button and panel component.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "Awake")]
        private static class InventoryAwakePatch
        {
            /// <summary>
            /// Any exception from Setup is logged as a warning and swallowed. The inventory's own
            /// Awake therefore finishes even if the tab cannot be created.
            /// </summary>
            private static void Postfix(InventoryGui __instance)
            {
                try { Setup(__instance); }
                catch (Exception ex) { Plugin.Log.LogWarning("Falha ao criar a aba Ragnarok: " + ex); }
            }
        }

        /// <summary>
        /// GetComponentInChildren with true also searches inactive children, so the tooltip is
        /// found while the inventory is hidden. Its prefab is handed to UiKit before any tooltip on
        /// this window is created.
        /// </summary>
        private static void Setup(InventoryGui gui)
        {
            // copia o tooltip do Valheim para as strings da aba funcionarem no hover
            var tip = gui.GetComponentInChildren<UITooltip>(true);
            // When the inventory has no UITooltip, no prefab is handed over and setup continues
            // anyway.
            if (tip != null) UiKit.SetTooltipPrefab(tip.m_tooltipPrefab);
            // Overwrites any earlier Instance, so static calls always reach the panel on the
            // newest inventory GUI.
            Instance = gui.gameObject.AddComponent<RoPanel>();
            Instance.CreateTabButton(gui);
        }

        /// <summary>Duplica o botão de Habilidades do inventário para abrir a janela Ragnarok.</summary>
        private void CreateTabButton(InventoryGui gui)
        {
            // Tab buttons are looked for only under m_infoPanel. Without it, no button is added,
            // but the window can still be reached through OpenFromHotkey and OpenKafra, which call
            // Open directly.
            var originalParent = gui.m_infoPanel;
            if (originalParent == null) return;
            Button template = null;
            // Collects the inventory's tab buttons: any button whose persistent onClick targets a
            // method starting with "OnOpen". The Contains check keeps a button with several such
            // listeners from being added twice.
            var tabs = new List<Button>();
            foreach (var b in originalParent.GetComponentsInChildren<Button>(true))
            {
                // Only persistent, inspector-set listeners are visible through
                // GetPersistentMethodName. Listeners added at runtime are not counted here.
                for (var i = 0; i < b.onClick.GetPersistentEventCount(); i++)
                {
                    var m = b.onClick.GetPersistentMethodName(i);
                    if (m != null && m.StartsWith("OnOpen") && !tabs.Contains(b)) tabs.Add(b);
                    // The button wired to OnOpenSkills becomes the template. If more than one
                    // matches, the last one found wins.
                    if (m == "OnOpenSkills") template = b;
                }
            }
            if (template == null) { Plugin.Log.LogWarning("Botão de Habilidades do inventário não encontrado."); return; }
            // Cloning into the template's own parent keeps its size, sprites, background and
            // tooltip component.
            var go = Instantiate(template.gameObject, template.transform.parent);
            go.name = "RO_TabButton";
            var button = go.GetComponent<Button>();
            // Instantiate copies the persistent OnOpenSkills call along with the button. The event
            // is therefore replaced by an empty one before Toggle is added; otherwise one click
            // would also open the Skills panel.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(Toggle);
            // Under a layout group, moving the clone to the last sibling lets the group place it
            // after the existing tabs. Without a layout group, the position is computed by hand,
            // and only when at least two tabs exist to measure a spacing; with fewer, the clone
            // stays where the template is.
            if (template.transform.parent.GetComponent<LayoutGroup>() != null) go.transform.SetAsLastSibling();
            else if (tabs.Count >= 2)
            {
                // Sorts tabs in reading order. When two tabs differ more in x than in y, they are
                // ordered left to right; otherwise top to bottom, larger y first. Example: tabs at
                // (0,0) and (120,2) compare by x, so 0 comes before 120.
                tabs.Sort((left, right) =>
                {
                    var pa = ((RectTransform)left.transform).anchoredPosition;
                    var pb = ((RectTransform)right.transform).anchoredPosition;
                    return Mathf.Abs(pa.x - pb.x) > Mathf.Abs(pa.y - pb.y) ? pa.x.CompareTo(pb.x) : pb.y.CompareTo(pa.y);
                });
                // The clone is placed one step past the last tab, using the gap between the first
                // two tabs as the step. Example: tabs at x = 0, 110 and 220 give a step of
                // (110,0), so the clone lands at x = 330.
                var a = (RectTransform)tabs[0].transform;
                var b = (RectTransform)tabs[1].transform;
                var last = (RectTransform)tabs[tabs.Count - 1].transform;
                ((RectTransform)go.transform).anchoredPosition = last.anchoredPosition + (b.anchoredPosition - a.anchoredPosition);
            }

            // The first tab other than the template serves as the reference for telling the
            // tab-specific icon apart from the background images all tabs share.
            Button reference = null;
            foreach (var t in tabs) if (t != template) { reference = t; break; }
            var images = go.GetComponentsInChildren<Image>(true);
            var templateImages = template.GetComponentsInChildren<Image>(true);
            var referenceImages = reference != null ? reference.GetComponentsInChildren<Image>(true) : null;
            RectTransform textSlot = null;
            // Images are matched by child index, stopping at the shorter of the clone's and the
            // template's lists. An image whose sprite differs between the template and the
            // reference tab is taken as the icon; with no reference tab, any image that is not the
            // button's targetGraphic counts as the icon. Each icon image is hidden, and the first
            // one's rect becomes the slot for the "RO" label.
            for (var i = 0; i < images.Length && i < templateImages.Length; i++)
            {
                var iconDiffers = referenceImages != null && i < referenceImages.Length
                    ? templateImages[i].sprite != referenceImages[i].sprite
                    : images[i] != button.targetGraphic;
                if (!iconDiffers) continue;
                if (textSlot == null) textSlot = images[i].rectTransform;
                images[i].enabled = false;
            }
            // The label goes into the icon's parent, with the icon's anchors, pivot, position and
            // size copied, so it sits exactly where the icon was. If no icon was found, it is
            // stretched over the whole button.
            var parent = textSlot != null ? textSlot.parent : go.transform;
            var label = UiKit.Label(parent, "<b>RO</b>", 34, new Color(0.96f, 0.64f, 0.22f), -1f, -1f, TextAnchor.MiddleCenter);
            if (textSlot != null)
            {
                label.rectTransform.anchorMin = textSlot.anchorMin;
                label.rectTransform.anchorMax = textSlot.anchorMax;
                label.rectTransform.pivot = textSlot.pivot;
                label.rectTransform.anchoredPosition = textSlot.anchoredPosition;
                label.rectTransform.sizeDelta = textSlot.sizeDelta;
            }
            else UiKit.Stretch(label.rectTransform);
            // Every TextMeshPro text inherited from the template, inactive ones included, now
            // reads "Ragnarok".
            foreach (var t in go.GetComponentsInChildren<TMP_Text>(true)) t.text = "Ragnarok";
            // The tooltip topic and text are rewritten only when the cloned button carries a
            // UITooltip.
            var tip = go.GetComponent<UITooltip>();
            if (tip != null)
            {
                tip.m_topic = "Ragnarok";
                tip.m_text = "Status, atributos e habilidades (tecla K)";
            }
        }

        /// <summary>
        /// Closes the window if it is showing. Otherwise it reopens the last page through Open,
        /// which builds the window on first use.
        /// </summary>
        public void Toggle()
        {
            if (_window != null && _window.activeSelf) _window.SetActive(false);
            else Open(_page);
        }

        public void Open(Page page)
        {
            // The window is built before it is activated. SetAsLastSibling draws it above the
            // other panels under the same parent, and Rebuild then fills in the page.
            _page = page;
            if (_window == null) BuildWindow();
            _window.SetActive(true);
            _window.transform.SetAsLastSibling();
            Rebuild();
        }

        /// <summary>Chamada quando algo muda de fora da aba (ex.: equipamento vestido/tirado) — atualiza na hora.</summary>
        public static void RefreshIfOpen()
        {
            // Does nothing while the window is closed or not yet built. Rebuild itself still
            // returns early until RoPlayer.Ready.
            if (Instance != null && Instance._window != null && Instance._window.activeSelf) Instance.Rebuild();
        }

        /// <summary>Atalho: se o inventário estiver aberto, alterna a aba; se estiver fechado, só abre o inventário
        /// (a aba Ragnarok aparece junto com ele). Assim as duas janelas nunca ficam abertas ao mesmo tempo.</summary>
        public static void OpenFromHotkey()
        {
            if (InventoryGui.instance == null || Instance == null) return;
            // Pressing the hotkey while the tab is showing hides the whole inventory, not just the
            // tab.
            if (InventoryGui.IsVisible() && Instance._window != null && Instance._window.activeSelf)
            {
                InventoryGui.instance.Hide();
                return;
            }
            // When the inventory is closed, it is opened with no container before the tab is
            // opened on top of it.
            if (!InventoryGui.IsVisible()) InventoryGui.instance.Show(null, 1);
            // The Kafra page is swapped for Status because that page needs a station set by
            // OpenKafra and a player within range of it.
            if (Instance._page == Page.Kafra) Instance._page = Page.Status;
            Instance.Open(Instance._page);
        }

        private void BuildWindow()
        {
            // The window is parented beside the inventory's player panel when that panel has a
            // parent, or else to the inventory GUI itself, so it lives in the inventory's canvas.
            var gui = InventoryGui.instance;
            var parent = gui.m_player != null && gui.m_player.parent != null ? gui.m_player.parent : gui.transform;
            // Jotunn's GUIManager builds a wood panel of 960 × 680, centered on its parent and
            // shifted 30 px down.
            _window = GUIManager.Instance.CreateWoodpanel(parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(0f, -30f), 960f, 680f, true);
            _window.name = "RO_Window";

            var panel = _window.transform;

            // barra de abas
            var tabs = UiKit.Row(panel, 40f, 8f);
            // The tab bar stretches across the top edge, inset 20 px on each side and spanning
            // from 18 to 58 px below the top.
            tabs.anchorMin = new Vector2(0f, 1f);
            tabs.anchorMax = new Vector2(1f, 1f);
            tabs.pivot = new Vector2(0.5f, 1f);
            tabs.offsetMin = new Vector2(20f, -58f);
            tabs.offsetMax = new Vector2(-20f, -18f);
            UiKit.Label(tabs, "<b>Ragnarok</b>", 24, UiKit.Gold, 125f, 40f);
            _tabStatus = UiKit.Btn(tabs, "Status", 105f, 36f, () => Open(Page.Status));
            _tabSkills = UiKit.Btn(tabs, "Habilidades", 130f, 36f, () => Open(Page.Skills));
            _tabEquip = UiKit.Btn(tabs, "Equipamentos", 140f, 36f, () => Open(Page.Equip));
            _tabJournal = UiKit.Btn(tabs, "Coleções", 115f, 36f, () => Open(Page.Journal));
            _tabServer = UiKit.Btn(tabs, "Servidor", 105f, 36f, () => Open(Page.Server));
            // The server tab is created for everyone but shown only on the host. Rebuild repeats
            // this check every time, so a change in host state is picked up on the next redraw.
            _tabServer.gameObject.SetActive(IsHost);
            _tabWiki = UiKit.Btn(tabs, "Wiki e Guia", 125f, 36f, () => Open(Page.Wiki));
            // A flexible spacer takes the free width and pushes the close button to the right end
            // of the row.
            var spacer = UiKit.Box(tabs, "spacer");
            UiKit.Flexible(spacer.gameObject);
            // The close button only deactivates the window. The inventory stays open and _page is
            // kept for the next Toggle.
            UiKit.Btn(tabs, "X", 40f, 36f, () => _window.SetActive(false), 18);

            // área de conteúdo com rolagem
            var scrollRoot = UiKit.Box(panel, "RO_Scroll");
            // The viewport fills the panel minus 66 px at the top for the tab bar and 34 px at the
            // right for the scrollbar. RectMask2D clips rows outside it.
            scrollRoot.anchorMin = new Vector2(0f, 0f);
            scrollRoot.anchorMax = new Vector2(1f, 1f);
            scrollRoot.offsetMin = new Vector2(22f, 20f);
            scrollRoot.offsetMax = new Vector2(-34f, -66f);
            var scrollBg = scrollRoot.gameObject.AddComponent<Image>();
            scrollBg.color = new Color(0f, 0f, 0f, 0.22f);
            scrollRoot.gameObject.AddComponent<RectMask2D>();

            // Content is anchored and pivoted at its top edge. Height added by the
            // ContentSizeFitter therefore extends downward, and a fresh page starts scrolled to
            // the top.
            _content = UiKit.Box(scrollRoot, "Content");
            _content.anchorMin = new Vector2(0f, 1f);
            _content.anchorMax = new Vector2(1f, 1f);
            _content.pivot = new Vector2(0.5f, 1f);
            _content.offsetMin = Vector2.zero;
            _content.offsetMax = Vector2.zero;
            // Children stack vertically, 6 px apart. The fitter sets the content height to the
            // layout's preferred height, and that height gives the ScrollRect its scroll range.
            UiKit.VLayout(_content.gameObject, 6f);
            var fitter = _content.gameObject.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var scroll = scrollRoot.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = scrollRoot;
            scroll.content = _content;
            scroll.horizontal = false;
            scroll.vertical = true;
            // Clamped movement stops scrolling at both ends instead of overshooting elastically.
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 35f;

            // barra de rolagem visível: trilho + alça (arrastar) e roda do mouse funcionam juntos
            var barRoot = UiKit.Box(panel, "RO_Scrollbar");
            // The scrollbar is a 10 px strip between 30 and 20 px in from the right edge. Its
            // vertical insets of 20 px at the bottom and 66 px at the top match the viewport.
            barRoot.anchorMin = new Vector2(1f, 0f);
            barRoot.anchorMax = new Vector2(1f, 1f);
            barRoot.pivot = new Vector2(1f, 0.5f);
            barRoot.offsetMin = new Vector2(-30f, 20f);
            barRoot.offsetMax = new Vector2(-20f, -66f);
            var barBg = barRoot.gameObject.AddComponent<Image>();
            barBg.color = new Color(0f, 0f, 0f, 0.35f);
            var area = UiKit.Box(barRoot, "area");
            UiKit.Stretch(area);
            // The handle starts stretched over the track. The Scrollbar component resizes and
            // moves it through handleRect.
            var handle = UiKit.Box(area, "handle");
            UiKit.Stretch(handle);
            var handleImage = handle.gameObject.AddComponent<Image>();
            handleImage.color = new Color(0.85f, 0.6f, 0.25f, 0.9f);
            var bar = barRoot.gameObject.AddComponent<Scrollbar>();
            bar.handleRect = handle;
            bar.targetGraphic = handleImage;
            // BottomToTop matches the ScrollRect's vertical position, where 1 means the top of the
            // content.
            bar.direction = Scrollbar.Direction.BottomToTop;
            scroll.verticalScrollbar = bar;
            // Permanent visibility keeps the track on screen even when a page fits without
            // scrolling.
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
        }

        /// <summary>
        /// Runs every frame but returns early unless the window is visible and player data is
        /// ready. The actual check happens at most once every 0.3 s.
        /// </summary>
        private void Update()
        {
            if (_window == null || !_window.activeSelf || !RoPlayer.Ready) return;
            _refresh -= Time.deltaTime;
            if (_refresh > 0f) return;
            _refresh = 0.3f;
            // reconstrói só quando algo relevante muda — evita atualização perdida ao vestir/tirar equipamento
            var sig = Signature();
            // A changed signature means something a page displays may have changed, so the whole
            // page is redrawn. Otherwise only the experience bars are refreshed, which leaves the
            // scroll position and tooltips untouched.
            if (sig != _signature) Rebuild();
            else UpdateLive();
        }

        /// <summary>
        /// Concatenates everything whose change should redraw the page: current page, job id, both
        /// levels, stat and skill points, raw stats, a hash of the serialized player data, the base
        /// cap, the RoStats totals at indexes 0, 1 and 4, the equipment string, and the Kafra list
        /// count and reply state. Including _page means switching pages also changes the signature.
        /// </summary>
        private string Signature()
        {
            var d = RoPlayer.Data;
            return _page + "|" + d.JobId + "|" + d.BaseLevel + "|" + d.JobLevel + "|" + d.StatPoints + "|" + d.SkillPoints + "|"
                + string.Join(",", Array.ConvertAll(d.Stats, x => x.ToString())) + "|" + d.Serialize().GetHashCode() + "|"
                + Progression.BaseCap() + "|" + RoPlayer.Stats.Total[0] + RoPlayer.Stats.Total[1] + RoPlayer.Stats.Total[4]
                + "|" + EquipSignature() + "|" + KafraServices.Known.Count + "|" + KafraServices.LastReply;
        }

        /// <summary>
        /// Adds one entry per equipped item: shared name, refine level and card count, followed by
        /// ";". Example: an item named "$sword" at refine 3 with one card adds "$sword31;". Any
        /// equip, unequip, refine or card change therefore alters the string.
        /// </summary>
        private static string EquipSignature()
        {
            var sb = new System.Text.StringBuilder();
            foreach (var item in Player.m_localPlayer.GetInventory().GetEquippedItems())
                sb.Append(item.m_shared.m_name).Append(EquipData.GetRefine(item)).Append(EquipData.GetCards(item).Count).Append(";");
            return sb.ToString();
        }

        /// <summary>
        /// Updates each registered bar in place. The flag picks base experience, using its percent
        /// and "current / needed for next level", or job experience, whose requirement also depends
        /// on the job tier. On pages without bars, the list is empty and nothing happens.
        /// </summary>
        private void UpdateLive()
        {
            foreach (var bar in _expBars)
            {
                var d = RoPlayer.Data;
                if (bar.Value) bar.Key.Set(RoPlayer.BaseExpPercent(), d.BaseExp.ToString("N0") + " / " + Progression.BaseExpToNext(d.BaseLevel).ToString("N0"));
                else bar.Key.Set(RoPlayer.JobExpPercent(), d.JobExp.ToString("N0") + " / " + Progression.JobExpToNext(d.Job.Tier, d.JobLevel).ToString("N0"));
            }
        }

        /// <summary>
        /// Order matters. The signature is stored first so Update does not redraw again for the
        /// same state. Old rows are destroyed and _expBars is cleared before the page builder
        /// registers new bars. Rows are destroyed from the last index down, and Unity only removes
        /// them at the end of the frame.
        /// </summary>
        private void Rebuild()
        {
            if (_content == null || !RoPlayer.Ready) return;
            _signature = Signature();
            for (var i = _content.childCount - 1; i >= 0; i--) Destroy(_content.GetChild(i).gameObject);
            _expBars.Clear();
            HighlightTab(_tabStatus, _page == Page.Status);
            HighlightTab(_tabSkills, _page == Page.Skills);
            HighlightTab(_tabWiki, _page == Page.Wiki);
            HighlightTab(_tabEquip, _page == Page.Equip);
            HighlightTab(_tabServer, _page == Page.Server);
            // Food and Journal share the Coleções tab, since food is drawn as a journal
            // sub-section.
            HighlightTab(_tabJournal, _page == Page.Journal || _page == Page.Food);
            // Re-evaluated on every rebuild because IsHost reads the current ZNet state.
            _tabServer.gameObject.SetActive(IsHost);
            // If a page builder throws, the exception is logged with the page name. Rows already
            // added before the throw stay, followed by a red error line, and other pages are
            // unaffected.
            try
            {
                // Any page not listed, Page.Wiki included, falls to BuildWiki.
                if (_page == Page.Status) BuildStatus();
                else if (_page == Page.Skills) BuildSkills();
                else if (_page == Page.Equip) BuildEquip();
                else if (_page == Page.Food) BuildFood();
                else if (_page == Page.Journal) BuildJournal();
                else if (_page == Page.Kafra) BuildKafra();
                else if (_page == Page.Server) BuildServer();
                else BuildWiki();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Falha ao montar a página " + _page + ": " + ex);
                UiKit.Label(_content, "<color=#ff8080>Erro ao montar esta página. Veja o LogOutput.log.</color>", 16, Color.white, -1f, 30f);
            }
        }

        /// <summary>
        /// Only the legacy UI Text inside the button is recolored: gold for the active page, muted
        /// for the rest. A null button is skipped.
        /// </summary>
        private static void HighlightTab(Button b, bool on)
        {
            if (b == null) return;
            var label = b.GetComponentInChildren<UnityEngine.UI.Text>();
            if (label != null) label.color = on ? UiKit.Gold : UiKit.Muted;
        }

        // ------------------------------------------------------------ Status

        private void BuildStatus()
        {
            var d = RoPlayer.Data;
            var s = RoPlayer.Stats;

            // Unacknowledged version notes come first, above the character header.
            BuildNews(_content);

            // cabeçalho do personagem
            var job = d.Job;
            // head is just _content. Every row on this page is stacked directly into the scrolled
            // column.
            var head = _content;
            UiKit.Label(head, "<b>" + job.Name + "</b>", 28, UiKit.Gold, -1f, 34f);
            // The base level is shown against the current Progression cap, and the job level
            // against the cap for the job's tier.
            UiKit.Label(head, "Nível de base <b>" + d.BaseLevel + "</b> / " + Progression.BaseCap() +
                "        Nível de classe <b>" + d.JobLevel + "</b> / " + Progression.JobCap(job.Tier) +
                "        Zeny <color=#ffd700><b>" + d.Zeny.ToString("N0") + "</b></color>", 17, Color.white, -1f, 24f);

            // barras de experiência
            var baseRow = UiKit.Row(head, 20f, 8f);
            UiKit.Label(baseRow, "EXP de base", 14, UiKit.Muted, 120f, 20f);
            // Bars are created empty and registered with their kind. The UpdateLive call right
            // after fills them, and Update keeps them current without a full rebuild.
            var baseBar = UiKit.MakeBar(baseRow, -1f, 18f, UiKit.ExpBase, 13);
            _expBars.Add(new KeyValuePair<UiKit.Bar, bool>(baseBar, true));
            var jobRow = UiKit.Row(head, 20f, 8f);
            UiKit.Label(jobRow, "EXP de classe", 14, UiKit.Muted, 120f, 20f);
            var jobBar = UiKit.MakeBar(jobRow, -1f, 18f, UiKit.ExpJob, 13);
            _expBars.Add(new KeyValuePair<UiKit.Bar, bool>(jobBar, false));
            UpdateLive();

            // guia
            UiKit.Label(head, "<color=#ffcc66>" + Guide.Objective() + "</color>", 14, Color.white, -1f, -1f);
            // The next boss milestone is shown only when Progression.Next returns one.
            var nextMilestone = Progression.Next();
            if (nextMilestone != null)
                UiKit.Label(head, "Próximo marco: derrotar <b>" + nextMilestone.BossName + "</b> libera nível de base " +
                    nextMilestone.BaseCap + ".", 14, UiKit.Muted, -1f, 20f);

            // atributos
            UiKit.Label(head, "<b>Atributos</b>    pontos livres: <color=#90ff90><b>" + d.StatPoints + "</b></color>" +
                "    (máximo " + RoPlayer.StatCap() + ")    <color=#a0a0a0>passe o mouse sobre um atributo para ver o que ele melhora</color>", 16, UiKit.Gold, -1f, 28f);
            // One row per attribute, indexes 0 to 5, in the order shared by Jobs.StatNames,
            // StatTitle, StatShort and StatTooltip.
            for (var i = 0; i < 6; i++)
            {
                // Each "+" lambda captures idx, a fresh copy per iteration. Capturing the loop
                // variable i would give every button the value 6 at click time.
                var idx = i;
                var row = UiKit.Row(head, 30f, 10f);
                UiKit.Label(row, "<b>" + Jobs.StatNames[i] + "</b>", 18, UiKit.Gold, 60f, 30f);
                // Job, card and skill bonuses are summed and shown beside the base value only when
                // the sum is non-zero. Example: base 12 with bonuses 2, 3 and 0 reads "12 +5".
                var bonus = s.JobBonus[i] + s.CardBonus[i] + s.SkillBonus[i];
                UiKit.Label(row, d.Stats[i] + (bonus != 0 ? " <color=#80c0ff>+" + bonus + "</color>" : ""), 18, Color.white, 90f, 30f);
                // The page is redrawn only when RaiseStat reports success. interactable comes from
                // CanRaise at build time and changes only on the next rebuild.
                var plus = UiKit.Btn(row, "+", 36f, 28f, () => { if (RoPlayer.RaiseStat(idx)) Rebuild(); }, 18);
                plus.interactable = RoPlayer.CanRaise(i);
                // The cost shown is what Progression.StatRaiseCost gives for the current base
                // value, not including bonuses.
                UiKit.Label(row, "custo " + Progression.StatRaiseCost(d.Stats[i]), 13, UiKit.Muted, 70f, 30f);
                var effect = UiKit.Label(row, StatShort(i, s), 13, UiKit.Muted, -1f, 30f);
                UiKit.Flexible(effect.gameObject);
                // The tooltip sits on the whole row, so hovering any part of it shows the
                // attribute's full explanation.
                UiKit.Tooltip(row.gameObject, Jobs.StatNames[i] + " — " + StatTitle(i), StatTooltip(i, s));
            }
            UiKit.Label(head, "<b>Bônus atuais</b>", 16, UiKit.Gold, -1f, 26f);
            // Multipliers print with two decimals, and chances as percentages through Pct. The
            // evasion figure is Flee and PerfectDodge added together.
            UiKit.Label(head,
                "HP +" + s.BonusHp.ToString("0") + "    SP +" + s.BonusSp.ToString("0") + "    Stamina +" + s.BonusStamina.ToString("0") + "    Peso +" + s.BonusCarry.ToString("0") + "\n" +
                "Dano: corpo a corpo ×" + s.MeleeMult.ToString("0.00") + "    distância ×" + s.RangedMult.ToString("0.00") + "    magia ×" + s.MagicMult.ToString("0.00") + "\n" +
                "Velocidade de ataque ×" + s.AttackSpeedMult.ToString("0.00") + "    Puxar o arco ×" + s.DrawSpeedMult.ToString("0.00") + "\n" +
                "Crítico " + Pct(s.CritChance) + "    Esquiva " + Pct(s.Flee + s.PerfectDodge) + "    Redução de dano " + Pct(s.DamageReduction) + "\n" +
                "HP máx. " + Player.m_localPlayer.GetMaxHealth().ToString("0") + " (regen. " + RoTicker.HpPerSecond(Player.m_localPlayer).ToString("0.0") + "/s)    " +
                "SP máx. " + Player.m_localPlayer.GetMaxEitr().ToString("0") + " (regen. " + RoTicker.SpPerSecond(Player.m_localPlayer).ToString("0.0") + "/s)    Custo de SP ×" + s.SpCostMult.ToString("0.00"), 14, Color.white, -1f, 80f);
            // The regeneration delay is read from the live config value on every rebuild.
            UiKit.Label(head, "<color=#a0a0a0>A regeneração natural é proporcional ao máximo e para por " + RoConfig.RegenDelay.Value.ToString("0") + " s depois de levar dano (HP) ou gastar SP (SP). A comida não dá mais buff temporário: veja a aba Alimentos.</color>", 13, Color.white, -1f, 34f);

            // troca de classe
            var options = Jobs.NextJobs(d.JobId);
            // The class-change section appears only when NextJobs offers at least one target.
            if (options.Count > 0)
            {
                UiKit.Label(head, "<b>Mudança de classe</b>", 16, UiKit.Gold, -1f, 26f);
                foreach (var target in options)
                {
                    // A null reason means the change is allowed. Otherwise the reason is shown in
                    // red before the description, and the button is disabled.
                    var reason = RoPlayer.CanChangeTo(target);
                    var row = UiKit.Row(head, 34f, 10f);
                    // ChangeJob is called with false, and the page is redrawn only when it returns
                    // true.
                    var btn = UiKit.Btn(row, target.Name, 190f, 32f, () => { if (RoPlayer.ChangeJob(target, false)) Rebuild(); });
                    btn.interactable = reason == null;
                    var lbl = UiKit.Label(row, reason == null ? "<color=#90ff90>Disponível!</color>  " + target.Description : "<color=#ff9a80>" + reason + "</color>  <color=#a0a0a0>" + target.Description + "</color>", 13, Color.white, -1f, 34f);
                    UiKit.Flexible(lbl.gameObject);
                    // The quest row appears only for targets that have a job quest template.
                    var quest = Journal.JobQuestTemplate(target.Id);
                    if (quest != null)
                    {
                        var row2 = UiKit.Row(head, 32f, 10f);
                        // ActiveJobQuest returns the current step's quest, or null before it is
                        // started, and reports the finished step count through steps. Example:
                        // steps = 1 with 3 steps in total reads "etapa 2/3".
                        var aq = Journal.ActiveJobQuest(target.Id, out var steps);
                        var totalSteps = Journal.JobSteps(target.Id).Count;
                        string text;
                        // There are three states. Not started shows the template and a "Começar"
                        // button. Done shows a completion line. Anything else shows the current
                        // step with progress against Need.
                        if (aq == null) text = "Missão de " + target.Name + " (" + totalSteps + " etapa(s)): " + Journal.Describe(quest);
                        else if (aq.Done) text = "<color=#90ff90>Missão de " + target.Name + " concluída.</color>";
                        else text = "Missão de " + target.Name + " — etapa " + (steps + 1) + "/" + totalSteps + ": " + Journal.Describe(aq) + "  <color=#ffd700>" + Journal.Progress(aq) + "/" + aq.Need + "</color>";
                        var l2 = UiKit.Label(row2, "    " + text, 13, Color.white, -1f, 32f);
                        UiKit.Flexible(l2.gameObject);
                        if (aq == null) UiKit.Btn(row2, "Começar", 110f, 28f, () => { Journal.StartJobQuest(target.Id); Rebuild(); }, 13);
                        else if (!aq.Done)
                        {
                            // Deliver steps label the button "Entregar" and other types
                            // "Concluir". It becomes usable only once progress reaches Need.
                            var b2 = UiKit.Btn(row2, aq.Type == "deliver" ? "Entregar" : "Concluir", 110f, 28f, () => { Journal.FinishJobQuest(target.Id); Rebuild(); }, 13);
                            b2.interactable = Journal.Progress(aq) >= aq.Need;
                        }
                    }
                }
            }

            var resetRow = UiKit.Row(head, 34f, 10f);
            // Calls ResetStats(true) and redraws, so the freed points show up immediately.
            UiKit.Btn(resetRow, "Redefinir atributos (grátis)", 260f, 32f, () => { RoPlayer.ResetStats(true); Rebuild(); }, 14);
        }

        /// <summary>
        /// Turns a fraction into a one-decimal percentage, using the current culture's decimal
        /// separator: 0.053 becomes "5.3%".
        /// </summary>
        private static string Pct(float v) { return (v * 100f).ToString("0.0") + "%"; }

        /// <summary>
        /// Index 5, and any value beyond the listed cases, falls to "Sorte".
        /// </summary>
        private static string StatTitle(int i)
        {
            switch (i) { case 0: return "Força"; case 1: return "Agilidade"; case 2: return "Vitalidade"; case 3: return "Inteligência"; case 4: return "Destreza"; default: return "Sorte"; }
        }

        /// <summary>
        /// One-line effect summary for each attribute row. The STR entry shows carry weight as
        /// twice Str, so 15 STR reads "peso +30".
        /// </summary>
        private static string StatShort(int i, RoStats s)
        {
            switch (i)
            {
                case 0: return "corpo a corpo ×" + s.MeleeMult.ToString("0.00") + ", peso +" + (s.Str * 2);
                case 1: return "ataque ×" + s.AttackSpeedMult.ToString("0.00") + ", arco ×" + s.DrawSpeedMult.ToString("0.00") + ", esquiva " + Pct(s.Flee);
                case 2: return "HP +" + s.BonusHp.ToString("0") + ", redução " + Pct(s.DamageReduction);
                case 3: return "magia ×" + s.MagicMult.ToString("0.00") + ", SP +" + s.BonusSp.ToString("0");
                case 4: return "distância ×" + s.RangedMult.ToString("0.00") + ", custo SP ×" + s.SpCostMult.ToString("0.00");
                default: return "crítico " + Pct(s.CritChance) + ", esquiva perfeita " + Pct(s.PerfectDodge);
            }
        }

        /// <summary>
        /// Full tooltip text per attribute, ending with current values. The AGI maximums are shown
        /// as percent above 1: a MaxAttackSpeed of 1.5 reads "máx. +50%". The AGI and LUK lines
        /// read their config values live.
        /// </summary>
        private static string StatTooltip(int i, RoStats s)
        {
            switch (i)
            {
                case 0: return "Cada ponto aumenta:\n• Dano corpo a corpo (cresce mais rápido a cada 10 pontos)\n• Peso máximo: +2\n• Um pouco do dano à distância\n\nAtual: corpo a corpo ×" + s.MeleeMult.ToString("0.00");
                case 1: return "Cada ponto aumenta:\n• Velocidade de ataque: +" + RoConfig.AspdPerAgi.Value.ToString("0.##") + "% (máx. +" + ((RoConfig.MaxAttackSpeed.Value - 1f) * 100f).ToString("0") + "%)\n• Velocidade para puxar o arco: +" + RoConfig.DrawPerAgi.Value.ToString("0.##") + "% (máx. +" + ((RoConfig.MaxDrawSpeed.Value - 1f) * 100f).ToString("0") + "%)\n• Esquiva: +0,2%\n• Stamina máxima: +0,3\n• Reduz a stamina gasta em ataques: -0,3%\n\nAtual: ataque ×" + s.AttackSpeedMult.ToString("0.00") + ", arco ×" + s.DrawSpeedMult.ToString("0.00") + ", esquiva " + Pct(s.Flee) + ", custo de stamina ×" + s.StaminaCostMult.ToString("0.00");
                case 2: return "Cada ponto aumenta:\n• HP máximo: +1% do bônus de HP por nível\n• Reduz o dano recebido: -0,25% (até 35%)\n• Regeneração de HP: +0,5% (ela já cresce com o HP máximo)\n\nAtual: HP +" + s.BonusHp.ToString("0") + ", redução " + Pct(s.DamageReduction);
                case 3: return "Cada ponto aumenta:\n• Dano mágico (cajados e habilidades de magia)\n• SP (Eitr) máximo: +1% (SP = (10 + nível × fator da classe) × (1 + INT/100))\n• Regeneração de SP: +0,5% (ela já cresce com o SP máximo)\n\nAtual: magia ×" + s.MagicMult.ToString("0.00") + ", SP +" + s.BonusSp.ToString("0");
                case 4: return "Cada ponto aumenta:\n• Dano à distância (arcos, bestas, lanças arremessadas)\n• Dano corpo a corpo: +0,2%\n• Reduz o custo de SP: -0,2%\n• Chance de Furto\n\nAtual: distância ×" + s.RangedMult.ToString("0.00") + ", custo de SP ×" + s.SpCostMult.ToString("0.00");
                default: return "Cada ponto aumenta:\n• Chance de crítico: +0,3% (dano ×" + RoConfig.CritMultiplier.Value.ToString("0.0") + ")\n• Esquiva perfeita: +0,1%\n\nAtual: crítico " + Pct(s.CritChance) + ", esquiva perfeita " + Pct(s.PerfectDodge);
            }
        }

        // ------------------------------------------------------------ Habilidades

        private void BuildSkills()
        {
            var d = RoPlayer.Data;
            var head = _content;
            var pointsRow = UiKit.Row(head, 34f, 10f);
            // The tooltip on the points label breaks the free points down per tier through
            // PointsTooltip.
            var pointsLabel = UiKit.Label(pointsRow, "Pontos de habilidade livres: <color=#90ff90><b>" + SkillSystem.FreePoints() + "</b></color>", 17, Color.white, -1f, 34f);
            UiKit.Flexible(pointsLabel.gameObject);
            UiKit.Tooltip(pointsLabel.gameObject, "Pontos por classe", PointsTooltip());
            UiKit.Btn(pointsRow, "Redefinir habilidades (grátis)", 260f, 32f, () => { SkillSystem.ResetSkills(); Rebuild(); }, 14);
            UiKit.Label(head, "<b>Teclas da barra</b>  <color=#a0a0a0>clique em Mudar e aperte a tecla ou o botão do mouse (pode segurar Alt, Ctrl ou Shift junto). Esc cancela.</color>", 14, UiKit.Gold, -1f, 34f);
            RectTransform row = null;
            // Slots go four to a row, with a new row starting at slots 0, 4, 8 and so on. A slot
            // that RoHud is capturing for shows "aperte..." instead of its key.
            for (var i = 0; i < SkillSystem.HotbarSize; i++)
            {
                if (i % 4 == 0) row = UiKit.Row(head, 34f, 6f);
                // slot is copied per iteration so each "Mudar" lambda keeps its own index.
                var slot = i;
                var capturing = RoHud.CaptureSlot == slot;
                UiKit.Label(row, (slot + 1) + ": <b>" + (capturing ? "<color=#ffd700>aperte...</color>" : RoConfig.ShortName(RoConfig.SkillKeys[slot].Value)) + "</b>", 14, Color.white, 110f, 34f);
                // After BeginCapture, the rebuild redraws the slot with the waiting prompt.
                UiKit.Btn(row, "Mudar", 70f, 28f, () => { RoHud.BeginCapture(slot); Rebuild(); }, 13);
            }
            var defaultKeysRow = UiKit.Row(head, 32f, 8f);
            UiKit.Btn(defaultKeysRow, "Teclas padrão (Alt+1…8)", 220f, 28f, () =>
            {
                // Resets only the first eight slots to Alt plus the digits 1 to 8. KeyCode.Alpha1
                // + i steps through the consecutive digit key codes.
                for (var i = 0; i < 8; i++) RoConfig.SkillKeys[i].Value = new KeyboardShortcut(KeyCode.Alpha1 + i, KeyCode.LeftAlt);
                Rebuild();
            }, 13);
            UiKit.Label(defaultKeysRow, "<color=#a0a0a0>Números sem Alt também usam a barra de itens do Valheim.</color>", 12, Color.white, -1f, 32f);
            var pageRow = UiKit.Row(head, 32f, 8f);
            // SkillSystem.Page is zero-based, so page 0 is shown as "1/2".
            UiKit.Label(pageRow, "Editando a página <b>" + (SkillSystem.Page + 1) + "/2</b> da barra (" + RoConfig.HotbarPageKey.Value + " troca no jogo)", 14, Color.white, 420f, 32f);
            UiKit.Btn(pageRow, "Trocar página", 140f, 28f, () => { SkillSystem.NextPage(); Rebuild(); }, 13);
            UiKit.Label(head, "<color=#a0a0a0>Atalhos: " + KeyHint() + ". Clique em um número para colocar a habilidade na barra. Passe o mouse sobre os pontos para ver onde cada um pode ser gasto.</color>", 14, Color.white, -1f, 38f);
            // The auto-heal threshold controls appear only when some available skill flagged
            // InstantHeal has at least one level.
            if (HasInstantHeal())
            {
                var healRow = UiKit.Row(head, 34f, 8f);
                var threshold = UiKit.Label(healRow, "<b>Cura automática</b> quando o HP ficar abaixo de", 15, UiKit.Gold, 330f, 34f);
                UiKit.Tooltip(threshold.gameObject, "Cura automática", "Marque <b>Auto</b> nas curas instantâneas abaixo (Primeiros Socorros, Curar, Arremessar Poção, Epiclesis).\nQuando o seu HP, ou o de um aliado no alcance de suporte (se ligado), cair abaixo da porcentagem, a cura marcada mais forte que estiver pronta e com SP é usada sozinha.\nPrimeiros Socorros só é usada quando <i>você</i> está ferido. Não age com menus abertos, construindo ou no meio de um golpe.");
                // The threshold moves in steps of 5 percentage points. Any bounds are left to
                // SkillSystem.ChangeAutoHealThreshold.
                UiKit.Btn(healRow, "-", 32f, 30f, () => { SkillSystem.ChangeAutoHealThreshold(-5); Rebuild(); }, 18);
                UiKit.Label(healRow, "<b>" + d.AutoHealThreshold + "%</b>", 17, Color.white, 60f, 34f);
                UiKit.Btn(healRow, "+", 32f, 30f, () => { SkillSystem.ChangeAutoHealThreshold(5); Rebuild(); }, 18);
                var allies = UiKit.Btn(healRow, d.AutoHealAllies ? "<color=#90ff90>Aliados: sim</color>" : "<color=#888888>Aliados: não</color>", 130f, 30f, () => { SkillSystem.ToggleAutoHealAllies(); Rebuild(); }, 13);
                UiKit.Tooltip(allies.gameObject, "Observar aliados", "Ligado: a cura automática também age quando um aliado a até " + RoConfig.SupportRange.Value.ToString("0") + " m estiver abaixo da porcentagem (as curas são em área e pegam você e o grupo).");
            }

            // A job header is written each time a skill's job differs from the previous skill's
            // job. Skills of one job therefore share a single header only when AvailableSkills
            // returns them next to each other.
            string currentSection = null;
            foreach (var s in SkillSystem.AvailableSkills())
            {
                if (s.Job != currentSection)
                {
                    currentSection = s.Job;
                    UiKit.Label(head, "<b>" + Jobs.Get(s.Job).Name + "</b>", 19, UiKit.Gold, -1f, 30f);
                }
                BuildSkillRow(head, s);
            }
        }

        /// <summary>
        /// Returns true as soon as any available skill flagged InstantHeal has a level above 0, and
        /// false for an empty list.
        /// </summary>
        private static bool HasInstantHeal()
        {
            foreach (var s in SkillSystem.AvailableSkills()) if (s.InstantHeal && SkillSystem.Level(s.Id) > 0) return true;
            return false;
        }

        /// <summary>
        /// Walks tiers 0 to 3 and skips a tier when both its earned and spent counts are zero.
        /// Example: pools {5,3,0,0} with spent {5,1,0,0} produce two lines.
        /// </summary>
        private static string PointsTooltip()
        {
            var pools = SkillSystem.Pools();
            var spent = SkillSystem.Spent();
            var sb = new System.Text.StringBuilder();
            sb.Append("Cada ponto só pode ser gasto na classe em que foi ganho ou em classes anteriores.\n");
            for (var t = 0; t < 4; t++)
                if (pools[t] != 0 || spent[t] != 0)
                    sb.Append("\n").Append(SkillSystem.TierName(t)).Append(": ganhos ").Append(pools[t]).Append(", gastos em habilidades desta classe ").Append(spent[t]);
            return sb.ToString();
        }

        /// <summary>
        /// Shows only the keys of slot 1 and slot 8, joined by "…".
        /// </summary>
        private static string KeyHint()
        {
            return RoConfig.SkillKeys[0].Value.ToString() + " … " + RoConfig.SkillKeys[7].Value.ToString();
        }

        /// <summary>
        /// Draws one row per skill: icon at 35% alpha while unlearned, name with its kind, level
        /// over maximum, and a learn button enabled only when CanLearn returns null. The page is
        /// redrawn only if Learn succeeds.
        /// </summary>
        private void BuildSkillRow(Transform parent, SkillDef def)
        {
            var d = RoPlayer.Data;
            var level = SkillSystem.Level(def.Id);
            var row = UiKit.Row(parent, 40f, 8f);
            var icon = UiKit.Icon(row, Icons.ForItem(def.Icon), 36f);
            if (level == 0) icon.color = new Color(1f, 1f, 1f, 0.35f);
            // Any kind that is neither Passive nor Buff is labeled active.
            var kind = def.Kind == SkillKind.Passive ? "passiva" : def.Kind == SkillKind.Buff ? "suporte" : "ativa";
            UiKit.Label(row, "<b>" + def.Name + "</b>\n<size=12><color=#a0a0a0>" + kind + "</color></size>", 15, level > 0 ? Color.white : UiKit.Muted, 220f, 40f);
            UiKit.Label(row, "Nv. " + level + "/" + def.MaxLevel, 15, level > 0 ? UiKit.Gold : UiKit.Muted, 80f, 40f);
            var canLearn = SkillSystem.CanLearn(def);
            var plus = UiKit.Btn(row, "+", 36f, 30f, () => { if (SkillSystem.Learn(def)) Rebuild(); }, 18);
            plus.interactable = canLearn == null;

            // Auto toggles and hotbar buttons appear only for active skills with at least one
            // level. Every other row gets a flexible spacer in their place.
            if (def.IsActive && level > 0)
            {
                // Buffs get the auto-recast toggle and instant heals the auto-heal toggle. A skill
                // that is both gets only the buff toggle, because Buff is checked first.
                if (def.Kind == SkillKind.Buff)
                {
                    var on = SkillSystem.IsAuto(def.Id);
                    var auto = UiKit.Btn(row, on ? "<color=#90ff90>Auto</color>" : "<color=#888888>Auto</color>", 52f, 28f, () => { SkillSystem.ToggleAuto(def.Id); Rebuild(); }, 13);
                    UiKit.Tooltip(auto.gameObject, "Relançar automaticamente", (on ? "<color=#90ff90>Ligado</color>" : "Desligado") + ": quando " + def.Name + " estiver acabando, ela é lançada de novo sozinha (se houver SP e não estiver em recarga).\nNão age com o inventário ou menus abertos, construindo ou no meio de um golpe. A escolha é sua e fica salva no personagem.");
                }
                else if (def.InstantHeal)
                {
                    var on = SkillSystem.IsAutoHeal(def.Id);
                    var auto = UiKit.Btn(row, on ? "<color=#90ff90>Auto</color>" : "<color=#888888>Auto</color>", 52f, 28f, () => { SkillSystem.ToggleAutoHeal(def.Id); Rebuild(); }, 13);
                    UiKit.Tooltip(auto.gameObject, "Cura automática", (on ? "<color=#90ff90>Ligado</color>" : "Desligado") + ": " + def.Name + " é usada sozinha quando " + (def.SelfOnly ? "o seu HP" : "o seu HP ou o de um aliado próximo") + " ficar abaixo de " + d.AutoHealThreshold + "% (ajuste no topo desta página).");
                }
                // Slot buttons act on the hotbar page being edited. The stored index is PageOffset
                // + slot, and a slot that already holds this skill is drawn in gold.
                for (var slot = 0; slot < SkillSystem.HotbarSize; slot++)
                {
                    var s = slot;
                    var bound = d.Hotbar[SkillSystem.PageOffset + slot] == def.Id;
                    var b = UiKit.Btn(row, bound ? "<color=#ffd700>" + (slot + 1) + "</color>" : (slot + 1).ToString(), 28f, 28f, () => { SkillSystem.Bind(s, def.Id); Rebuild(); }, 14);
                    UiKit.Tooltip(b.gameObject, "Atalho " + (slot + 1), "Coloca " + def.Name + " no slot " + (slot + 1) + " (" + RoConfig.SkillKeys[slot].Value + ").");
                }
            }
            else
            {
                var spacer = UiKit.Box(row, "spacer");
                UiKit.Flexible(spacer.gameObject);
            }

            // The CanLearn reason is appended to the tooltip only while the skill can still gain
            // levels. A maxed skill shows just its description.
            var desc = SkillDefs.Describe(def, level);
            if (canLearn != null && level < def.MaxLevel) desc += "\n\n<color=#ff9a80>" + canLearn + "</color>";
            UiKit.Tooltip(row.gameObject, def.Name, desc);
        }

        /// <summary>
        /// Row order on the Equipamentos page. Equipped items whose kind is not in this list never
        /// appear there.
        /// </summary>
        private static readonly EquipData.Kind[] SlotOrder =
        {
            EquipData.Kind.Weapon, EquipData.Kind.Shield, EquipData.Kind.Helmet, EquipData.Kind.Armor,
            EquipData.Kind.Garment, EquipData.Kind.Shoes, EquipData.Kind.Accessory,
        };

        /// <summary>
        /// Any kind not matched above, Accessory included, is named "Acessório".
        /// </summary>
        private static string SlotLabel(EquipData.Kind k)
        {
            switch (k)
            {
                case EquipData.Kind.Weapon: return "Arma";
                case EquipData.Kind.Shield: return "Escudo";
                case EquipData.Kind.Helmet: return "Elmo";
                case EquipData.Kind.Armor: return "Armadura";
                case EquipData.Kind.Garment: return "Capa";
                case EquipData.Kind.Shoes: return "Calçado";
                default: return "Acessório";
            }
        }

        /// <summary>
        /// Draws a row per equipped item, slot by slot, and gathers every bonus source into one
        /// list: cards in slots, special items, set bonuses of the player's family, and active card
        /// combos. Sum merges that list for the final summary.
        /// </summary>
        private void BuildEquip()
        {
            var head = _content;
            var player = Player.m_localPlayer;
            var items = player.GetInventory().GetEquippedItems();
            var totalEquipEffects = new List<CardEffect>();

            UiKit.Label(head, "<b>Equipados</b>   <color=#a0a0a0>passe o mouse para ver a dica completa do item</color>", 16, UiKit.Gold, -1f, 28f);
            foreach (var kind in SlotOrder)
            {
                // Each equipped item of this kind gets its own row. A kind with none gets a single
                // null entry, which draws a faded "vazio" row.
                var matches = new List<ItemDrop.ItemData>();
                foreach (var i in items) if (EquipData.GetKind(i) == kind) matches.Add(i);
                if (matches.Count == 0) matches.Add(null);
                foreach (var item in matches)
                {
                    var row = UiKit.Row(head, 46f, 10f);
                    UiKit.Label(row, "<b>" + SlotLabel(kind) + "</b>", 15, UiKit.Gold, 100f, 46f);
                    // The first icon is used when the item has any; otherwise the icon is given
                    // null.
                    var icon = UiKit.Icon(row, item != null && item.m_shared.m_icons != null && item.m_shared.m_icons.Length > 0 ? item.m_shared.m_icons[0] : null, 40f);
                    if (item == null)
                    {
                        icon.color = new Color(0f, 0f, 0f, 0.25f);
                        var lbl = UiKit.Label(row, "<color=#777777>vazio</color>", 14, Color.white, -1f, 46f);
                        UiKit.Flexible(lbl.gameObject);
                        continue;
                    }
                    var refine = EquipData.GetRefine(item);
                    var cards = EquipData.GetCards(item);
                    var text = new System.Text.StringBuilder();
                    if (refine > 0) text.Append("<color=#66ccff>+" + refine + "</color> ");
                    text.Append("<b>").Append(Localization.instance.Localize(item.m_shared.m_name)).Append("</b>");
                    // Quality appears only above 1, and the element tag only for non-neutral
                    // weapons.
                    if (item.m_quality > 1) text.Append(" <color=#a0a0a0>(qualidade ").Append(item.m_quality).Append(")</color>");
                    var element = Elements.OfWeapon(item);
                    if (element != Element.Neutral) text.Append("  ").Append(Elements.Tag(element));
                    text.Append("\n<size=12>");
                    var slotsTotal = EquipData.SlotCount(item);
                    // Card text appears only when the item has slots. Card ids unknown to
                    // Cards.ByItem are left out of both the text and the totals.
                    if (slotsTotal > 0)
                    {
                        text.Append("Cartas " + cards.Count + "/" + slotsTotal + ": ");
                        if (cards.Count == 0) text.Append("<color=#777777>nenhuma</color>");
                        for (var i = 0; i < cards.Count; i++)
                        {
                            CardDef card;
                            if (!Cards.ByItem.TryGetValue(cards[i], out card)) continue;
                            if (i > 0) text.Append(", ");
                            text.Append("<color=#e0a0ff>").Append(card.Display).Append("</color>");
                            totalEquipEffects.AddRange(card.Effects);
                        }
                    }
                    EquipDef special;
                    // An item counts as special when its drop prefab name is a key in
                    // Equipment.ById. Its own effects then join the totals, and its set name is
                    // added when it belongs to one.
                    if (item.m_dropPrefab != null && Equipment.ById.TryGetValue(item.m_dropPrefab.name, out special))
                    {
                        text.Append("   <color=#ffcc66>especial</color>");
                        if (special.SetId != null) text.Append(" — " + Equipment.Sets[special.SetId].Name);
                        totalEquipEffects.AddRange(special.Effects);
                    }
                    text.Append("</size>");
                    var info = UiKit.Label(row, text.ToString(), 14, Color.white, -1f, 46f);
                    UiKit.Flexible(info.gameObject);
                    // The row tooltip shows Valheim's own item tooltip, localized.
                    UiKit.Tooltip(row.gameObject, Localization.instance.Localize(item.m_shared.m_name), Localization.instance.Localize(item.GetTooltip(-1)));
                }
            }

            var stats = RoPlayer.Stats;
            UiKit.Label(head, "<b>Conjuntos</b>", 16, UiKit.Gold, -1f, 28f);
            // With no set pieces equipped, a hint is shown and the loop below has nothing to draw.
            if (stats.EquippedSets.Count == 0)
                UiKit.Label(head, "<color=#a0a0a0>Nenhuma peça de conjunto equipada. Os conjuntos vêm das masmorras (aba Wiki e Guia).</color>", 13, Color.white, -1f, -1f);
            foreach (var pair in stats.EquippedSets)
            {
                var set = Equipment.Sets[pair.Key];
                var sb = new System.Text.StringBuilder();
                sb.Append("<b>").Append(set.Name).Append("</b> (").Append(pair.Value).Append("/").Append(set.Pieces.Count).Append(")\n");
                // Sets tied to another class family are listed with a warning and skipped. Their
                // tier lines are not drawn, and their bonuses never reach the totals.
                if (set.Family != null && set.Family != Synergy.FamilyOf(RoPlayer.Data.JobId))
                {
                    sb.Append("<color=#ff9a80>Bônus de conjunto só para ").Append(Synergy.FamilyName(set.Family)).Append(" e evoluções.</color>");
                    UiKit.Label(head, sb.ToString(), 14, Color.white, -1f, -1f);
                    continue;
                }
                // Tier lines turn green once the piece count reaches 2 or 4 and stay gray below.
                // Example: 3 pieces lights only the 2-piece line and adds only Bonus2.
                sb.Append(pair.Value >= 2 ? "<color=#90ff90>" : "<color=#777777>").Append("2 peças: ").Append(Equipment.DescribeEffects(set.Bonus2, ", ")).Append("</color>\n");
                sb.Append(pair.Value >= 4 ? "<color=#90ff90>" : "<color=#777777>").Append("4 peças: ").Append(Equipment.DescribeEffects(set.Bonus4, ", ")).Append("</color>");
                UiKit.Label(head, sb.ToString(), 14, Color.white, -1f, -1f);
                if (pair.Value >= 2) totalEquipEffects.AddRange(set.Bonus2);
                if (pair.Value >= 4) totalEquipEffects.AddRange(set.Bonus4);
            }

            UiKit.Label(head, "<b>Combinações de cartas</b>", 16, UiKit.Gold, -1f, 28f);
            var combosBuilder = new System.Text.StringBuilder();
            // Every combo in Cards.Combos is listed, one per line. Only those in
            // stats.ActiveCombos are marked and counted.
            foreach (var combo in Cards.Combos)
            {
                var active = stats.ActiveCombos.Contains(combo);
                if (combosBuilder.Length > 0) combosBuilder.Append("\n");
                combosBuilder.Append(active ? "<color=#90ff90>[ativa] " : "<color=#888888>").Append(Cards.Describe(combo)).Append("</color>");
                if (active) totalEquipEffects.AddRange(combo.Effects);
            }
            UiKit.Label(head, combosBuilder.ToString(), 13, Color.white, -1f, -1f);

            UiKit.Label(head, "<b>Total de bônus vindos dos equipamentos</b> <color=#a0a0a0>(cartas + itens especiais + conjuntos)</color>", 16, UiKit.Gold, -1f, 28f);
            // An empty merged list prints a "no bonus" line; otherwise one effect per line.
            var summed = Sum(totalEquipEffects);
            UiKit.Label(head, summed.Count == 0 ? "<color=#a0a0a0>Nenhum bônus de equipamento.</color>" : Equipment.DescribeEffects(summed.ToArray(), "\n"), 14, Color.white, -1f, -1f);
        }

        /// <summary>
        /// Merges effects that share Type, Faction and Weapon by adding their Values. Each key
        /// keeps the position where it first appeared. Example: +5 and +3 of one type with the same
        /// faction and weapon become a single +8 entry.
        /// </summary>
        private static List<CardEffect> Sum(List<CardEffect> fx)
        {
            var order = new List<string>();
            var map = new Dictionary<string, CardEffect>();
            foreach (var e in fx)
            {
                var key = e.Type + "|" + e.Faction + "|" + e.Weapon;
                CardEffect acc;
                if (!map.TryGetValue(key, out acc))
                {
                    acc = new CardEffect(e.Type, 0f) { Faction = e.Faction, Weapon = e.Weapon };
                    map[key] = acc;
                    order.Add(key);
                }
                acc.Value += e.Value;
            }
            var result = new List<CardEffect>();
            foreach (var k in order) result.Add(map[k]);
            return result;
        }

        // ------------------------------------------------------------ Alimentos

        private void BuildFood()
        {
            var head = _content;
            var catalog = FoodSystem.Catalog;
            // Count with tier 0 supplies the header's tasted total, and its out value supplies the
            // figure after the slash.
            var total = FoodSystem.Count(0, out var biome);
            var cur = FoodSystem.Current();
            UiKit.Label(head, "<b>Coleção de alimentos</b>   <color=#90ff90>" + total + "/" + biome + "</color> provados", 18, UiKit.Gold, -1f, 30f);
            UiKit.Label(head, "Bônus permanente atual: <color=#90ff90>" + FoodSystem.Describe(cur) + "</color>", 15, Color.white, -1f, 26f);
            UiKit.Label(head, "<color=#a0a0a0>A comida não dá mais buff temporário. Cada alimento novo dá um bônus permanente conforme o que ele dava (HP, stamina, Eitr/SP e cura). Provar todos de um bioma equivale às 3 melhores comidas desse bioma no jogo normal; os outros biomas somam " + (RoConfig.FoodOtherBiomesFactor.Value * 100f).ToString("0") + "%. Comer cura " + (RoConfig.FoodInstantRestore.Value * 100f).ToString("0") + "% do valor na hora (recarga " + RoConfig.FoodEatCooldown.Value.ToString("0") + " s). Cada bioma completo: +2% de HP e +5 de stamina. Passe o mouse em um alimento para ver quanto ele daria.</color>", 13, Color.white, -1f, -1f);

            // An empty catalog shows a loading line and returns before the tier lists.
            if (catalog.Count == 0) { UiKit.Label(head, "Carregando alimentos...", 14, Color.white, -1f, -1f); return; }
            // Tiers run from 1 to MaxTier. Tiers with no foods are skipped, and a tier's heading
            // turns gold when done equals max.
            for (var tier = 1; tier <= FoodSystem.MaxTier; tier++)
            {
                var group = catalog.FindAll(f => f.Tier == tier);
                if (group.Count == 0) continue;
                var done = FoodSystem.Count(tier, out var max);
                UiKit.Label(head, "<b>" + FoodSystem.TierNames[tier] + "</b>  " + (done == max ? "<color=#ffd700>" : "<color=#a0a0a0>") + done + "/" + max + "</color>", 17, UiKit.Gold, -1f, 28f);
                RectTransform row = null;
                for (var i = 0; i < group.Count; i++)
                {
                    // Two cells per row: a new row starts at every even index.
                    if (i % 2 == 0) row = UiKit.Row(head, 42f, 10f);
                    FoodCell(row, group[i]);
                }
            }
        }

        private static void FoodCell(RectTransform row, FoodDef f)
        {
            var eaten = FoodSystem.Eaten(f.Prefab);
            var cell = UiKit.Row(row, 42f, 6f);
            // Reuses an existing LayoutElement or adds one, fixing the cell at 345 px so two cells
            // fit side by side.
            var cellLayout = cell.gameObject.GetComponent<UnityEngine.UI.LayoutElement>() ?? cell.gameObject.AddComponent<UnityEngine.UI.LayoutElement>();
            cellLayout.preferredWidth = 345f;
            cellLayout.minWidth = 345f;
            var icon = UiKit.Icon(cell, f.Icon, 38f);
            // Untasted foods get a faded icon and a gray name, and their tooltip adds what eating
            // one now would give.
            if (!eaten) icon.color = new Color(1f, 1f, 1f, 0.35f);
            var status = eaten ? "<color=#90ff90>provado</color>" : "<color=#888888>não provado</color>";
            var info = UiKit.Label(cell, (eaten ? "<b>" : "<color=#bbbbbb>") + f.Name + (eaten ? "</b>" : "</color>") + (f.FromMod ? " <size=11>(mod)</size>" : "") + "\n<size=12>" + status + "</size>", 14, Color.white, 290f, 42f);

            // The tooltip lists vanilla values, this food's share of the biome bonus, and for
            // untasted foods the gain from FoodSystem.Gain. Duration divided by 60 is printed as
            // minutes, so 1800 reads "30 min".
            var tip = new System.Text.StringBuilder();
            tip.Append("No jogo normal: ").Append(f.Hp.ToString("0")).Append(" HP, ").Append(f.Stamina.ToString("0")).Append(" stamina");
            if (f.Eitr > 0f) tip.Append(", ").Append(f.Eitr.ToString("0")).Append(" Eitr");
            tip.Append(", cura ").Append(f.Regen.ToString("0.#")).Append("/tique, ").Append((f.Duration / 60f).ToString("0")).Append(" min.\n");
            tip.Append("Parte do bônus do bioma: ").Append(FoodSystem.Describe(new FoodSystem.Bonus { Hp = f.GiveHp, Stamina = f.GiveStamina, Eitr = f.GiveEitr, RegenPerSec = f.GiveRegen / 10f }));
            if (!eaten) tip.Append("\n<color=#90ff90>Se comer agora: ").Append(FoodSystem.Describe(FoodSystem.Gain(f))).Append("</color>");
            // The same tooltip goes on both the cell and the label over it, so hovering either one
            // shows it.
            UiKit.Tooltip(cell.gameObject, f.Name, tip.ToString());
            UiKit.Tooltip(info.gameObject, f.Name, tip.ToString());
        }

        // ------------------------------------------------------------ Jornada e coleções

        private void BuildJournal()
        {
            var head = _content;
            var sub = UiKit.Row(head, 34f, 6f);
            for (var i = 0; i < JournalSections.Length; i++)
            {
                var idx = i;
                UiKit.Btn(sub, (i == _journalSection ? "<color=#ffd700>" : "") + JournalSections[i] + (i == _journalSection ? "</color>" : ""), 140f, 32f, () => { _journalSection = idx; Rebuild(); }, 15);
            }
            // Index 1 reuses the food page, which draws into _content below this sub-tab row.
            switch (_journalSection)
            {
                case 0: JournalJourney(head); break;
                case 1: BuildFood(); break;
                case 2: JournalQuests(head); break;
                case 3: JournalAchievements(head); break;
                case 4: JournalAlbum(head); break;
                default: JournalGroup(head); break;
            }
        }

        private void JournalJourney(Transform head)
        {
            var d = RoPlayer.Data;
            var player = Player.m_localPlayer;
            // CurrentChapter returns a negative value once every chapter is done, and the header
            // then reads complete.
            var current = ClassProgress.CurrentChapter();
            Header(head, "Jornada " + (current < 0 ? "<color=#ffd700>completa!</color>" : "— capítulo " + (current + 1) + "/" + ClassProgress.Chapters.Count));
            Body(head, "<color=#a0a0a0>Um capítulo por bioma, em ordem. Cumpra todas as tarefas e a recompensa chega sozinha (Essências da sua família, Emblemas, zeny, item e título). O próximo objetivo aparece no rastreador do canto direito.</color>");
            // Claimed chapters collapse to their title. Only the current chapter and the one after
            // it list their tasks; the rest show just the reward.
            for (var i = 0; i < ClassProgress.Chapters.Count; i++)
            {
                var c = ClassProgress.Chapters[i];
                var claimed = ClassProgress.ChapterClaimed(i);
                Header(head, (claimed ? "<color=#90ff90>[x] " : i == current ? "<color=#ffd700>► " : "<color=#a0a0a0>") + (i + 1) + ". " + c.Name + "</color>");
                if (claimed)
                {
                    Body(head, "<color=#a0a0a0>Concluído. Título: " + c.Title + "</color>");
                    continue;
                }
                var body = new System.Text.StringBuilder();
                if (i == current || i == current + 1)
                {
                    foreach (var t in c.Tasks)
                    {
                        var done = t.Done;
                        body.Append(done ? "<color=#90ff90>[x]</color> " : "• ").Append(t.Text);
                        // Counts appear only for unfinished tasks that need more than one, capped
                        // at Need, so 7 of 5 reads "5/5".
                        if (!done && t.Need > 1) body.Append("  <color=#a0a0a0>").Append(Math.Min(t.Value, t.Need)).Append("/").Append(t.Need).Append("</color>");
                        body.Append("\n");
                    }
                }
                body.Append("<color=#d0c090>Recompensa: ").Append(c.RewardText()).Append("</color>");
                Body(head, body.ToString());
            }

            Header(head, "Marcos de nível de base");
            {
                var sb = new System.Text.StringBuilder();
                foreach (var level in ClassProgress.LevelMilestones)
                {
                    // A milestone is marked done when the journal counter "lvms:" plus the level
                    // is above zero.
                    var done = Journal.Get("lvms:" + level) > 0;
                    sb.Append(done ? "<color=#90ff90>[x]</color> " : "• ").Append("Nível ").Append(level).Append(": <color=#a0a0a0>").Append(ClassProgress.MilestoneReward(level)).Append("</color>\n");
                }
                Body(head, sb.ToString().TrimEnd());
            }

            Header(head, "Relíquia de classe");
            {
                // The active relic comes from RoStats when present. The list below then adds the
                // family's other relics, leaving out the active one.
                var relic = RoPlayer.Stats != null ? RoPlayer.Stats.Relic : null;
                var sb = new System.Text.StringBuilder();
                if (relic != null) sb.Append("Ativa: <color=#ffd700>").Append(relic.Name).Append("</color> — ").Append(Relics.Describe(relic));
                else sb.Append("<color=#a0a0a0>Nenhuma ativa. Cada caminho ganha uma relíquia ao mudar para a 2ª e para a 3ª classe; basta ela estar no inventário. Se perder, troque por Emblemas na Kafra.</color>");
                var family = Synergy.FamilyOf(d.JobId);
                foreach (var r in Relics.All)
                    if (r.Family == family && r != relic)
                        sb.Append("\n• ").Append(r.Name).Append(" (").Append(Jobs.Get(r.JobId).Name).Append("): <color=#a0a0a0>").Append(r.Desc).Append("</color>");
                Body(head, sb.ToString());
            }

            Header(head, "Aura da Torre");
            {
                // Aura level 0 hides the toggle and explains how to earn the aura. Otherwise the
                // line shows the level out of 3, the challenge count and the on/off state.
                var aura = ClassProgress.AuraLevel();
                var row = UiKit.Row(head, 34f, 8f);
                UiKit.Label(row, aura == 0 ? "<color=#a0a0a0>Cumpra um desafio de classe na Torre sem Fim (andares 10, 20, 30...) para ganhar.</color>" : "Nível " + aura + "/3 (" + Journal.Get("twch") + " desafios). " + (ClassProgress.AuraHidden() ? "<color=#ff9a80>desligada</color>" : "<color=#90ff90>ligada</color>"), 14, Color.white, 600f, 34f);
                if (aura > 0) UiKit.Btn(row, ClassProgress.AuraHidden() ? "Ligar" : "Desligar", 100f, 28f, () => { ClassProgress.ToggleAura(); Rebuild(); }, 13);
                // The emblem count is shown only when a local player exists.
                if (player != null) Body(head, "<color=#a0a0a0>Emblemas de Classe: " + WorldDrops.Count(player, "RO_ClassEmblem") + "</color>");
            }
        }

        /// <summary>
        /// Daily quests get one of three markers: done, ready (progress has reached Need but the
        /// quest is not turned in), or a plain bullet.
        /// </summary>
        private static void JournalQuests(Transform head)
        {
            Header(head, "Missões do dia (Kafra)");
            var sb = new System.Text.StringBuilder();
            foreach (var q in Journal.Daily())
            {
                var progress = Journal.Progress(q);
                sb.Append(q.Done ? "<color=#80ff80>[feita]</color> " : progress >= q.Need ? "<color=#ffd700>[pronta]</color> " : "• ")
                    .Append(Journal.Describe(q)).Append("  <color=#a0a0a0>").Append(progress).Append("/").Append(q.Need).Append("</color>\n");
            }
            sb.Append("<color=#a0a0a0>Entregue e receba as recompensas em qualquer Mercador Kafra. As missões renovam todo dia e são iguais para o grupo.</color>");
            Body(head, sb.ToString());

            // Counters come from journal keys, except the tower, which shows the best floor from
            // DungeonSystem.
            Header(head, "Contadores");
            Body(head,
                "Monstros: " + Journal.Get("kill") + "   Elites: " + Journal.Get("elite") + "   MVPs errantes: " + Journal.Get("wmvp") + "\n" +
                "Masmorras: " + Journal.Get("dg") + "   Fendas com Ouro: " + Journal.Get("riftgold") + "   Torre: andar " + DungeonSystem.TowerBest() + "   Raides: " + Journal.Get("raid") + "\n" +
                "Invasões repelidas: " + Journal.Get("inv") + "   Acampamentos: " + Journal.Get("camp") + "   Tesouros: " + Journal.Get("treasure") + "   Luas de Sangue: " + Journal.Get("bloodmoon") + "   Missões: " + Journal.Get("quest"));
        }

        private void JournalAchievements(Transform head)
        {
            var d = RoPlayer.Data;
            int achieved = 0;
            // Counts the catalog achievements whose id the player already has.
            foreach (var a in Journal.Achievements) if (d.Achievements.Contains(a.Id)) achieved++;
            Header(head, "Título");
            {
                var row = UiKit.Row(head, 34f, 8f);
                UiKit.Label(row, "Atual: <color=#ffd780>" + (string.IsNullOrEmpty(d.Title) ? "nenhum" : d.Title) + "</color>", 15, Color.white, 220f, 34f);
                // "Nenhum" stores an empty title, which the line above shows as "nenhum". Every
                // title button saves the player right away before redrawing.
                UiKit.Btn(row, "Nenhum", 90f, 30f, () => { RoPlayer.Data.Title = ""; RoPlayer.Save(); Rebuild(); }, 13);
                RectTransform trow = null;
                var n = 0;
                foreach (var t in Journal.UnlockedTitles())
                {
                    // Unlocked titles go four to a row. With none unlocked, a hint is shown
                    // instead.
                    if (n % 4 == 0) trow = UiKit.Row(head, 34f, 8f);
                    UiKit.Btn(trow, t == d.Title ? "<color=#ffd700>" + t + "</color>" : t, 190f, 30f, () => { RoPlayer.Data.Title = t; RoPlayer.Save(); Rebuild(); }, 13);
                    n++;
                }
                if (n == 0) Body(head, "<color=#a0a0a0>Conquistas com título liberam nomes que aparecem para o grupo.</color>");
            }
            Header(head, "Conquistas " + achieved + "/" + Journal.Achievements.Count);
            var sb = new System.Text.StringBuilder();
            foreach (var a in Journal.Achievements)
            {
                var done = d.Achievements.Contains(a.Id);
                if (sb.Length > 0) sb.Append("\n");
                sb.Append(done ? "<color=#90ff90>[x] " : "<color=#b0b0b0>• ").Append("<b>").Append(a.Name).Append("</b></color> — ").Append(a.Desc);
                // The reward list is zeny, then item, then title, comma-separated. The parentheses
                // are left out when there is no reward.
                var reward = new System.Text.StringBuilder();
                if (a.Zeny > 0) reward.Append(a.Zeny.ToString("N0")).Append("z");
                if (a.ItemReward != null) reward.Append(reward.Length > 0 ? ", " : "").Append(a.ItemAmount).Append("× ").Append(Journal.ItemName(a.ItemReward));
                if (a.Title != null) reward.Append(reward.Length > 0 ? ", " : "").Append("título «").Append(a.Title).Append("»");
                if (reward.Length > 0) sb.Append("  <color=#a0a0a0>(").Append(reward).Append(")</color>");
            }
            Body(head, sb.ToString());
        }

        private static void JournalAlbum(Transform head)
        {
            var d = RoPlayer.Data;
            Header(head, "Álbum de cartas");
            Body(head, "<color=#a0a0a0>Toda carta que passar pelo seu inventário (ou já estiver em um equipamento) fica registrada, mesmo depois de usada ou trocada. Cada bioma completo: +1 em todos os atributos. Todas as 7 cartas MVP de masmorra: +5% de dano.</color>");
            var bonus = Journal.AlbumBonus();
            Body(head, "Bônus atual: <color=#90ff90>" + (bonus.Count == 0 ? "nenhum" : Equipment.DescribeEffects(bonus.ToArray(), ", ")) + "</color>");
            // Covers biomes 1 to 7. Unseen cards show as "???", and the heading turns gold when
            // seen reaches the biome's card count, which also holds for an empty biome.
            for (var tier = 1; tier <= 7; tier++)
            {
                var cards = Journal.AlbumCards(tier);
                var seen = 0;
                var sb = new System.Text.StringBuilder();
                foreach (var card in cards)
                {
                    var has = d.CardsSeen.Contains(card.ItemName);
                    if (has) seen++;
                    if (sb.Length > 0) sb.Append(", ");
                    sb.Append(has ? "<color=#e0a0ff>" + card.Display + "</color>" : "<color=#777777>???</color>");
                }
                Header(head, "Bioma " + tier + "  " + (seen >= cards.Count ? "<color=#ffd700>" : "<color=#a0a0a0>") + seen + "/" + cards.Count + "</color>");
                Body(head, sb.ToString());
            }
            var mvps = new System.Text.StringBuilder();
            var mvpSeen = 0;
            var mvpTotal = 0;
            // Only MVP cards with a Source count toward the dungeon MVP tally.
            foreach (var card in Cards.All)
            {
                if (!card.Mvp || card.Source == null) continue;
                mvpTotal++;
                var has = d.CardsSeen.Contains(card.ItemName);
                if (has) mvpSeen++;
                if (mvps.Length > 0) mvps.Append(", ");
                mvps.Append(has ? "<color=#ff8040>" + card.Display + "</color>" : "<color=#777777>???</color>");
            }
            Header(head, "Cartas MVP de masmorra  " + mvpSeen + "/" + mvpTotal);
            Body(head, mvps.ToString());
        }

        private static void JournalGroup(Transform head)
        {
            Header(head, "Sinergias de grupo");
            Body(head, "<color=#a0a0a0>Cada aliado a até " + RoConfig.SupportRange.Value.ToString("0") + " m dá a você um bônus pela família da classe dele (cada família conta uma vez). Com 3 famílias diferentes juntas (contando a sua), todos ganham o bônus de Trio.</color>");
            var help = new System.Text.StringBuilder();
            foreach (var family in Synergy.Families)
                help.Append("• <b>").Append(Synergy.FamilyName(family)).Append("</b> e evoluções: ").Append(Equipment.DescribeEffects(Synergy.FamilyBonus(family), ", ")).Append("\n");
            help.Append("• <b>Trio</b>: ").Append(Equipment.DescribeEffects(Synergy.TrioBonus, ", "));
            Body(head, help.ToString());
            var player = Player.m_localPlayer;
            bool trio;
            // NearbyFamilies returns the families of allies in range and sets trio. An empty
            // result prints the "no ally nearby" note.
            var near = Synergy.NearbyFamilies(player, out trio);
            var sb = new System.Text.StringBuilder("Agora: ");
            if (near.Count == 0) sb.Append("<color=#a0a0a0>nenhum aliado por perto</color>");
            foreach (var f in near) sb.Append("<color=#90ff90>").Append(Synergy.FamilyName(f)).Append("</color>  ");
            if (trio) sb.Append("<color=#ffd700>Trio ativo!</color>");
            Body(head, sb.ToString());
            Header(head, "Marcador compartilhado");
            Body(head, "Aperte <b>" + RoConfig.MarkerKey.Value + "</b> olhando para um ponto ou inimigo: o grupo vê uma luz, o nome e um pino no mapa por 30 s.");
        }

        // ------------------------------------------------------------ Kafra

        /// <summary>Abre a janela direto na área de serviços (o caixa falante do Mercador Kafra).</summary>
        public static void OpenKafra(RoStation station)
        {
            if (Instance == null || InventoryGui.instance == null) return;
            // The station is stored so BuildKafra can check distance. RequestList asks for the
            // Kafra list; when the reply changes Known or LastReply, the signature changes and
            // Update redraws the page.
            Instance._kafra = station;
            KafraServices.RequestList();
            if (!InventoryGui.IsVisible()) InventoryGui.instance.Show(null, 1);
            Instance.Open(Page.Kafra);
        }

        /// <summary>
        /// True only when a station is set, a local player exists, and the player is within 8 m of
        /// the station.
        /// </summary>
        private bool KafraNear()
        {
            var player = Player.m_localPlayer;
            return _kafra != null && player != null && Vector3.Distance(_kafra.transform.position, player.transform.position) <= 8f;
        }

        private void BuildKafra()
        {
            var head = _content;
            var d = RoPlayer.Data;
            var player = Player.m_localPlayer;
            // Once the player leaves the station's range, the next rebuild turns the page into a
            // hint.
            if (!KafraNear())
            {
                Body(head, "<color=#a0a0a0>Fale com um Mercador Kafra para usar a loja, as missões do dia e o teleporte.</color>");
                return;
            }

            var header = UiKit.Row(head, 36f, 10f);
            UiKit.Label(header, "<b>Mercador Kafra</b>   Zeny: <color=#ffd700>" + d.Zeny.ToString("N0") + "</color>", 17, UiKit.Gold, 360f, 36f);
            // Opening the shop fills the trader's catalog, closes this window and the inventory,
            // then shows Valheim's store. It quits silently if the station, trader or store GUI is
            // missing.
            UiKit.Btn(header, "Abrir a loja", 160f, 32f, () =>
            {
                var station = _kafra;
                if (station == null || station.Trader == null || StoreGui.instance == null) return;
                Stations.FillCatalog(station.Trader);
                _window.SetActive(false);
                InventoryGui.instance.Hide();
                StoreGui.instance.Show(station.Trader);
            }, 15);

            Header(head, "Missões do dia");
            foreach (var q in Journal.Daily())
            {
                var progress = Journal.Progress(q);
                var row = UiKit.Row(head, 36f, 10f);
                var lbl = UiKit.Label(row, (q.Done ? "<color=#80ff80>[feita]</color> " : "") + Journal.Describe(q) + "\n<size=12><color=#a0a0a0>" + progress + "/" + q.Need + " — " + Journal.DailyZeny() + "z + Oridecon/Elunium</color></size>", 14, Color.white, -1f, 36f);
                UiKit.Flexible(lbl.gameObject);
                // Turning a quest in calls Journal.Complete. The button is enabled only while the
                // quest is not done and progress has reached Need.
                var btn = UiKit.Btn(row, q.Type == "deliver" ? "Entregar" : "Concluir", 110f, 30f, () => { Journal.Complete(q); Rebuild(); }, 14);
                btn.interactable = !q.Done && progress >= q.Need;
            }
            Body(head, "<color=#a0a0a0>Concluindo as 3: bônus de zeny, 2 Gemas Azuis e chance de Mapa do Tesouro. As missões renovam todo dia e são iguais para o grupo.</color>");

            // salão de Odin
            var halRow = UiKit.Row(head, 36f, 10f);
            UiKit.Label(halRow, "<b>Salão de Odin</b>  <color=#a0a0a0>portais para todas as masmorras que você já descobriu (100z)</color>", 15, UiKit.Gold, -1f, 36f);
            // Zeny is spent before any window closes. If TrySpendZeny fails, nothing else happens.
            // interactable is a snapshot taken at build time.
            var halBtn = UiKit.Btn(halRow, "Ir ao Salão", 130f, 30f, () =>
            {
                if (!RoPlayer.TrySpendZeny(KafraServices.HallCost)) return;
                _window.SetActive(false);
                InventoryGui.instance.Hide();
                DungeonSystem.EnterHall();
            }, 14);
            halBtn.interactable = d.Zeny >= KafraServices.HallCost;

            // viagem até portais já conhecidos (desbloqueiam sem chegar lá a pé)
            Header(head, "Viajar para um portal de masmorra");
            var portalRows = 0;
            // Lists only discovered dungeons whose position is known, and skips those within 40 m
            // of the player.
            foreach (var dng in Dungeons.All)
            {
                if (!DungeonSystem.Discovered(dng) || DungeonSystem.Instance == null || !DungeonSystem.Instance.HasPosition(dng)) continue;
                var p = DungeonSystem.GateTravelPoint(dng);
                var dist = Vector3.Distance(player.transform.position, p);
                if (dist < 40f) continue;
                portalRows++;
                var cost = KafraServices.Cost(dist);
                var row = UiKit.Row(head, 32f, 10f);
                var block = DungeonSystem.CanStart(dng);
                var txt = UiKit.Label(row, dng.Name + "  <size=12><color=#a0a0a0>(Nv " + ClassProgress.RecommendedLevel(dng) + "+, " + Guide.Direction(player.transform.position, p) + ")</color> " + (block == null ? "<color=#90ff90>disponível</color>" : "<color=#ff9a80>" + block + "</color>") + "</size>", 14, Color.white, -1f, 32f);
                UiKit.Flexible(txt.gameObject);
                var btn = UiKit.Btn(row, cost.ToString("N0") + "z", 110f, 28f, () =>
                {
                    // The click recomputes the cost from the player's position at that moment, so
                    // moving after the page was built changes the price charged.
                    if (!RoPlayer.TrySpendZeny(KafraServices.Cost(Vector3.Distance(Player.m_localPlayer.transform.position, DungeonSystem.GateTravelPoint(dng))))) return;
                    _window.SetActive(false);
                    InventoryGui.instance.Hide();
                    DungeonSystem.TravelTo(DungeonSystem.GateTravelPoint(dng));
                }, 13);
                btn.interactable = d.Zeny >= cost;
            }
            if (portalRows == 0) Body(head, "<color=#888888>Nenhum portal descoberto ainda. Chegue perto de um portal de masmorra para registrá-lo.</color>");

            // teleporte para outros pontos da Kafra
            var travelRow = UiKit.Row(head, 34f, 10f);
            UiKit.Label(travelRow, "<b>Teleporte Kafra</b>  <color=#a0a0a0>(leva qualquer item)</color>", 17, UiKit.Gold, 420f, 34f);
            UiKit.Btn(travelRow, "Atualizar", 110f, 30f, () => { KafraServices.RequestList(); Rebuild(); }, 14);
            var rows = 0;
            // Known Kafra points within 30 m of the player are left out. The row count decides
            // whether an empty-list message is shown.
            foreach (var p in KafraServices.Known)
            {
                var dist = Vector3.Distance(player.transform.position, p);
                if (dist < 30f) continue;
                rows++;
                var cost = KafraServices.Cost(dist);
                var row = UiKit.Row(head, 34f, 10f);
                var label = UiKit.Label(row, KafraServices.Label(player.transform.position, p), 14, Color.white, -1f, 34f);
                UiKit.Flexible(label.gameObject);
                var btn = UiKit.Btn(row, cost.ToString("N0") + "z", 110f, 30f, () =>
                {
                    _window.SetActive(false);
                    InventoryGui.instance.Hide();
                    KafraServices.Teleport(p);
                }, 14);
                btn.interactable = d.Zeny >= cost;
            }
            // A negative LastReply is shown as still waiting for an answer. Otherwise an empty
            // list means there is no other Kafra to travel to.
            if (rows == 0) Body(head, "<color=#888888>" + (KafraServices.LastReply < 0f ? "Consultando as Kafras do mundo..." : "Nenhuma outra Kafra construída. Construa outra (martelo → Ragnarok) ou conquiste um acampamento para viajar até lá.") + "</color>");

            // troca de Emblemas
            var have = WorldDrops.Count(player, "RO_ClassEmblem");
            // The emblem count is taken once, at build time, and reused for every offer's enabled
            // state.
            Header(head, "Troca de Emblemas  <size=14><color=#a0a0a0>(você tem " + have + ")</color></size>");
            // With no offers, a hint about changing to a first class replaces the list.
            var offers = ClassProgress.EmblemOffers();
            if (offers.Count == 0) Body(head, "<color=#888888>Mude para uma classe de 1ª para ver as peças e relíquias da sua família.</color>");
            foreach (var offer in offers)
            {
                var row = UiKit.Row(head, 32f, 10f);
                var l = UiKit.Label(row, offer.Name + "  <size=12><color=#a0a0a0>" + offer.Note + "</color>" + (offer.Blocked != null ? "  <color=#ff9a80>" + offer.Blocked + "</color>" : "") + "</size>", 14, Color.white, -1f, 32f);
                UiKit.Flexible(l.gameObject);
                var btn = UiKit.Btn(row, offer.Cost + " emblemas", 130f, 28f, () =>
                {
                    if (ClassProgress.Exchange(offer)) Rebuild();
                }, 13);
                // An offer is enabled only when it is not blocked and the counted emblems cover
                // its cost. A successful Exchange redraws the page.
                btn.interactable = offer.Blocked == null && have >= offer.Cost;
            }
            Body(head, "<color=#a0a0a0>Emblemas caem de MVPs de masmorra (mais na raide e em níveis altos), MVPs errantes, chefes da Torre, capítulos da Jornada, marcos de nível e desafios de classe da Torre. Peças intermediárias: 4; finais: 10; relíquia perdida: 6.</color>");
        }

        // ------------------------------------------------------------ Servidor (só o host)

        /// <summary>True se este jogador é o host (config sincronizada, monstros, loot e recargas são do host).</summary>
        public static bool IsHost => ZNet.instance != null && ZNet.instance.IsServer();

        /// <summary>
        /// Non-hosts see only a notice; the Server tab is also hidden for them by Rebuild.
        /// </summary>
        private void BuildServer()
        {
            var head = _content;
            if (!IsHost)
            {
                Body(head, "<color=#a0a0a0>Só o host pode mudar estas opções.</color>");
                return;
            }
            Header(head, "Opções do servidor");
            Body(head, "<color=#a0a0a0>Valem para todos os jogadores e ficam salvas no arquivo de configuração do host.</color>");

            // dificuldade
            var row = UiKit.Row(head, 34f, 8f);
            UiKit.Label(row, "Dificuldade: <b>" + WorldContent.Difficulty.Name + "</b>", 15, Color.white, 300f, 34f);
            // Cycles to the next difficulty and wraps to the first after the last. If the current
            // one is not in the list, IndexOf gives -1, so the next choice is index 0.
            UiKit.Btn(row, "Trocar", 100f, 28f, () =>
            {
                var all = WorldContent.Difficulties;
                var i = all.IndexOf(WorldContent.Difficulty);
                RoConfig.Difficulty.Value = all[(i + 1) % all.Count].Id;
                Rebuild();
            }, 13);

            // Each row shows the value in its format and steps it by the given amount inside its
            // minimum and maximum.
            FloatRow(head, "EXP por ponto de HP", RoConfig.ExpPerHp, 0.05f, 0.05f, 5f, "0.00");
            FloatRow(head, "Taxa de zeny", RoConfig.ZenyRate, 0.1f, 0.1f, 10f, "0.0");
            FloatRow(head, "Chance de carta", RoConfig.CardDropChance, 0.001f, 0f, 0.2f, "0.000");
            FloatRow(head, "Multiplicador de drop de equipamentos", RoConfig.EquipDropMultiplier, 0.25f, 0f, 10f, "0.00");
            FloatRow(head, "Chance de elite", RoConfig.EliteChance, 0.01f, 0f, 0.5f, "0.00");
            FloatRow(head, "Chance de Lua de Sangue", RoConfig.BloodMoonChance, 0.02f, 0f, 1f, "0.00");
            FloatRow(head, "Chance de invasão", RoConfig.InvasionChance, 0.05f, 0f, 1f, "0.00");
            FloatRow(head, "Recarga padrão das masmorras (min)", RoConfig.DungeonCooldownMinutes, 5f, 0f, 240f, "0");
            FloatRow(head, "Recarga da raide (min)", RoConfig.RaidCooldownMinutes, 5f, 0f, 480f, "0");
            BoolRow(head, "Dividir o zeny no grupo", RoConfig.SplitZeny);
            BoolRow(head, "Tempo de conjuração das magias fortes", RoConfig.CastTimes);
            BoolRow(head, "Teleporte sem limite de itens", RoConfig.FreeTeleport);
            BoolRow(head, "Saque direto no inventário", RoConfig.DirectLoot);
            BoolRow(head, "MVPs errantes", RoConfig.WanderingMvpEnabled);
            BoolRow(head, "Invasões noturnas", RoConfig.InvasionsEnabled);
            Body(head, "<color=#a0a0a0>A recarga de cada masmorra fica em 9 - Masmorras e equipamentos → RecargaPorMasmorra (no arquivo).</color>");
        }

        /// <summary>
        /// The value is clamped after each step, so a press at the edge changes nothing: ExpPerHp
        /// at 0.05, with step 0.05 and minimum 0.05, stays at 0.05.
        /// </summary>
        private void FloatRow(Transform head, string label, ConfigEntry<float> entry, float step, float min, float max, string fmt)
        {
            var row = UiKit.Row(head, 32f, 8f);
            UiKit.Label(row, label + ": <b>" + entry.Value.ToString(fmt) + "</b>", 14, Color.white, 420f, 32f);
            UiKit.Btn(row, "−", 40f, 28f, () => { entry.Value = Mathf.Clamp(entry.Value - step, min, max); Rebuild(); }, 16);
            UiKit.Btn(row, "+", 40f, 28f, () => { entry.Value = Mathf.Clamp(entry.Value + step, min, max); Rebuild(); }, 16);
        }

        /// <summary>
        /// Flips the entry and redraws. The button text names the action a click will perform, not
        /// the current state.
        /// </summary>
        private void BoolRow(Transform head, string label, ConfigEntry<bool> entry)
        {
            var row = UiKit.Row(head, 32f, 8f);
            UiKit.Label(row, label + ": " + (entry.Value ? "<color=#90ff90>ligado</color>" : "<color=#ff9a80>desligado</color>"), 14, Color.white, 420f, 32f);
            UiKit.Btn(row, entry.Value ? "Desligar" : "Ligar", 100f, 28f, () => { entry.Value = !entry.Value; Rebuild(); }, 13);
        }

        // ------------------------------------------------------------ Wiki e guia

        /// <summary>Novidades para quem já tinha o mod (primeiro spawn da versão nova).</summary>
        private static bool NewsPending
        {
            get
            {
                // Pending when the player's m_customData lacks "ro_seenver" or holds a value other
                // than Plugin.Version. Without a local player, nothing is pending.
                var p = Player.m_localPlayer;
                string seen;
                return p != null && (!p.m_customData.TryGetValue("ro_seenver", out seen) || seen != Plugin.Version);
            }
        }

        /// <summary>
        /// Shown at the top of Status while pending. "Entendi" writes the current version into the
        /// player's custom data, which hides the block from then on.
        /// </summary>
        private void BuildNews(Transform head)
        {
            if (!NewsPending) return;
            Header(head, "Novidades da versão 0.14.0");
            var sb = new System.Text.StringBuilder();
            foreach (var n in News) sb.Append("• ").Append(n).Append("\n");
            Body(head, sb.ToString().TrimEnd());
            var row = UiKit.Row(head, 32f, 8f);
            UiKit.Btn(row, "Entendi", 120f, 28f, () =>
            {
                Player.m_localPlayer.m_customData["ro_seenver"] = Plugin.Version;
                Rebuild();
            }, 14);
        }

        /// <summary>
        /// Order must match the switch in BuildWiki: guide, dungeons, world, equipment, cards.
        /// </summary>
        private static readonly string[] WikiSections = { "Guia", "Masmorras", "Mundo", "Equipamentos", "Cartas" };
        /// <summary>
        /// Query kept across rebuilds and written back into each newly built input box.
        /// </summary>
        private string _wikiQuery = "";
        /// <summary>
        /// Static so SearchFocused can be read without an instance. It points at the box from the
        /// latest wiki build. Once that box is destroyed by a later rebuild, Unity's overloaded
        /// null check reports it as null.
        /// </summary>
        private static UnityEngine.UI.InputField _searchInput;

        /// <summary>True enquanto a caixa de busca tem o foco (o inventário não deve fechar com Tab/I/Esc).</summary>
        public static bool SearchFocused => _searchInput != null && _searchInput.isFocused;

        /// <summary>Caixa de busca da wiki (filtra todas as seções ao digitar; Enter aplica).</summary>
        private void BuildWikiSearch(Transform head)
        {
            var row = UiKit.Row(head, 34f, 8f);
            UiKit.Label(row, "Buscar:", 15, UiKit.Gold, 70f, 34f);
            var box = UiKit.Box(row, "RO_Search");
            UiKit.Size(box.gameObject, 360f, 30f);
            var bg = box.gameObject.AddComponent<Image>();
            bg.color = new Color(0f, 0f, 0f, 0.5f);
            // The InputField is assembled by hand on the box. A label with rich text turned off
            // becomes its text component, so typed angle brackets stay literal.
            var input = box.gameObject.AddComponent<UnityEngine.UI.InputField>();
            var text = UiKit.Label(box, _wikiQuery, 15, Color.white);
            UiKit.Stretch(text.rectTransform);
            text.rectTransform.offsetMin = new Vector2(6f, 2f);
            text.rectTransform.offsetMax = new Vector2(-6f, -2f);
            text.supportRichText = false;
            input.textComponent = text;
            input.text = _wikiQuery;
            // The query changes only when editing ends, so results update on Enter or loss of
            // focus rather than on every keystroke.
            input.onEndEdit.AddListener(v => { _wikiQuery = v ?? ""; Rebuild(); });
            _searchInput = input;
            UiKit.Btn(row, "Limpar", 80f, 28f, () => { _wikiQuery = ""; Rebuild(); }, 13);
            // Results appear only once the trimmed query has at least two characters.
            if (_wikiQuery.Trim().Length >= 2) WikiResults(head, _wikiQuery.Trim());
        }

        /// <summary>
        /// Removes anything between angle brackets so rich-text tags are not matched; null becomes
        /// an empty string. Example: "&lt;b&gt;Orc&lt;/b&gt;" gives "Orc".
        /// </summary>
        private static string Plain(string s) { return System.Text.RegularExpressions.Regex.Replace(s ?? "", "<[^>]+>", ""); }

        /// <summary>
        /// Builds a list of title/body pairs from world sections, dungeons, cards, equipment and
        /// skills, leaving out skills of the job "Item". It then keeps pairs whose tag-free,
        /// invariant-lowercase text contains the lowercased query.
        /// </summary>
        private static void WikiResults(Transform head, string q)
        {
            var needle = q.ToLowerInvariant();
            // índice: capítulos da Wiki + masmorras + cartas + equipamentos + skills
            var index = new List<KeyValuePair<string, string>>();
            foreach (var s in Core.WorldWiki.Sections()) index.Add(s);
            foreach (var d in Dungeons.All) index.Add(new KeyValuePair<string, string>(d.Name, d.Description));
            foreach (var c in Cards.All) index.Add(new KeyValuePair<string, string>("Carta " + c.Display, Equipment.DescribeEffects(c.Effects, ", ") + " — " + Cards.SlotName(c.Slot)));
            foreach (var e in Equipment.All) index.Add(new KeyValuePair<string, string>(e.Name, Equipment.DescribeEffects(e.Effects, ", ") + (e.ClassEffects != null ? " | classe: " + Equipment.DescribeEffects(e.ClassEffects, ", ") : "") + " — " + e.Source));
            foreach (var s in SkillDefs.All) if (s.Job != "Item") index.Add(new KeyValuePair<string, string>(s.Name + " (" + Jobs.Get(s.Job).Name + ")", s.Summary + " " + (s.PerLevel != null ? s.PerLevel(s.MaxLevel) : "")));
            int shown = 0;
            foreach (var e in index)
            {
                var text = Plain(e.Key + " " + e.Value).ToLowerInvariant();
                if (text.IndexOf(needle) < 0) continue;
                Header(head, e.Key);
                Body(head, e.Value);
                // Stops at 25 matches and adds a note asking for a narrower search.
                if (++shown >= 25) { Body(head, "<color=#a0a0a0>Mais resultados… refine a busca.</color>"); break; }
            }
            // With no matches, the query is echoed back in a "nothing found" line.
            if (shown == 0) Body(head, "<color=#a0a0a0>Nada encontrado para \"" + q + "\".</color>");
        }

        private void BuildWiki()
        {
            var head = _content;
            var sub = UiKit.Row(head, 34f, 8f);
            for (var i = 0; i < WikiSections.Length; i++)
            {
                var idx = i;
                UiKit.Btn(sub, (i == _wikiSection ? "<color=#ffd700>" : "") + WikiSections[i] + (i == _wikiSection ? "</color>" : ""), 130f, 32f, () => { _wikiSection = idx; Rebuild(); }, 15);
            }
            // The note on the saved HTML wiki is fixed text shown above the search box.
            UiKit.Label(head, "<color=#a0a0a0>A wiki completa também é salva como página da web: RagnarokValheim_Wiki.html (pasta do perfil do r2modman).</color>", 12, Color.white, -1f, -1f);
            BuildWikiSearch(head);
            // o capítulo escolhido fica de fora quando há busca; os resultados mostram tudo
            if (_wikiQuery.Trim().Length >= 2) return;
            // Only reached without an active search; the chosen section is drawn below the search
            // row.
            switch (_wikiSection)
            {
                case 0: WikiGuide(head); break;
                case 1: WikiDungeons(head); break;
                // World sections are drawn inline, one header and body per pair.
                case 2:
                    foreach (var section in Core.WorldWiki.Sections())
                    {
                        Header(head, section.Key);
                        Body(head, section.Value);
                    }
                    break;
                case 3: WikiEquipment(head); break;
                default: WikiCards(head); break;
            }
        }

        /// <summary>
        /// Shared styles: Header is bold gold 19 pt text, and Body is plain white 14 pt text with
        /// no fixed width or height passed.
        /// </summary>
        private static void Header(Transform head, string text) { UiKit.Label(head, "<b>" + text + "</b>", 19, UiKit.Gold, -1f, 30f); }

        private static void Body(Transform head, string text) { UiKit.Label(head, text, 14, Color.white, -1f, -1f); }

        /// <summary>
        /// Shows the current objective in detail, then every guide stage with its dungeon, set,
        /// classes and boss, then fixed tips.
        /// </summary>
        private void WikiGuide(Transform head)
        {
            Header(head, "O que fazer agora");
            Body(head, Guide.Detailed());
            Header(head, "Rota completa de progressão");
            var cur = Guide.Current();
            // Each stage is colored by state: green when its boss key is set, gold when it is the
            // current guide stage, gray otherwise.
            foreach (var s in Guide.Stages)
            {
                var dng = Dungeons.ByTier(s.Tier);
                var beaten = Progression.HasKey(s.BossKey);
                var current = cur != null && cur.Tier == s.Tier;
                var color = beaten ? "#80c080" : current ? "#ffd700" : "#c0c0c0";
                Body(head, "<color=" + color + "><b>" + s.Tier + ". " + s.Biome + "</b> (nível " + s.Levels + ")" + (beaten ? " (concluído)" : current ? " — você está aqui" : "") + "</color>" +
                    "\n   Masmorra: " + dng.Name + " → " + Equipment.Sets[dng.SetId].Name +
                    "\n   Classe: " + s.Classes +
                    "\n   Chefe: " + s.Boss + " (libera nível " + NextCap(s.BossKey) + ")");
            }
            Header(head, "Dicas");
            Body(head, "• Os portais das masmorras aparecem no mapa (ícone de chefe) com o status: bloqueada, recarga ou disponível.\n" +
                "• Cada masmorra tem a sua própria recarga (veja na aba Masmorras ou no portal). Terminar uma não trava as outras. Todos que estiverem perto quando ela começa entram na recarga dela e podem pegar o loot.\n" +
                "• Se ninguém do grupo estiver vivo perto do portal, a masmorra falha. Se quem iniciou morrer ou se afastar, há 60 s para trazê-lo de volta.\n" +
                "• Cada vitória libera o próximo nível da masmorra (Shift + E no portal escolhe o nível). Ao lado dos portais comuns fica a Fenda do Tempo.\n" +
                "• Peças especiais não gastam durabilidade, mas também não podem ser melhoradas na bancada (já vêm reforçadas). Podem ser refinadas e receber cartas.");
        }

        /// <summary>
        /// Finds the base cap unlocked by the milestone with this global key. An unknown key shows
        /// "—".
        /// </summary>
        private static string NextCap(string key)
        {
            foreach (var m in Progression.Milestones) if (m.GlobalKey == key) return m.BaseCap.ToString();
            return "—";
        }

        private void WikiDungeons(Transform head)
        {
            var player = Player.m_localPlayer;
            foreach (var d in Dungeons.All)
            {
                var block = DungeonSystem.CanStart(d);
                // The direction is given only when the dungeon's position is known and a local
                // player exists.
                var direction = DungeonSystem.Instance != null && DungeonSystem.Instance.HasPosition(d) && player != null
                    ? Guide.Direction(player.transform.position, DungeonSystem.Instance.PositionOf(d)) : "local ainda não calculado";
                Header(head, (d.Kind == DungeonKind.Normal ? d.Tier + ". " : "★ ") + d.Name);
                var mvpName = d.MvpTitle != null ? d.MvpTitle + " (" + Equipment.MonsterName(d.Mvp) + ")" : Equipment.MonsterName(d.Mvp);
                // Tower entries show checkpoint and record. Other kinds show the unlocked level
                // and group record, and normal dungeons also show their rift record.
                var extra = d.Kind == DungeonKind.Tower
                    ? "• Checkpoint: andar " + DungeonSystem.TowerCheckpoint() + " | Recorde: " + DungeonSystem.DescribeRecord(d)
                    : "• Nível liberado: +" + DungeonSystem.Unlocked(d) + " | Recorde do grupo: " + DungeonSystem.DescribeRecord(d) + (d.Kind == DungeonKind.Normal ? "\n• Fenda do Tempo: " + DungeonSystem.DescribeRiftRecord(d) : "");
                // A cooldown of 0 or less reads "nenhuma". Normal dungeons also list the rift
                // cooldown.
                var cd = DungeonSystem.CooldownMinutes(d, false);
                Body(head, d.Description +
                    "\n• Recarga: " + (cd > 0 ? cd.ToString("0") + " min" : "nenhuma") + (d.Kind == DungeonKind.Normal ? " (Fenda do Tempo: " + DungeonSystem.CooldownMinutes(d, true).ToString("0") + " min)" : "") +
                    "\n• Bioma: " + BiomeName(d.Biome) + " | nível " + d.Levels + " | " + direction +
                    "\n• Libera após: " + d.UnlockBoss + " | Status: " + (block == null ? "<color=#90ff90>disponível</color>" : "<color=#ff9a80>" + block + "</color>") +
                    "\n• Monstros: " + Names(d.Waves) +
                    "\n• " + (d.Kind == DungeonKind.Tower ? "Chefes: MVPs das masmorras, a cada 10 andares" : "MVP: " + mvpName + " (" + d.MvpStars + " estrela(s))") +
                    "\n• Recompensas: peças do " + Equipment.Sets[d.SetId].Name + ", " + Equipment.ById[d.Accessory].Name + ", carta do MVP, carta MVP de masmorra, Oridecon/Elunium, Gema Azul e ouro (mais com o nível).\n" + extra);
            }
        }

        /// <summary>
        /// Only normal dungeons get a set section. Unique monster drops follow in one combined
        /// block.
        /// </summary>
        private void WikiEquipment(Transform head)
        {
            foreach (var d in Dungeons.All)
            {
                if (d.Kind != DungeonKind.Normal) continue;
                var set = Equipment.Sets[d.SetId];
                Header(head, set.Name + " — " + d.Name);
                var sb = new System.Text.StringBuilder();
                sb.Append("<color=#a0e0a0>2 peças: ").Append(Equipment.DescribeEffects(set.Bonus2, ", ")).Append("\n4 peças: ").Append(Equipment.DescribeEffects(set.Bonus4, ", ")).Append("</color>");
                foreach (var piece in set.Pieces)
                    sb.Append("\n• <b>").Append(Equipment.ById[piece].Name).Append("</b>: ").Append(Equipment.DescribeEffects(Equipment.ById[piece].Effects, ", "));
                var acc = Equipment.ById[d.Accessory];
                sb.Append("\n• <b>").Append(acc.Name).Append("</b> (acessório, 20%): ").Append(Equipment.DescribeEffects(acc.Effects, ", "));
                Body(head, sb.ToString());
            }
            Header(head, "Peças únicas de monstros");
            var sb2 = new System.Text.StringBuilder();
            foreach (var drop in Equipment.Drops)
            {
                var def = Equipment.ById[drop.Item];
                if (sb2.Length > 0) sb2.Append("\n");
                sb2.Append("• <b>").Append(def.Name).Append("</b> — ").Append(def.Source).Append(": ").Append(Equipment.DescribeEffects(def.Effects, ", "));
            }
            Body(head, sb2.ToString());
        }

        /// <summary>
        /// Goes through every CardSlot value and lists that slot's cards. A slot with no cards
        /// still gets its heading and an empty body.
        /// </summary>
        private void WikiCards(Transform head)
        {
            foreach (CardSlot slot in Enum.GetValues(typeof(CardSlot)))
            {
                Header(head, "Cartas de " + Cards.SlotName(slot));
                var sb = new System.Text.StringBuilder();
                foreach (var c in Cards.All)
                {
                    if (c.Slot != slot) continue;
                    if (sb.Length > 0) sb.Append("\n");
                    sb.Append("• <b>").Append(c.Mvp ? "MVP " : "").Append(c.Display).Append("</b> (bioma ").Append(c.Tier).Append(c.Source != null ? ", " + c.Source : "").Append("): ").Append(Equipment.DescribeEffects(c.Effects, ", "));
                }
                Body(head, sb.ToString());
            }
            // Chances are shown as percentages: a CardDropChance of 0.005 reads "0.5%".
            Body(head, "<color=#a0a0a0>Chance: " + (RoConfig.CardDropChance.Value * 100f).ToString("0.##") + "% por abate (mais com estrelas); MVP " + (RoConfig.MvpCardDropChance.Value * 100f).ToString("0") + "%. Insira no Altar de Cartas; remover custa zeny e devolve a carta.</color>");
        }

        /// <summary>Nome do bioma para os textos do Guia e da Wiki.</summary>
        public static string BiomeName(Heightmap.Biome b)
        {
            // Biomes not listed fall back to the enum's own name.
            switch (b)
            {
                case Heightmap.Biome.Meadows: return "Campos";
                case Heightmap.Biome.BlackForest: return "Floresta Negra";
                case Heightmap.Biome.Swamp: return "Pântano";
                case Heightmap.Biome.Mountain: return "Montanha";
                case Heightmap.Biome.Plains: return "Planícies";
                case Heightmap.Biome.Mistlands: return "Brumas";
                case Heightmap.Biome.AshLands: return "Terras de Cinzas";
                default: return b.ToString();
            }
        }

        /// <summary>
        /// Maps each monster id to its display name and joins the names with commas.
        /// </summary>
        private static string Names(string[] monsters)
        {
            var list = new List<string>();
            foreach (var m in monsters) list.Add(Equipment.MonsterName(m));
            return string.Join(", ", list.ToArray());
        }
    }
}
