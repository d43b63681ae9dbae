/*
 * Shows up to six other players' health, eitr (shown as SP), job, base level and distance in a
 * panel on the left middle of the screen. Each client writes its own values into its player ZDO
 * every 0.5 s in Publish. Every 0.25 s it reads the other players' ZDOs to fill a fixed pool of
 * rows that Build creates once and Refresh reuses. Publish runs before the panel is built, so
 * others see your data even while your own panel does not exist.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RagnarokValheim.Core;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Managers;

namespace RagnarokValheim.UI
{
    /// <summary>
    /// Quadro da party: até 6 companheiros com vida/SP, job, nível e distância. Os dados de
    /// cada um viajam no ZDO do jogador: a cada 0,5 s cada um publica os seus.
    /// </summary>
    public class PartyHud : MonoBehaviour
    {
        const int MaxRows = 6;   // até 6 da party além de você

        /// <summary>
        /// One reusable panel entry; Root is toggled on and off instead of creating and destroying
        /// objects.
        /// </summary>
        class Row { public GameObject Root; public Text Name; public UiKit.Bar Hp, Sp; }
        readonly List<Row> _rows = new List<Row>();
        RectTransform _root;
        float _publishTimer, _refreshTimer;
        /// <summary>
        /// Character's network view is private, so it is read by reflection to reach any player's
        /// ZDO.
        /// </summary>
        static readonly FieldInfo NviewField = AccessTools.Field(typeof(Character), "m_nview");

        /// <summary>
        /// Returns null when the field was not found or the view is missing or invalid; callers
        /// then fall back to local values.
        /// </summary>
        static ZDO Zdo(Player p)
        {
            var nv = NviewField != null ? NviewField.GetValue(p) as ZNetView : null;
            return nv != null && nv.IsValid() ? nv.GetZDO() : null;
        }

        void Update()
        {
            var me = Player.m_localPlayer;
            // Hides the panel while there is no local player or RoPlayer is not ready, but keeps
            // the built objects for later.
            if (me == null || !RoPlayer.Ready)
            {
                if (_root != null) { _root.gameObject.SetActive(false); }
                return;
            }

            Publish(me);

            if (_root == null)
            {
                // Waits for Jotunn's front GUI canvas; Build is retried every frame until it
                // exists.
                if (GUIManager.CustomGUIFront == null) { return; }
                Build();
            }
            _refreshTimer -= Time.deltaTime;
            if (_refreshTimer > 0f) { return; }
            // Limits row updates to four per second; the first one runs at once because the timer
            // starts at zero.
            _refreshTimer = 0.25f;
            Refresh(me);
        }

        // ---------- publica os próprios dados (outros veem) ----------
        void Publish(Player me)
        {
            _publishTimer -= Time.deltaTime;
            if (_publishTimer > 0f) { return; }
            _publishTimer = 0.5f;
            var zdo = Zdo(me);
            if (zdo == null) { return; }
            var d = RoPlayer.Data;
            SetIfChanged(zdo, "ro_hp", Mathf.Round(me.GetHealth()));
            SetIfChanged(zdo, "ro_hpmax", Mathf.Round(me.GetMaxHealth()));
            SetIfChanged(zdo, "ro_sp", Mathf.Round(me.GetEitr()));
            SetIfChanged(zdo, "ro_spmax", Mathf.Round(me.GetMaxEitr()));
            // Job and level are compared first, so the ZDO is only set when they changed.
            if (zdo.GetString("ro_job", "") != d.JobId) { zdo.Set("ro_job", d.JobId); }
            if (zdo.GetInt("ro_bl", 0) != d.BaseLevel) { zdo.Set("ro_bl", d.BaseLevel); }
        }

        static void SetIfChanged(ZDO zdo, string key, float v)
        {
            // Writes only on a change larger than half a unit. The -1 default makes the first
            // publish always write a value of 0 or more: an unset key reads -1, and health 0
            // differs by 1.
            if (Mathf.Abs(zdo.GetFloat(key, -1f) - v) > 0.5f) { zdo.Set(key, v); }
        }

        // ---------- construção ----------
        void Build()
        {
            _root = UiKit.Box(GUIManager.CustomGUIFront.transform, "RO_PartyHud");
            _root.anchorMin = new Vector2(0f, .5f);
            _root.anchorMax = new Vector2(0f, .5f);
            _root.pivot = new Vector2(0f, .5f);
            // Anchored to the middle of the left edge, 12 px right and 60 px up. The
            // ContentSizeFitter below grows the height to fit the visible rows, so 10 px is only a
            // start.
            _root.anchoredPosition = new Vector2(12f, 60f);
            _root.sizeDelta = new Vector2(250f, 10f);
            var v = UiKit.VLayout(_root.gameObject, 6f);
            v.childForceExpandHeight = false;
            var fit = _root.gameObject.AddComponent<ContentSizeFitter>();
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // All six rows are created up front and hidden; Refresh only toggles and fills them.
            for (int i = 0; i < MaxRows; i++)
            {
                var r = new Row();
                var box = UiKit.Box(_root, "member" + i);
                r.Root = box.gameObject;
                var bg = box.gameObject.AddComponent<Image>();
                bg.color = new Color(.07f, .05f, .03f, .72f);
                bg.raycastTarget = false;
                var bv = UiKit.VLayout(box.gameObject, 2f, 5);
                bv.padding = new RectOffset(8, 8, 4, 6);
                r.Name = UiKit.Label(box, "", 14, Color.white, -1, 18, TextAnchor.MiddleLeft);
                r.Hp = UiKit.MakeBar(box, -1, 12, new Color(.75f, .20f, .18f), 10);
                r.Sp = UiKit.MakeBar(box, -1, 10, new Color(.25f, .45f, .90f), 9);
                box.gameObject.SetActive(false);
                _rows.Add(r);
            }
        }

        // ---------- conteúdo ----------
        void Refresh(Player me)
        {
            // Respects both the config toggle and the game's own HUD hiding.
            bool show = RoConfig.ShowPartyHud.Value && !Hud.IsUserHidden();
            _root.gameObject.SetActive(show);
            if (!show) { return; }

            int n = 0;
            foreach (var p in Player.GetAllPlayers())
            {
                // Skips yourself; with more than six others, the extra players are dropped in
                // GetAllPlayers order.
                if (p == null || p == me) { continue; }
                if (n >= MaxRows) { break; }
                var zdo = Zdo(p);
                var row = _rows[n++];
                row.Root.SetActive(true);

                // ZDO values win. Health falls back to the local Player object, while SP falls
                // back to 0, which leaves its bar empty and without numbers.
                float hp = zdo != null ? zdo.GetFloat("ro_hp", p.GetHealth()) : p.GetHealth();
                float hpmax = zdo != null ? zdo.GetFloat("ro_hpmax", p.GetMaxHealth()) : p.GetMaxHealth();
                float sp = zdo != null ? zdo.GetFloat("ro_sp", 0f) : 0f;
                float spmax = zdo != null ? zdo.GetFloat("ro_spmax", 0f) : 0f;
                string job = zdo != null ? zdo.GetString("ro_job", "") : "";
                // Publish never writes ro_ttl; an empty value leaves the title part out of the
                // name line.
                string ttl = zdo != null ? zdo.GetString("ro_ttl", "") : "";
                int bl = zdo != null ? zdo.GetInt("ro_bl", 0) : 0;
                float dist = Vector3.Distance(me.transform.position, p.transform.position);

                if (p.IsDead()) { hp = 0f; }
                string jobName = job != "" ? Data.Jobs.Get(job).Name : "";
                // A distance beyond SupportRange turns the meters orange-brown instead of green.
                bool far = dist > RoConfig.SupportRange.Value;
                row.Name.text = "<b>" + p.GetPlayerName() + "</b>"
                    + (ttl != "" ? " <size=10><color=#ffd780>«" + ttl + "»</color></size>" : "")
                    + "  <size=11><color=#d8c8a8>" + jobName + (bl > 0 ? " " + bl : "") + "</color>"
                    + "  <color=" + (far ? "#c08060" : "#90d090") + ">" + dist.ToString("0") + " m</color></size>";
                // Guarded against zero: hp 45 of hpmax 90 gives a half bar with "45 / 90", and
                // hpmax 0 gives an empty bar.
                row.Hp.Set(hpmax > 0f ? hp / hpmax : 0f, p.IsDead() ? "morto" : hp.ToString("0") + " / " + hpmax.ToString("0"));
                row.Sp.Set(spmax > 0f ? sp / spmax : 0f, spmax > 0f ? sp.ToString("0") + " / " + spmax.ToString("0") : "");
            }
            // Hides the rows left over, so with two others rows 2 to 5 are hidden.
            for (; n < MaxRows; n++) { _rows[n].Root.SetActive(false); }
        }
    }
}
