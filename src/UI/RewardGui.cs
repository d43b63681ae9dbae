/*
 * Runs the end-of-combat reward window on every client. OfferChoice and SendSummary broadcast
 * routed RPCs that carry the event position, and each client's handlers act only if the local
 * player is within 90 m of it. OnChoice fills the static option list and the deadline, and OnGUI
 * draws the window from that state. A button click or the timeout only sets a pending pick. Update
 * then carries out the pick: it gives the item and broadcasts who chose what, which lands in
 * nearby players' Lines.
 */
using System.Collections.Generic;
using HarmonyLib;
using RagnarokValheim.Core;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.UI
{
    /// <summary>
    /// Janela de recompensa do fim do combate: cada participante perto escolhe 1 peça do
    /// conjunto, que vai pra ele. O resumo do que caiu no chão e as escolhas dos outros
    /// aparecem na lista. 60 s pra responder; sem resposta, fica a primeira da lista.
    /// </summary>
    public class RewardGui : MonoBehaviour
    {
        /// <summary>
        /// These names must match the registrations in GameStartPatch on every client.
        /// </summary>
        const string ChoiceRpc = "RO_RewardChoice";
        const string SummaryRpc = "RO_RewardSummary";
        const string PickedRpc = "RO_RewardPicked";

        // ---------- estado ----------
        static List<string> _options;
        /// <summary>
        /// Time.time until which the window stays open. Once it has passed, OnGUI draws nothing,
        /// and if options are still pending it queues the automatic pick.
        /// </summary>
        static float _until;

        static bool Near(Vector3 pos)
        {
            var me = Player.m_localPlayer;
            // Gate for every received message; without a local player nothing opens.
            return me != null && Vector3.Distance(me.transform.position, pos) <= RewardRadius;
        }

        // ---------- envio (servidor) ----------
        public static void OfferChoice(Vector3 pos, string setId, string dungeonName)
        {
            // enviado pra todos: quem estiver perto abre e escolhe sua própria peça
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, ChoiceRpc, pos, setId + "|" + dungeonName);
        }

        /// <summary>
        /// Counts duplicates while keeping first-seen order. For example, Coins, a sword, Coins
        /// gives a 2× line for Coins and then a 1× line for the sword, under the header.
        /// </summary>
        public static void SendSummary(Vector3 pos, List<string> items)
        {
            var counts = new Dictionary<string, int>();
            var order = new List<string>();
            foreach (string it in items)
            {
                if (!counts.ContainsKey(it))
                {
                    counts[it] = 0;
                    order.Add(it);
                }
                counts[it]++;
            }
            // uma linha por item, com a quantidade
            var sb = new System.Text.StringBuilder("<b>No chão:</b>\n");
            foreach (string prefab in order) { sb.Append("• ").Append(counts[prefab]).Append("× ").Append(Display(prefab)).Append("\n"); }
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, SummaryRpc, pos, sb.ToString());
        }

        /// <summary>
        /// Checks Coins, then equipment, then cards, each with its own tint; anything else uses the
        /// Journal item name.
        /// </summary>
        static string Display(string prefab)
        {
            if (prefab == "Coins") { return "Ouro (vira zeny)"; }
            if (Equipment.ById.TryGetValue(prefab, out var e)) { return "<color=#ffcc66>" + e.Name + "</color>"; }
            if (Cards.ByItem.TryGetValue(prefab, out var c)) { return "<color=#e0a0ff>Carta " + c.Display + "</color>"; }
            return Journal.ItemName(prefab);
        }

        // ---------- recepção (todos) ----------
        static void OnChoice(long sender, Vector3 pos, string data)
        {
            if (!Near(pos)) { return; }
            // The payload is "setId|dungeonName"; the name part is optional and the set name is
            // the fallback title.
            var parts = data.Split('|');
            if (!Equipment.Sets.TryGetValue(parts[0], out var set)) { return; }
            var me = Player.m_localPlayer;
            // peças novas do conjunto primeiro; as que você já tem vão no fim
            var fresh = new List<string>();
            var had = new List<string>();
            // Pieces you already own go to the end, keeping set order within each group. The
            // auto-picked first option is therefore a new piece whenever one is missing.
            foreach (string piece in set.Pieces) { (WorldDrops.Count(me, piece) > 0 ? had : fresh).Add(piece); }
            var options = new List<string>(fresh);
            options.AddRange(had);
            _options = options;
            _title = parts.Length > 1 ? parts[1] : set.Name;
            // Starts the 60 s answer window; a summary received later resets it to 30 s from then,
            // and a pick message only extends it.
            _until = Time.time + 60f;
            _pos = pos;
            if (InventoryGui.instance != null && !InventoryGui.IsVisible()) { InventoryGui.instance.Show(null); }
        }

        // escolha feita fora do OnGUI: processada no Update
        string _pendingPick;
        /// <summary>
        /// The event position is kept so the pick broadcast reaches the same nearby players.
        /// </summary>
        static Vector3 _pos;

        void Update()
        {
            // Picks queued in OnGUI are done here, outside IMGUI event passes. The field is
            // cleared before Pick so the same pick cannot run twice.
            if (_pendingPick != null)
            {
                string id = _pendingPick;
                _pendingPick = null;
                Pick(id);
            }
            if (_closeRequested)
            {
                _closeRequested = false;
                // With no lines and a past deadline, OnGUI returns early, so the window
                // disappears.
                Lines.Clear();   // fecha a janela
                _until = 0f;
            }
        }

        void Pick(string id)
        {
            var me = Player.m_localPlayer;
            if (me == null) { return; }
            WorldDrops.Give(me, id, 1);
            // Clearing the options right after giving removes both the buttons and the timeout
            // auto-pick.
            _options = null;
            string name = Equipment.ById.TryGetValue(id, out var e) ? e.Name : id;
            RoPlayer.Center("<color=#ffcc66>Você escolheu: " + name + "</color>");
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, PickedRpc, _pos, me.GetPlayerName() + " escolheu " + name);
        }

        // ---------- interface ----------
        const float RewardRadius = 90f;              // raio da janela de recompensa
        static string _title = "";
        static readonly List<string> Lines = new List<string>();
        bool _placed;
        GUIStyle _box, _label, _button;

        void OnGUI()
        {
            // The timeout pick is only queued on the Repaint event. The next Update runs it and
            // clears _options, so it happens once.
            if (Time.time > _until)
            {
                // sem resposta a tempo: fica a primeira da lista
                if (_options != null && Player.m_localPlayer != null && Event.current.type == EventType.Repaint)
                {
                    _pendingPick = _options[0];
                }
                return;
            }
            // Nothing to show: no open offer and no summary lines.
            if (_options == null && Lines.Count == 0) { return; }

            if (_box == null)
            {
                var bg = new Texture2D(1, 1);
                bg.SetPixel(0, 0, new Color(.08f, .07f, .06f, 0.93f));
                bg.Apply();
                _box = new GUIStyle(GUI.skin.window);
                _box.normal.background = _box.onNormal.background = bg;
                _box.normal.textColor = new Color(1f, 0.85f, 0.5f);
                _box.fontStyle = FontStyle.Bold;
                _box.padding = new RectOffset(10, 10, 24, 10);
                _label = new GUIStyle(GUI.skin.label) { fontSize = 14, richText = true, wordWrap = true };
                _label.normal.textColor = Color.white;
                _button = new GUIStyle(GUI.skin.button) { fontSize = 13, richText = true, wordWrap = true };
            }
            // escala da HUD direto na matriz
            float s = (Screen.height / 1080f) * Mathf.Max(0.5f, RoConfig.UiScale.Value);
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(s, s, 1f));

            // The start position is set once; after that GUILayout.Window returns the rect as the
            // user drags it.
            if (!_placed)
            {
                _rect.x = 40f;
                _rect.y = 160f;
                _placed = true;
            }
            // The fixed window id keeps IMGUI treating it as the same window from frame to frame.
            _rect = GUILayout.Window(88010, _rect, Draw, "Recompensas", _box,
                GUILayout.Width(440));
        }
        Rect _rect = new Rect(0, 0, 420, 380);

        void Draw(int id)
        {
            if (_options != null)
            {
                // Rounded up, so the countdown still shows 1 s until the deadline passes.
                int secs = Mathf.CeilToInt(_until - Time.time);
                GUILayout.Label("<b>" + _title + "</b> — escolha 1 peça do conjunto (a primeira da lista é escolhida sozinha em " + secs + " s):", _label);
                foreach (string pieceId in _options)
                {
                    // Ids missing from Equipment get no button, but the timeout can still
                    // auto-pick such an id when it is first in the list.
                    if (!Equipment.ById.TryGetValue(pieceId, out var e)) { continue; }
                    bool had = WorldDrops.Count(Player.m_localPlayer, pieceId) > 0;
                    string text = "<b>" + e.Name + "</b>"
                        + (had ? " <color=#aaaaaa>(você já tem)</color>" : " <color=#90ff90>(nova)</color>")
                        + "\n<size=11>" + Equipment.DescribeEffects(e.Effects, ", ") + "</size>";
                    if (GUILayout.Button(text, _button, GUILayout.Height(46)))
                    {
                        // processado no Update()
                        _pendingPick = pieceId;
                    }
                }
                GUILayout.Space(6);
            }
            foreach (string l in Lines.ToArray()) { GUILayout.Label(l, _label); }
            // Close is only offered when no choice is pending.
            if (_options == null && GUILayout.Button("Fechar", _button)) { _closeRequested = true; }
            // Only the top 22 px title strip drags the window.
            GUI.DragWindow(new Rect(0, 0, 10000, 22));
        }
        bool _closeRequested;

        // ---------- hooks ----------
        [HarmonyPatch(typeof(Game), "Start")]
        static class GameStartPatch
        {
            static void Postfix()
            {
                // All three handlers are registered each time Game.Start runs.
                ZRoutedRpc.instance.Register<Vector3, string>(ChoiceRpc, OnChoice);
                ZRoutedRpc.instance.Register<Vector3, string>(SummaryRpc, (sender, pos, text) =>
                {
                    if (!Near(pos)) { return; }
                    // A summary replaces any earlier lines; empty lines, such as after the
                    // trailing newline, are dropped.
                    Lines.Clear();
                    foreach (string l in text.Split('\n'))
                    {
                        if (l != "") { Lines.Add(l); }
                    }
                    _until = Time.time + 30f;
                });
                ZRoutedRpc.instance.Register<Vector3, string>(PickedRpc, (sender, pos, text) =>
                {
                    if (!Near(pos)) { return; }
                    Lines.Add("<color=#ffd780>" + text + "</color>");
                    // Takes the later deadline, so a pick message keeps the window open at least
                    // 20 s more and never shortens it.
                    _until = Mathf.Max(_until, Time.time + 20f);
                });
            }
        }
    }
}
