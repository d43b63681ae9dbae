/*
 * Each frame this behaviour polls input, advances skill casting and handles hotbar and status
 * keys, then builds its HUD under Jotunn's front GUI canvas once that canvas, the game Hud and
 * player data are ready. After the build, it shows or hides the HUD root by config and the game's
 * user-hidden flag and applies scale and vertical offset. Cooldown overlays and the cast bar
 * refresh every frame, while the level line, experience bars, slot icons, key labels and quest
 * tracker refresh every 0.25 s. Key rebinding is static state: BeginCapture arms a slot, and
 * HandleKeys hands each frame to HandleCapture until a key is bound or Escape cancels. A Harmony
 * prefix stops the game's own hotbar item use while Alt is held.
 */
using System.Text;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using RagnarokValheim.Content;
using RagnarokValheim.Core;
using RagnarokValheim.Data;
using UnityEngine;
using UnityEngine.UI;

namespace RagnarokValheim.UI
{
    /// Barra de habilidades estilo Ragnarök: fileira de 8 espaços, nível de base/classe,
    /// EXP de base e de classe, cast e rastreador de missões.
    public class RoHud : MonoBehaviour
    {
        /// <summary>
        /// Per-slot widgets filled by BuildSlot, indexed by visible slot 0..HotbarSize-1; the
        /// hotbar entry each one shows is PageOffset + i.
        /// </summary>
        private readonly Text[] _cdText = new Text[SkillSystem.HotbarSize];
        private readonly Image[] _icons = new Image[SkillSystem.HotbarSize];
        private readonly RectTransform[] _cool = new RectTransform[SkillSystem.HotbarSize];
        private readonly Text[] _keys = new Text[SkillSystem.HotbarSize];
        /// <summary>
        /// Skill id last drawn in each visible slot, so UpdateTexts reloads a sprite only when the
        /// id under that slot changes.
        /// </summary>
        private readonly string[] _shown = new string[SkillSystem.HotbarSize];
        /// <summary>
        /// Stays null until Build runs; Update uses that null as its signal to build.
        /// </summary>
        private RectTransform _root;
        private Text _line;
        private Text _tracker;
        private Text _cast;
        private UiKit.Bar _baseBar, _jobBar;
        /// <summary>
        /// Countdown in seconds shared by the text refresh and the hidden-HUD tracker refresh; each
        /// run reloads it to 0.25.
        /// </summary>
        private float _timer;

        /// slot 0..7 esperando tecla para o espaço da barra (-1 = nenhum)
        public static int CaptureSlot = -1;
        /// <summary>
        /// Unscaled time before which capture ignores input, so the click or key that started the
        /// capture is not bound itself.
        /// </summary>
        private static float _captureFrom;

        /// <summary>
        /// Polling, cast ticking and key handling come before the build check, so they run every
        /// frame even before the HUD exists.
        /// </summary>
        private void Update()
        {
            RoConfig.PollMouse();
            SkillSystem.TickCast();
            HandleKeys();
            if (_root == null)
            {
                // Building waits for all three conditions; until then the method returns after
                // input handling.
                if (GUIManager.CustomGUIFront == null || Hud.instance == null || !RoPlayer.Ready) return;
                Build();
            }
            // Hidden when disabled in config, while player data isn't ready, or while the player
            // has hidden the game HUD.
            bool show = RoConfig.ShowHud.Value && RoPlayer.Ready && !Hud.IsUserHidden();
            if (_root.gameObject.activeSelf != show) _root.gameObject.SetActive(show);
            // The tracker is not part of the hidden HUD, so it still refreshes, on the same 0.25 s timer.
            if (!show) { if ((_timer -= Time.deltaTime) <= 0f) { _timer = 0.25f; UpdateTracker(); } return; }
            // Scale is floored at 0.5, so a config value of zero or below cannot shrink the HUD to
            // nothing.
            float sc = Mathf.Max(0.5f, RoConfig.UiScale.Value);
            _root.localScale = new Vector3(sc, sc, 1f);
            _root.anchoredPosition = new Vector2(0f, RoConfig.HudOffsetY.Value);
            UpdateCooldowns();
            if (_cast != null)
            {
                var c = SkillSystem.Casting;
                if (c == null) _cast.text = "";
                else
                {
                    // Elapsed cast time over total cast time, with the total floored at 0.05 s to
                    // avoid dividing by zero; for start 10, end 12 and time 10.5 the fraction is
                    // 0.25, so fill is 5: five blue bars and fifteen gray.
                    float f = Mathf.Clamp01(
                        (Time.time - SkillSystem.CastStart) / Mathf.Max(0.05f, SkillSystem.CastEnd - SkillSystem.CastStart));
                    int fill = Mathf.RoundToInt(f * 20f);
                    _cast.text = "<b>" + c.Name + "</b>  <color=#80b0ff>" + new string('|', fill) +
                                 "</color><color=#444444>" + new string('|', 20 - fill) + "</color>";
                }
            }
            // Texts refresh every 0.25 s, and cooldowns every frame.
            _timer -= Time.deltaTime;
            // Cooldowns and the cast bar have already updated this frame; only the slower text
            // pass waits for the timer.
            if (_timer > 0) return;
            _timer = 0.25f;
            UpdateTexts();
        }

        /// <summary>
        /// The slot is 0-based, and the log shows slot + 1; the 0.25 s delay uses unscaled time, so
        /// it still expires while game time is paused.
        /// </summary>
        public static void BeginCapture(int slot)
        {
            Plugin.Log.LogInfo("Esperando tecla para o espaço " + (slot + 1) + "...");
            CaptureSlot = slot;
            _captureFrom = Time.unscaledTime + 0.25f;
        }

        /// <summary>
        /// Modifiers are never bound as the main key of a combo; they are recorded only as
        /// modifiers of it.
        /// </summary>
        private static bool IsModifier(KeyCode k)
        {
            return k == KeyCode.LeftAlt || k == KeyCode.RightAlt ||
                   k == KeyCode.LeftControl || k == KeyCode.RightControl ||
                   k == KeyCode.LeftShift || k == KeyCode.RightShift ||
                   k == KeyCode.AltGr || k == KeyCode.LeftCommand || k == KeyCode.RightCommand;
        }

        /// <summary>
        /// Runs every frame while CaptureSlot is 0 or above, in place of normal hotkey handling.
        /// </summary>
        private static void HandleCapture()
        {
            if (Time.unscaledTime < _captureFrom) return;
            if (Application.isFocused) RoConfig.LogOsKeys();
            // Escape cancels without changing any binding.
            if (Input.GetKeyDown(KeyCode.Escape)) { CaptureSlot = -1; RoPanel.RefreshIfOpen(); return; }
            // The full KeyCode list is built once and cached for later captures.
            if (_allKeys == null) _allKeys = (KeyCode[])System.Enum.GetValues(typeof(KeyCode));
            foreach (var key in _allKeys)
            {
                // Left and right mouse buttons are skipped, and so are key codes from 330 up, the
                // joystick range in Unity's KeyCode.
                if (key == KeyCode.None || key == KeyCode.Mouse0 || key == KeyCode.Mouse1) continue;
                if (IsModifier(key) || (int)key >= 330 || !RoConfig.Pressed(key)) continue;
                // Left and right variants fold into the left code, so Right Ctrl with Q is stored
                // as LeftControl plus Q.
                var mods = new System.Collections.Generic.List<KeyCode>();
                if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) mods.Add(KeyCode.LeftAlt);
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) mods.Add(KeyCode.LeftControl);
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) mods.Add(KeyCode.LeftShift);
                var combo = new KeyboardShortcut(key, mods.ToArray());
                // remove a mesma tecla dos outros espaços
                for (int i = 0; i < SkillSystem.HotbarSize; i++)
                    if (i != CaptureSlot && RoConfig.SkillKeys[i].Value.Equals(combo))
                        RoConfig.SkillKeys[i].Value = new KeyboardShortcut(KeyCode.None);
                // Written after the loop above clears every other slot holding the same combo, so
                // one combo triggers at most one slot.
                RoConfig.SkillKeys[CaptureSlot].Value = combo;
                RoPlayer.Notify("Espaço " + (CaptureSlot + 1) + " da barra: " + RoConfig.ShortName(combo));
                Plugin.Log.LogInfo("Tecla capturada para o espaço " + (CaptureSlot + 1) + ": " + combo);
                // Ending capture here lets HandleKeys resume normal hotkey handling from the next
                // frame.
                CaptureSlot = -1;
                _shownKeys = null;   // força refresco dos rótulos
                RoPanel.RefreshIfOpen();
                // Only the first pressed key found in enum order is bound; any others pressed that
                // frame are ignored.
                break;
            }
        }

        /// <summary>
        /// Static cache of every KeyCode value, filled on the first capture.
        /// </summary>
        private static KeyCode[] _allKeys;
        /// <summary>
        /// Static, so a capture can clear it; null makes UpdateKeyLabels rewrite every label.
        /// </summary>
        private static string[] _shownKeys;

        /// <summary>
        /// Writes a label only when its short name differs from the cached one, keeping the
        /// per-refresh cost to a string compare per slot.
        /// </summary>
        private void UpdateKeyLabels()
        {
            if (_shownKeys == null) _shownKeys = new string[SkillSystem.HotbarSize];
            for (int i = 0; i < SkillSystem.HotbarSize; i++)
            {
                if (_keys[i] == null) continue;
                string t = RoConfig.ShortName(RoConfig.SkillKeys[i].Value);
                if (_shownKeys[i] == t) continue;
                _shownKeys[i] = t;
                _keys[i].text = t;
            }
        }

        /// <summary>
        /// Nothing runs without a local player and ready data, and an active capture takes over all
        /// key handling.
        /// </summary>
        private void HandleKeys()
        {
            var p = Player.m_localPlayer;
            if (p == null || !RoPlayer.Ready) return;

            if (CaptureSlot >= 0) { HandleCapture(); return; }

            // The status key is checked before the inventory, store, map and build-mode guard, so
            // it still opens the panel with those screens open; chat, console, menus and text
            // input still block it.
            if (RoConfig.KeyDown(RoConfig.StatusKey.Value) && !TypingOrMenu()) RoPanel.OpenFromHotkey();

            if (TypingOrMenu() || InventoryGui.IsVisible() || StoreGui.IsVisible() || Minimap.IsOpen() || p.InPlaceMode())
                return;

            // The page key is handled before the slot keys of the same frame.
            if (RoConfig.KeyDown(RoConfig.HotbarPageKey.Value)) SkillSystem.NextPage();
            for (int i = 0; i < SkillSystem.HotbarSize; i++)
                if (RoConfig.KeyDown(RoConfig.SkillKeys[i].Value)) SkillSystem.UseSlot(i);
        }

        /// <summary>
        /// True while any text field or menu has focus, including the panel's own search box, so
        /// typed letters don't fire skills.
        /// </summary>
        private static bool TypingOrMenu()
        {
            return (Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible() ||
                   Menu.IsVisible() || TextInput.IsVisible() || RoPanel.SearchFocused;
        }

        /// <summary>
        /// The root is 640 by 158, anchored at bottom center; the skill row sits at its top, the
        /// info panel fills its bottom 94, and the cast label sits just above it.
        /// </summary>
        private void Build()
        {
            // New slots start blank, so the cached skill ids and key labels are dropped and rewritten.
            System.Array.Clear(_shown, 0, _shown.Length);
            _shownKeys = null;
            _root = UiKit.Box(GUIManager.CustomGUIFront.transform, "RO_Hud");
            _root.anchorMin = new Vector2(0.5f, 0f);
            _root.anchorMax = new Vector2(0.5f, 0f);
            _root.pivot = new Vector2(0.5f, 0f);
            _root.sizeDelta = new Vector2(640f, 158f);

            var skills = UiKit.Box(_root, "skills");
            skills.anchorMin = new Vector2(0.5f, 1f);
            skills.anchorMax = new Vector2(0.5f, 1f);
            skills.pivot = new Vector2(0.5f, 1f);
            skills.sizeDelta = new Vector2(480f, 56f);
            skills.anchoredPosition = Vector2.zero;
            var row = skills.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.spacing = 4f;
            row.childControlWidth = true;
            row.childControlHeight = true;
            row.childForceExpandWidth = false;
            row.childForceExpandHeight = false;
            row.childAlignment = TextAnchor.MiddleCenter;
            // The row's layout group places the eight 56-pixel slots with 4 pixels between them.
            for (int i = 0; i < SkillSystem.HotbarSize; i++) BuildSlot(skills, i);

            var info = UiKit.Box(_root, "info");
            info.anchorMin = new Vector2(0f, 0f);
            info.anchorMax = new Vector2(1f, 0f);
            info.pivot = new Vector2(0.5f, 0f);
            info.sizeDelta = new Vector2(0f, 94f);
            info.anchoredPosition = Vector2.zero;

            var bg = info.gameObject.AddComponent<Image>();
            bg.color = new Color(0.07f, 0.05f, 0.03f, 0.78f);
            bg.raycastTarget = false;
            var vl = UiKit.VLayout(info.gameObject, 4f, 8);
            vl.padding = new RectOffset(12, 12, 6, 8);
            _line = UiKit.Label(info, "", 19, Color.white, -1f, 28f, TextAnchor.MiddleCenter);
            var baseRow = UiKit.Row(info, 22f, 8f);
            UiKit.Label(baseRow, "Base", 14, UiKit.Muted, 52f, 22f, TextAnchor.MiddleLeft);
            _baseBar = UiKit.MakeBar(baseRow, -1f, 20f, UiKit.ExpBase, 13);
            var jobRow = UiKit.Row(info, 22f, 8f);
            UiKit.Label(jobRow, "Classe", 14, UiKit.Muted, 52f, 22f, TextAnchor.MiddleLeft);
            _jobBar = UiKit.MakeBar(jobRow, -1f, 20f, UiKit.ExpJob, 13);

            // Pivot at the bottom, anchored at the root's top, so the cast text sits 6 pixels
            // above the skill row.
            _cast = UiKit.Label(_root, "", 17, Color.white, 480f, 26f, TextAnchor.MiddleCenter);
            _cast.rectTransform.anchorMin = new Vector2(0.5f, 1f);
            _cast.rectTransform.anchorMax = new Vector2(0.5f, 1f);
            _cast.rectTransform.pivot = new Vector2(0.5f, 0f);
            _cast.rectTransform.anchoredPosition = new Vector2(0f, 6f);
            _cast.raycastTarget = false;

            // The tracker is parented to the canvas rather than to _root, so hiding the root
            // leaves it visible; this is why Update keeps refreshing it while hidden.
            _tracker = UiKit.Label(GUIManager.CustomGUIFront.transform, "", 14, Color.white, 380f, 190f, TextAnchor.UpperRight);
            var tr = _tracker.rectTransform;
            tr.anchorMin = new Vector2(1f, 1f);
            tr.anchorMax = new Vector2(1f, 1f);
            tr.pivot = new Vector2(1f, 1f);
            tr.anchoredPosition = new Vector2(-20f, -330f);
            _tracker.raycastTarget = false;
            var shadow = _tracker.gameObject.AddComponent<Shadow>();
            shadow.effectDistance = new Vector2(1.5f, -1.5f);

            // Fills every text once, so the HUD doesn't show blanks until the first timer run.
            UpdateTexts();
        }

        /// <summary>
        /// Builds lines in order: next class objective, unfinished daily quests, then the active
        /// step of each next job's quest; daily quests turn gold once progress reaches Need.
        /// </summary>
        private void UpdateTracker()
        {
            if (_tracker == null) return;
            // Clears the text when the tracker is off in config or there is no player data.
            if (!RoConfig.ShowQuestTracker.Value || RoPlayer.Data == null) { _tracker.text = ""; return; }
            var sb = new StringBuilder();
            string next = ClassProgress.NextObjective();
            if (next != null) sb.Append("<color=#ffd780>").Append(next).Append("</color>\n");
            foreach (var q in Journal.Daily())
            {
                if (q.Done) continue;
                int progress = Journal.Progress(q);
                sb.Append(progress >= q.Need ? "<color=#ffd700>" : "<color=#e8dcc0>")
                    .Append(Journal.Describe(q)).Append(" ").Append(progress).Append("/").Append(q.Need).Append("</color>\n");
            }
            foreach (var j in Jobs.NextJobs(RoPlayer.Data.JobId))
            {
                // The step index is 0-based, so it shows as idx + 1 out of the total steps for
                // that job.
                var act = Journal.ActiveJobQuest(j.Id, out int idx);
                if (act != null && !act.Done)
                    sb.Append("<color=#a0d8ff>").Append(j.Name).Append(" (").Append(idx + 1).Append("/")
                        .Append(Journal.JobSteps(j.Id).Count).Append("): ")
                        .Append(Journal.Describe(act)).Append(" ").Append(Journal.Progress(act))
                        .Append("/").Append(act.Need).Append("</color>\n");
            }
            // The header is added only when at least one line was written; otherwise the tracker
            // stays empty.
            _tracker.text = sb.Length > 0 ? "<b>Missões</b>\n" + sb : "";
        }

        /// <summary>
        /// Children are added in drawing order: background, icon inset 5 pixels, dark cooldown
        /// overlay, countdown text, then key label on top.
        /// </summary>
        private void BuildSlot(Transform parent, int i)
        {
            var slot = UiKit.Box(parent, "slot" + i);
            UiKit.Size(slot.gameObject, 56, 56);
            var bg = slot.gameObject.AddComponent<Image>();
            bg.color = new Color(0.08f, 0.06f, 0.04f, 0.75f);
            bg.raycastTarget = false;

            var ic = UiKit.Box(slot, "icon");
            UiKit.Stretch(ic);
            ic.offsetMin = new Vector2(5, 5);
            ic.offsetMax = new Vector2(-5, -5);
            _icons[i] = ic.gameObject.AddComponent<Image>();
            _icons[i].preserveAspect = true;
            _icons[i].raycastTarget = false;
            // Hidden until UpdateTexts assigns a sprite, so an empty slot shows only its
            // background.
            _icons[i].enabled = false;

            var cd = UiKit.Box(slot, "cooldown");
            UiKit.Stretch(cd);
            var cdImg = cd.gameObject.AddComponent<Image>();
            cdImg.color = new Color(0f, 0f, 0f, 0.65f);
            cdImg.raycastTarget = false;
            // The overlay grows from the bottom edge; UpdateCooldowns sets anchorMax.y to the
            // remaining fraction of the cooldown.
            cd.anchorMax = new Vector2(1f, 0f);
            _cool[i] = cd;

            var t = UiKit.Label(slot, "", 18, Color.white, -1f, -1f, TextAnchor.MiddleCenter);
            UiKit.Stretch(t.rectTransform);
            t.raycastTarget = false;
            t.gameObject.AddComponent<Shadow>().effectDistance = new Vector2(1.5f, -1.5f);
            _cdText[i] = t;

            // Starts as the slot number, and UpdateKeyLabels replaces it with the bound key's
            // short name.
            var key = UiKit.Label(slot, (i + 1).ToString(), 13, UiKit.Gold, -1f, -1f, TextAnchor.UpperLeft);
            UiKit.Stretch(key.rectTransform);
            key.rectTransform.offsetMin = new Vector2(4, 2);
            key.rectTransform.offsetMax = new Vector2(-2, -2);
            _keys[i] = key;
        }

        /// <summary>
        /// Reached only after the Ready check in Update, once the HUD exists.
        /// </summary>
        private void UpdateTexts()
        {
            var d = RoPlayer.Data;
            _line.text =
                "<b>" + d.Job.Name + "</b>     Base <b>" + d.BaseLevel + "</b>     Classe <b>" + d.JobLevel +
                "</b>     <color=#ffd700><b>" + d.Zeny.ToString("N0") + " z</b></color>" +
                (DungeonSystem.RunStatus != "" ? "     <color=#ff9060>" + DungeonSystem.RunStatus + "</color>" : "") +
                (WorldEvents.BloodMoon ? "     <color=#ff3030>Lua de Sangue</color>" : "") +
                "     <size=14><color=#a0a0a0>barra " + (SkillSystem.Page + 1) + "/" + SkillSystem.HotbarPages + "</color></size>";
            UpdateTracker();
            UpdateKeyLabels();

            float bp = RoPlayer.BaseExpPercent();
            _baseBar.Set(bp, (bp * 100f).ToString("0.0") + "%");
            float jp = RoPlayer.JobExpPercent();
            _jobBar.Set(jp, (jp * 100f).ToString("0.0") + "%");

            for (int i = 0; i < SkillSystem.HotbarSize; i++)
            {
                // Reads the absolute hotbar index, so switching pages changes the skill id and
                // triggers a sprite reload below.
                var skill = d.Hotbar[SkillSystem.PageOffset + i];
                // An empty slot that stays empty matches its cache, so nothing is reloaded.
                if (_shown[i] == skill) continue;
                _shown[i] = skill;
                var def = SkillDefs.Get(skill);
                var sprite = def != null ? Icons.ForItem(def.Icon) : null;
                _icons[i].sprite = sprite;
                _icons[i].enabled = sprite != null;
            }
        }

        private void UpdateCooldowns()
        {
            // Runs every frame for every visible slot, even those without a skill.
            var d = RoPlayer.Data;
            for (int i = 0; i < SkillSystem.HotbarSize; i++)
            {
                var def = SkillDefs.Get(d.Hotbar[SkillSystem.PageOffset + i]);
                float frac = 0f;
                if (def != null)
                {
                    float left = SkillSystem.CooldownLeft(def.Id);
                    float total = SkillSystem.CooldownTotal(def);
                    // For 3 s left of a 12 s cooldown the fraction is 0.25, so the overlay covers
                    // the bottom quarter; a zero total gives no overlay.
                    frac = total > 0 ? Mathf.Clamp01(left / total) : 0f;
                    // The icon turns red while Eitr is below the skill's SP cost at its current
                    // level, with the level treated as at least 1.
                    bool ok = Player.m_localPlayer != null &&
                              Player.m_localPlayer.GetEitr() >= SkillSystem.SpCost(def, Mathf.Max(1, SkillSystem.Level(def.Id)));
                    _icons[i].color = ok ? Color.white : new Color(1f, 0.35f, 0.35f, 0.85f);
                    if (_cdText[i] != null)
                        _cdText[i].text = left > 0.05f ? (left >= 10f ? left.ToString("0") : left.ToString("0.0")) : "";
                }
                else if (_cdText[i] != null) _cdText[i].text = "";
                // A slot without a skill keeps frac at 0, which collapses the overlay to zero
                // height.
                _cool[i].anchorMax = new Vector2(1f, frac);
            }
        }

        // ---- patch: com Alt pressionado o jogo não usa o item da barra ----
        [HarmonyPatch(typeof(Player), "UseHotbarItem")]
        private static class HotbarPatch
        {
            /// <summary>
            /// A Harmony prefix that returns false skips the original method, so the game's item
            /// use is blocked only while either Alt key is held.
            /// </summary>
            private static bool Prefix() => !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt);
        }
    }
}
