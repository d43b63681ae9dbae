/*
 * Draws the station windows for refining, the card altar, the Kafra merchant, the forge and the
 * rune table, using Unity's immediate-mode GUI while the inventory is open. A station calls the
 * static Open, which stores the chosen window and the station object in shared static fields.
 * OnGUI then hands the matching Draw method to GUI.Window on each GUI pass. Update closes the
 * window once the inventory hides or the player walks more than 6 units away. Refining,
 * disassembly, card and Kafra buttons act straight away, while forge and rune buttons only set
 * pending fields that Update carries out outside the GUI pass.
 */
using System.Collections.Generic;
using RagnarokValheim.Content;
using RagnarokValheim.Core;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.UI;

// Interfaces das estações: Altar de Cartas (inserir/remover, paga zeny) e
// Refinador (aposta em Oridecon/Elunium com chance tabelada).
public class RoGui : MonoBehaviour
{
    /// <summary>
    /// None means no station window; any other value picks which Draw method OnGUI passes to
    /// GUI.Window.
    /// </summary>
    public enum Window { None, Refine, Cards, Kafra, Forge, Runes }
    /// <summary>
    /// Static so that Open can be called without a reference to this component; Update sets it back
    /// to None to close the window.
    /// </summary>
    static Window _station = Window.None;
    // Guarda o objeto da mesa para poder fechar sozinho ao se afastar
    static Content.RoStation _stationRef;

    /// <summary>
    /// Entry point for stations. It sets the shared window and station, then makes sure the
    /// inventory is showing, since OnGUI draws station windows only while it is visible and Update
    /// closes them as soon as it is not.
    /// </summary>
    public static void Open(Window w, Content.RoStation station)
    {
        _station = w; _stationRef = station;
        // Asks for the teleport list when the Kafra window opens; DrawKafra then lists what
        // KafraServices.Known holds.
        if (w == Window.Kafra) KafraServices.RequestList();
        if (InventoryGui.instance != null && !InventoryGui.IsVisible())
            InventoryGui.instance.Show(null);
    }

    /// <summary>
    /// One rect is shared by all five windows, so moving one moves where the others open; 460×600
    /// is in reference units because OnGUI scales the GUI matrix.
    /// </summary>
    Rect _stationRect = new(0, 0, 460, 600);
    /// <summary>
    /// Scroll positions are reused by whichever window is open: A for the main list, B for the
    /// second list in the refiner and card altar.
    /// </summary>
    Vector2 _scrollA, _scrollB;
    /// <summary>
    /// Equipment chosen in the card altar; it is cleared when the window closes or the item leaves
    /// the inventory.
    /// </summary>
    ItemDrop.ItemData _selected;
    /// <summary>
    /// Set once the first OnGUI has placed the window at the right edge; after that the position
    /// the player drags to is kept.
    /// </summary>
    bool _placed;

    GUIStyle _box, _title, _label, _small, _bar, _button;
    Texture2D _texBg, _texBar, _texBase, _texJob;
    /// <summary>
    /// Pending forge request, set by a DrawForge button and used by the next Update.
    /// </summary>
    string _forgeAction; ClassLine _forgeLine;
    /// <summary>
    /// Equipment chosen on the rune table; it is checked against the inventory on every draw.
    /// </summary>
    ItemDrop.ItemData _runeItem;
    /// <summary>
    /// Pending rune request ("insert", "remove" or "enchant") and, for insert, the rune item name;
    /// DoRuneAction uses them in Update.
    /// </summary>
    string _runeAction, _runeArg;
    /// <summary>
    /// Scales to a 1080-pixel-high reference screen, times the configured UI scale floored at 0.5.
    /// Example: height 720 with UiScale 1 gives 0.667; UiScale 0.2 at height 1080 is raised to 0.5.
    /// </summary>
    float Scale => Screen.height / 1080f * Mathf.Max(0.5f, RoConfig.UiScale.Value);

    void OnGUI()
    {
        // Styles are built and the window placed only once the player data is ready.
        if (!RoPlayer.Ready) return;
        InitStyles();
        float s = Scale;
        // All rects below are in reference units; this matrix turns them into screen pixels.
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(s, s, 1f));
        // Screen width in reference units: 1280 pixels at scale 0.667 gives 1920.
        float gw = Screen.width / s;

        // The first placement puts the window 30 units from the right edge and 140 down; at gw
        // 1920 that is x 1430.
        if (!_placed) { _stationRect.x = gw - _stationRect.width - 30f; _stationRect.y = 140f; _placed = true; }

        // Placement above runs even while nothing is shown, so the first window opened already has
        // its position.
        if (!InventoryGui.IsVisible() || _station == Window.None) return;
        // Each window has its own fixed id; GUI.Window returns the dragged rect, which is stored
        // back for the next pass.
        if (_station == Window.Refine)
            _stationRect = GUI.Window(88002, _stationRect, DrawRefine, "Refinador", _box);
        else if (_station == Window.Cards)
            _stationRect = GUI.Window(88003, _stationRect, DrawCards, "Altar de Cartas", _box);
        else if (_station == Window.Kafra)
            _stationRect = GUI.Window(88004, _stationRect, DrawKafra, "Mercador Kafra", _box);
        else if (_station == Window.Forge)
            _stationRect = GUI.Window(88005, _stationRect, DrawForge, "Forja Ragnarok", _box);
        else if (_station == Window.Runes)
            _stationRect = GUI.Window(88006, _stationRect, DrawRunes, "Mesa Rúnica", _box);
    }

    /// <summary>
    /// Runs once per frame outside the GUI passes, so inventory changes made here are done before
    /// the next Layout and Repaint build the lists.
    /// </summary>
    void Update()
    {
        // The request is cleared before DoForge, so one click forges at most once, even if DoForge
        // stops early.
        if (_forgeAction != null) { _forgeAction = null; if (_forgeLine != null) DoForge(_forgeLine); }
        if (_runeAction != null) DoRuneAction();
        if (_station != Window.None)
        {
            // A destroyed station compares equal to null in Unity, so removing the table also
            // closes the window.
            bool far = _stationRef == null || Player.m_localPlayer == null
                || Vector3.Distance(_stationRef.transform.position, Player.m_localPlayer.transform.position) > 6f;
            // Closing also drops the card altar selection, so a reopened altar starts with nothing
            // chosen.
            if (!InventoryGui.IsVisible() || far) { _station = Window.None; _selected = null; }
        }
    }

    // Refinador ------------------------------------------------------------
    static string OrideconName() => "Oridecon";
    static string EluniumName() => "Elunium";

    void DrawRefine(int id)
    {
        Player p = Player.m_localPlayer;
        var inv = p.GetInventory();
        RoData d = RoPlayer.Data;
        // The table is indexed by the current refine level, so it needs an entry for each level
        // below EquipData.MaxRefine.
        int[] rates = RoConfig.GetRefineRates();
        // Job and stat bonuses are added to the table chance as flat percentage points.
        float bonus = d.Job.RefineBonus + RoPlayer.Stats.RefineBonus;
        GUILayout.Space(4);
        GUILayout.Label($"Oridecon: {inv.CountItems(OrideconName())}   Elunium: {inv.CountItems(EluniumName())}   Zeny: <color=#ffd700>{d.Zeny:N0}</color>", _label);
        GUILayout.Label("<color=#aaaaaa>A falha consome o material e o zeny, mas o item nunca quebra nem perde nível.</color>", _small);
        _scrollA = GUILayout.BeginScrollView(_scrollA);
        // Iterates over a copy because TryRefine, called from a button inside this loop, removes
        // material from the inventory.
        foreach (var item in new List<ItemDrop.ItemData>(inv.GetAllItems()))
        {
            if (!EquipData.IsRefinable(item)) continue;
            int refine = EquipData.GetRefine(item);
            GUILayout.BeginHorizontal(_box);
            GUILayout.Label(ItemName(item) + (item.m_equipped ? " <color=#80ff80>(E)</color>" : ""), _label, GUILayout.Width(220));
            // Items at the cap show only the label, with no button.
            if (refine >= EquipData.MaxRefine)
                GUILayout.Label("<color=#ffd700>Máximo</color>", _label);
            else
            {
                // The chance is capped at 100. Example: a table entry of 60 plus a bonus of 5
                // shows 65%.
                float chance = Mathf.Min(100f, rates[refine] + bonus);
                // The price is that of the level being reached: going from +4 to +5 uses
                // RefineZenyCost(5).
                long cost = EquipData.RefineZenyCost(refine + 1);
                bool weapon = EquipData.IsWeapon(item);
                var mat = weapon ? OrideconName() : EluniumName();
                // The button stays disabled unless at least one matching material and enough zeny
                // are on hand; TryRefine still stops if the payment fails.
                bool can = inv.CountItems(mat) > 0 && d.Zeny >= cost;
                GUILayout.Label($"{chance:0}%  {cost:N0}z\n1 {(weapon ? "Oridecon" : "Elunium")}", _small, GUILayout.Width(110));
                GUI.enabled = can;
                // The capped chance shown in the row is the one TryRefine rolls against.
                if (GUILayout.Button("Refinar", _button, GUILayout.Width(80))) TryRefine(item, chance, cost, mat);
                GUI.enabled = true;
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();

        // Peças especiais (forjadas na Forja) são insubstituíveis: desmonte devolve parte
        GUILayout.Label("<b>Desmontar peças especiais</b>  <color=#aaaaaa>(devolve Oridecon/Elunium e zeny; cartas inseridas voltam ao inventário)</color>", _small);
        _scrollB = GUILayout.BeginScrollView(_scrollB, GUILayout.Height(150));
        // Uses a copy of the list because the button below removes the item and hands out
        // materials in the middle of the loop.
        foreach (var item in new List<ItemDrop.ItemData>(inv.GetAllItems()))
        {
            // Only unequipped pieces whose prefab is listed in Equipment.ById can be disassembled.
            if (item.m_equipped || item.m_dropPrefab == null) continue;
            if (!Equipment.ById.TryGetValue(item.m_dropPrefab.name, out var def)) continue;
            // Integer division: tier 5 returns 1 + 5/3 = 2 materials and 300 × 5 = 1500 zeny.
            int mats = 1 + def.Tier / 3;
            long back = 300L * def.Tier;
            GUILayout.BeginHorizontal(_box);
            GUILayout.Label($"{ItemName(item)}\n<color=#aaaaaa>{mats}× {(EquipData.IsWeapon(item) ? "Oridecon" : "Elunium")} + {back:N0}z</color>", _small, GUILayout.Width(300));
            if (GUILayout.Button("Desmontar", _button, GUILayout.Width(90)))
            {
                // The inserted cards are returned after the item is removed, so the piece's slot is
                // free for them; GetCards still reads them from the item itself, and a card with no
                // room left falls at the player's feet.
                bool w = EquipData.IsWeapon(item);
                inv.RemoveItem(item);
                foreach (var card in EquipData.GetCards(item)) Core.WorldDrops.Give(p, card);
                Core.WorldDrops.Give(p, w ? "RO_Oridecon" : "RO_Elunium", mats);
                RoPlayer.AddZeny(back);
                RoPlayer.Center($"Peça desmontada: +{mats} {(w ? "Oridecon" : "Elunium")} e {back:N0} zeny.");
                // The row is closed before the break to keep Begin and End calls paired; the loop
                // stops because the list it walks no longer matches the inventory.
                GUILayout.EndHorizontal();
                break;
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();
        // Only the 22-unit title strip drags the window; the width of 10000 simply spans any
        // window width.
        GUI.DragWindow(new Rect(0, 0, 10000, 22));
    }

    /// <summary>
    /// Zeny is spent first, and the method returns if that fails, so a refused payment takes
    /// nothing. After that the material is always taken, whatever the roll.
    /// </summary>
    void TryRefine(ItemDrop.ItemData item, float chance, long cost, string matName)
    {
        var inv = Player.m_localPlayer.GetInventory();
        if (!RoPlayer.TrySpendZeny(cost)) return;
        inv.RemoveItem(matName, 1);
        int before = EquipData.GetRefine(item);
        // Compares a random value from 0 to 100 with the chance: a chance of 65 succeeds about 65%
        // of the time.
        bool ok = Random.Range(0f, 100f) < chance;
        // Failure leaves the refine level unchanged; only the zeny and the material are lost.
        if (ok) { EquipData.SetRefine(item, before + 1); RoPlayer.Center($"<color=#80ff80>Sucesso!</color> {ItemName(item)}"); }
        else RoPlayer.Center($"<color=#ff8060>Falhou...</color> o item continua +{before}.");
        // Recomputes the player's stats so the new refine level is counted.
        RoPlayer.Recalculate();
    }

    void DrawForge(int id)
    {
        Player p = Player.m_localPlayer; RoData d = RoPlayer.Data;
        // Family of the current job, used to sort that family's lines first and to mark its
        // header.
        string fam = Synergy.FamilyOf(d.JobId);
        GUILayout.Space(4);
        GUILayout.Label($"Zeny: <color=#ffd700>{d.Zeny:N0}</color>   Núcleos de MVP: {WorldDrops.Count(p, "RO_MvpCore")}", _label);
        GUILayout.Label("<color=#aaaaaa>Qualquer um pode usar estas peças, mas o bônus de classe (verde) só vale para a família certa. Evoluir mantém refino, cartas, runa, encanto e elemento.</color>", _small);
        _scrollA = GUILayout.BeginScrollView(_scrollA);
        var lines = new List<ClassLine>();
        // Two passes put the player's own family first and keep the Equipment.Lines order within
        // each group.
        foreach (var l in Equipment.Lines) if (l.Family == fam) lines.Add(l);
        foreach (var l in Equipment.Lines) if (l.Family != fam) lines.Add(l);
        string lastFam = null;
        foreach (var line in lines)
        {
            // A header with the family name and essence count is drawn whenever the family differs
            // from the previous line's.
            if (line.Family != lastFam)
            {
                lastFam = line.Family;
                GUILayout.Label($"<b>{Jobs.Get(line.Family).Name}{(line.Family == fam ? " (sua família)" : "")}</b> — {ClassGear.EssenceNames[line.Family]}: {WorldDrops.Count(p, ClassGear.Essence(line.Family))}", _label);
            }
            int owned = Equipment.OwnedStage(p, line); // 0 = nenhuma
            int next = owned + 1;
            GUILayout.BeginHorizontal(_box);
            string cur = owned > 0 ? Equipment.ById[line.ItemId(owned)].Name : "<color=#888888>nenhum</color>";
            // Lines already at the top stage show only their current piece and skip the cost and
            // the button.
            if (next > Equipment.MaxStage) { GUILayout.Label($"{line.Name}: {cur}  <color=#ffd700>(estágio máximo)</color>", _small, GUILayout.Width(400)); GUILayout.EndHorizontal(); continue; }
            var to = Equipment.ById[line.ItemId(next)];
            // Null means every requirement for the next stage is met; otherwise the first missing
            // one is shown under the cost.
            string miss = ForgeMissing(p, d, line, next);
            var mat = ClassGear.StageMaterial(next);
            string info = $"{line.Name}: {cur} → <b>{to.Name}</b>\n" +
                         $"<color=#aaaaaa>{ClassGear.StageEssence[next]}× {ClassGear.EssenceNames[line.Family]}, {mat.Value}× {Core.Journal.ItemName(mat.Key)}" +
                         (ClassGear.StageCore[next] > 0 ? $", {ClassGear.StageCore[next]}× Núcleo de MVP" : "") +
                         $", {ClassGear.StageZeny[next]:N0}z</color>" +
                         (miss != null ? $"\n<color=#ff9a80>{miss}</color>" : "");
            GUILayout.Label(info, _small, GUILayout.Width(320));
            GUI.enabled = miss == null;
            // Only records the request; DoForge runs in the next Update.
            if (GUILayout.Button(owned == 0 ? "Fabricar" : "Evoluir", _button, GUILayout.Width(80)))
            { _forgeLine = line; _forgeAction = "go"; }
            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();
        GUI.DragWindow(new Rect(0, 0, 10000, 22));
    }

    /// <summary>
    /// Checks the requirements in a fixed order: boss key for the stage, family essences, stage
    /// material, MVP cores, then zeny. It returns the message for the first one not met, or null
    /// when all are met. DrawForge uses it to enable the button, and DoForge repeats it before
    /// spending.
    /// </summary>
    static string ForgeMissing(Player p, RoData d, ClassLine line, int stage)
    {
        if (!Progression.HasKey(ClassGear.StageKey[stage]))
            return $"Derrote {ClassGear.StageBoss[stage]} para liberar o estágio {Equipment.Roman(stage)}.";
        if (WorldDrops.Count(p, ClassGear.Essence(line.Family)) < ClassGear.StageEssence[stage]) return "Faltam Essências.";
        var mat = ClassGear.StageMaterial(stage);
        if (WorldDrops.Count(p, mat.Key) < mat.Value) return $"Falta {Core.Journal.ItemName(mat.Key)}.";
        if (WorldDrops.Count(p, "RO_MvpCore") < ClassGear.StageCore[stage]) return "Faltam Núcleos de MVP.";
        if (d.Zeny < ClassGear.StageZeny[stage]) return "Zeny insuficiente.";
        return null;
    }

    void DoForge(ClassLine line)
    {
        Player p = Player.m_localPlayer; RoData d = RoPlayer.Data;
        var inv = p.GetInventory();
        int owned = Equipment.OwnedStage(p, line), next = owned + 1;
        // Checked again here because the inventory or zeny may have changed between the click and
        // this frame.
        if (next > Equipment.MaxStage || ForgeMissing(p, d, line, next) != null) return;
        // Remove a peça antiga mantendo refino, cartas, elemento e outros dados
        ItemDrop.ItemData prev = null;
        // The previous piece is found by prefab name, taking the first match in the inventory.
        if (owned > 0)
            foreach (var it in inv.GetAllItems())
                if (it.m_dropPrefab != null && it.m_dropPrefab.name == line.ItemId(owned)) { prev = it; break; }
        // Zeny is paid first; if it cannot be paid, the method returns before any material is
        // removed.
        if (!RoPlayer.TrySpendZeny(ClassGear.StageZeny[next])) return;
        WorldDrops.Remove(p, ClassGear.Essence(line.Family), ClassGear.StageEssence[next]);
        var mat = ClassGear.StageMaterial(next);
        WorldDrops.Remove(p, mat.Key, mat.Value);
        // As pecas da sua familia viram progresso de classe (conquista/titulo)
        if (line.Family == Synergy.FamilyOf(d.JobId)) Core.Journal.SetMax("forge", next);
        if (ClassGear.StageCore[next] > 0) WorldDrops.Remove(p, "RO_MvpCore", ClassGear.StageCore[next]);
        Dictionary<string, string> keep = null;
        if (prev != null)
        {
            // Custom data is copied before the old item is removed, so the copy outlives it.
            keep = prev.m_customData != null ? new Dictionary<string, string>(prev.m_customData) : null;
            // The old piece is unequipped before it is removed, so it is not taken away while
            // still worn.
            if (prev.m_equipped) p.UnequipItem(prev, false);
            inv.RemoveItem(prev);
        }
        // AddItem returns null when the item cannot be added; in that case the new piece is
        // spawned at the player's position.
        var added = inv.AddItem(line.ItemId(next), 1, 1, 0, 0, "");
        if (added == null) Core.Rewards.SpawnRaw(line.ItemId(next), 1, p.transform.position);
        else if (keep != null) foreach (var k in keep) added.m_customData[k.Key] = k.Value;
        RoPlayer.Center($"<color=#ffcc66>Forja: {Equipment.ById[line.ItemId(next)].Name}!</color>");
        RoPlayer.Recalculate();
    }

    // Mesa Rúnica ----------------------------------------------------------
    static int ItemTier(ItemDrop.ItemData item) =>
        Equipment.ById.TryGetValue(item.m_dropPrefab != null ? item.m_dropPrefab.name : "", out var d)
            ? Mathf.Max(1, d.Tier) : WorldContent.WorldTier();

    void DrawRunes(int id)
    {
        Player p = Player.m_localPlayer; RoData d = RoPlayer.Data; var inv = p.GetInventory();
        string fam = Synergy.FamilyOf(d.JobId);
        GUILayout.Space(4);
        // The essence count appears only when the job has a family.
        GUILayout.Label($"Zeny: <color=#ffd700>{d.Zeny:N0}</color>" + (fam != null ? $"   {ClassGear.EssenceNames[fam]}: {WorldDrops.Count(p, ClassGear.Essence(fam))}" : ""), _label);
        GUILayout.Label("<b>1. Escolha o equipamento</b>", _label);
        _scrollA = GUILayout.BeginScrollView(_scrollA, GUILayout.Height(170));
        foreach (var item in inv.GetAllItems())
        {
            if (!EquipData.IsRefinable(item)) continue;
            bool sel = _runeItem == item;
            // The toggle works like a radio button: clicking an unselected row selects it, and
            // clicking the selected row does not clear it.
            if (GUILayout.Toggle(sel, ItemName(item) + (item.m_equipped ? " (E)" : ""), _button) && !sel)
                _runeItem = item;
        }
        GUILayout.EndScrollView();
        // The selection is dropped when the item has left the inventory; the early return still
        // keeps the title bar draggable.
        if (_runeItem == null || !inv.ContainsItem(_runeItem)) { _runeItem = null; GUI.DragWindow(new Rect(0, 0, 10000, 22)); return; }
        int tier = ItemTier(_runeItem);
        // The rune is kept in the item's custom data, as the rune item's name, under "ro_rune".
        _runeItem.m_customData.TryGetValue("ro_rune", out var curRune);
        // A stored name not found in RuneByItem is shown as no rune.
        var runeDef = curRune != null && ClassGear.RuneByItem.TryGetValue(curRune, out var rd) ? rd : null;
        GUILayout.Label("<b>2. Runa</b>: " + (runeDef != null ? $"<color=#a0d8ff>{runeDef.Name}</color> — " + Equipment.DescribeEffects(runeDef.Effects, ", ") : "<color=#888888>vazio</color>"), _label);
        if (runeDef != null)
        {
            // The removal price depends on the tier from ItemTier.
            long rc = ClassGear.RuneRemoveCost(tier);
            GUI.enabled = d.Zeny >= rc;
            if (GUILayout.Button($"Remover a runa ({rc:N0}z, ela volta para o inventário)", _button))
                _runeAction = "remove";
            GUI.enabled = true;
        }
        // Only runes the player carries are listed, and placing is disabled while the item already
        // holds a rune.
        foreach (var r in ClassGear.Runes)
        {
            int owned = WorldDrops.Count(p, r.ItemName);
            if (owned == 0) continue;
            GUILayout.BeginHorizontal();
            GUILayout.Label($"{r.Name} ({owned}): {Equipment.DescribeEffects(r.Effects, ", ")}", _small, GUILayout.Width(300));
            GUI.enabled = runeDef == null;
            if (GUILayout.Button("Colocar", _button, GUILayout.Width(90)))
            { _runeAction = "insert"; _runeArg = r.ItemName; }
            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }
        // The enchantment is stored under "ro_ench" and parsed into a list of effects; when the
        // key is absent, curEnch is null.
        _runeItem.m_customData.TryGetValue("ro_ench", out var curEnch);
        var ench = ClassGear.Parse(curEnch);
        GUILayout.Label("<b>3. Encantamento</b>: " + (ench.Count > 0 ? "<color=#e0a0ff>" + Equipment.DescribeEffects(ench.ToArray(), ", ") + "</color>" : "<color=#888888>nenhum</color>"), _label);
        // A null family from Synergy.FamilyOf blocks enchanting here and in DoRuneAction.
        if (fam == null)
            GUILayout.Label("<color=#ff9a80>Aprendizes não encantam: mude para a 1ª classe.</color>", _small);
        else
        {
            long cost = ClassGear.EnchantCost(tier);
            // Enchanting needs the tier's zeny cost and at least one essence of the player's
            // family.
            bool can = d.Zeny >= cost && WorldDrops.Count(p, ClassGear.Essence(fam)) >= 1;
            GUILayout.Label($"<color=#aaaaaa>Sorteia de 1 a 3 bônus de {Jobs.Get(fam).Name} (substitui o encanto atual). Custo: {cost:N0}z + 1 {ClassGear.EssenceNames[fam]}.</color>", _small);
            GUI.enabled = can;
            if (GUILayout.Button(ench.Count > 0 ? "Re-sortear encantamento" : "Encantar", _button))
                _runeAction = "enchant";
            GUI.enabled = true;
        }
        GUI.DragWindow(new Rect(0, 0, 10000, 22));
    }

    /// <summary>
    /// Carries out the pending rune request on the item selected when Update runs. Each branch
    /// checks its condition again before spending, and stats are recalculated at the end.
    /// </summary>
    void DoRuneAction()
    {
        Player p = Player.m_localPlayer; RoData d = RoPlayer.Data;
        var item = _runeItem; var action = _runeAction; var arg = _runeArg;
        // Cleared first, so a request runs only once even when it stops early.
        _runeAction = null; _runeArg = null;
        if (p == null || item == null) return;
        int tier = ItemTier(item);
        // Short-circuit order: the rune is taken from the inventory only when the item has no rune
        // yet, and it is stored only when that removal succeeds.
        if (action == "insert" && !item.m_customData.ContainsKey("ro_rune") && WorldDrops.Remove(p, arg, 1))
        { item.m_customData["ro_rune"] = arg; RoPlayer.Center("Runa colocada: " + ClassGear.RuneByItem[arg].Name); }
        else if (action == "remove")
        {
            // Zeny is charged only when a rune is present; the stored name is then given back as
            // one item.
            if (item.m_customData.TryGetValue("ro_rune", out var cur)
                && RoPlayer.TrySpendZeny(ClassGear.RuneRemoveCost(tier)))
            { item.m_customData.Remove("ro_rune"); WorldDrops.Give(p, cur, 1); RoPlayer.Center("Runa removida."); }
        }
        else if (action == "enchant")
        {
            string fam = Synergy.FamilyOf(d.JobId);
            // The essence is taken first and handed back below if the zeny cannot be paid, so a
            // refused payment costs nothing.
            if (fam == null || !WorldDrops.Remove(p, ClassGear.Essence(fam), 1)) return;
            if (!RoPlayer.TrySpendZeny(ClassGear.EnchantCost(tier))) { WorldDrops.Give(p, ClassGear.Essence(fam), 1); return; }
            // A new roll for the family and tier replaces the whole previous enchantment.
            var ef = ClassGear.RollEnchant(fam, tier);
            item.m_customData["ro_ench"] = ClassGear.Serialize(ef);
            RoPlayer.Center("<color=#e0a0ff>Encantado: " + Equipment.DescribeEffects(ef.ToArray(), ", ") + "</color>");
        }
        RoPlayer.Recalculate();
    }

    // Mercador Kafra (teleporte + loja + missões diárias) -------------------
    void DrawKafra(int id)
    {
        RoData d = RoPlayer.Data;
        GUILayout.Space(4);
        GUILayout.Label($"Zeny: <color=#ffd700>{d.Zeny:N0}</color>", _label);
        if (GUILayout.Button($"<b>Abrir a loja</b>", _button, GUILayout.Height(30)))
        {
            // Closes this window before switching to the trader's store, and returns so the rest
            // of the window is not drawn in this pass.
            var s = _stationRef; _station = Window.None;
            // The store opens only when the station has a trader and the store GUI exists; the
            // catalog is filled before it is shown.
            if (s != null && s.Trader != null && StoreGui.instance != null)
            { Stations.FillCatalog(s.Trader); InventoryGui.instance.Hide(); StoreGui.instance.Show(s.Trader); }
            return;
        }
        _scrollA = GUILayout.BeginScrollView(_scrollA);
        GUILayout.Label("<b>Missões do dia</b>  <color=#aaaaaa>(renovam todo dia; iguais para o grupo)</color>", _label);
        // The list is rebuilt on every pass from Journal.Daily, so a completed quest shows its
        // done mark at once.
        foreach (var q in Core.Journal.Daily())
        {
            int prog = Core.Journal.Progress(q);
            GUILayout.BeginHorizontal(_box);
            string txt = (q.Done ? "<color=#80ff80>[feita]</color> " : "") + Core.Journal.Describe(q)
                       + $"\n<color=#aaaaaa>{prog}/{q.Need}  —  {Core.Journal.DailyZeny()}z + Oridecon/Elunium</color>";
            GUILayout.Label(txt, _small, GUILayout.Width(300));
            // The button is active only for unfinished quests whose progress has reached the
            // requirement; "deliver" quests get their own label.
            GUI.enabled = !q.Done && prog >= q.Need;
            if (GUILayout.Button(q.Type == "deliver" ? "Entregar" : "Concluir", _button, GUILayout.Width(90)))
                Core.Journal.Complete(q);
            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }
        GUILayout.Label("<color=#aaaaaa>Concluindo as 3: bônus de zeny, 2 Gemas Azuis e chance de Mapa do Tesouro.</color>", _small);
        GUILayout.Space(6);
        GUILayout.BeginHorizontal();
        GUILayout.Label("<b>Teleporte Kafra</b>  <color=#aaaaaa>(leva qualquer item)</color>", _label);
        if (GUILayout.Button("Atualizar", _button, GUILayout.Width(80)))
            Core.KafraServices.RequestList();
        GUILayout.EndHorizontal();
        {
        // Kafras construídas no mundo
        int shown = 0;
        if (Player.m_localPlayer != null)
        foreach (var sp in KafraServices.Known)
        {
            float dist = Vector3.Distance(Player.m_localPlayer.transform.position, sp);
            // Kafras within 30 units, including the one in use, are not offered as destinations.
            if (dist < 30f) continue;
            shown++;
            // The price is computed from this distance by KafraServices.Cost.
            long cost = KafraServices.Cost(dist);
            GUILayout.BeginHorizontal(_box);
            GUILayout.Label(KafraServices.Label(Player.m_localPlayer.transform.position, sp), _small, GUILayout.Width(300));
            GUI.enabled = d.Zeny >= cost;
            if (GUILayout.Button($"{cost:N0}z", _button, GUILayout.Width(90)))
            { _station = Window.None; InventoryGui.instance.Hide(); KafraServices.Teleport(sp); }
            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }
        // The message depends on LastReply: a negative value shows the querying text, and any
        // other value shows the hint to build another Kafra.
        if (shown == 0)
            GUILayout.Label(KafraServices.LastReply < 0
                ? "<color=#888888>Consultando as Kafras do mundo...</color>"
                : "<color=#888888>Nenhuma outra Kafra construída. Construa outra (martelo → Ragnarok) para viajar até ela.</color>", _small);
        }
        GUILayout.EndScrollView();
        GUI.DragWindow(new Rect(0, 0, 10000, 22));
    }

    // Altar de Cartas ------------------------------------------------------
    void DrawCards(int id)
    {
        var inv = Player.m_localPlayer.GetInventory();
        RoData d = RoPlayer.Data;
        GUILayout.Space(4);
        GUILayout.Label($"Zeny: <color=#ffd700>{d.Zeny:N0}</color>   <color=#aaaaaa>Inserir é grátis. Remover devolve a carta e custa zeny.</color>", _small);
        // Conversão: 3 cartas normais do mesmo tier + zeny = 1 carta do mesmo tier (exceto MVP)
        foreach (var card in Cards.All)
        {
            // MVP cards are never offered for trade.
            if (card.Mvp) continue;
            // The inventory is counted by the display name with "Carta " in front.
            string item = "Carta " + card.Display;
            int have = inv.CountItems(item);
            // Only cards with at least three copies get a trade row.
            if (have < 3) continue;
            // The price grows with tier: a tier 3 card costs 1500 zeny.
            long cost = 500L * card.Tier;
            GUILayout.BeginHorizontal();
            GUILayout.Label($"<color=#e0a0ff>Trocar 3× {card.Display}</color> ({have}) por 1 carta aleatória do bioma {card.Tier}", _small, GUILayout.Width(300));
            GUI.enabled = d.Zeny >= cost;
            if (GUILayout.Button($"Trocar\n{cost:N0}z", _button, GUILayout.Width(90)))
            {
                var pool = new List<CardDef>();
                // The pool holds the other non-MVP cards of the same tier; the card being traded
                // is left out.
                foreach (var c in Cards.All) if (c.Tier == card.Tier && !c.Mvp && c != card) pool.Add(c);
                // With an empty pool, no zeny is spent and no cards are removed.
                if (pool.Count > 0 && RoPlayer.TrySpendZeny(cost))
                {
                    inv.RemoveItem(item, 3);
                    var got = pool[Random.Range(0, pool.Count)];
                    inv.AddItem(got.ItemName, 1, 1, 0, 0, "");
                    RoPlayer.Center($"Troca de cartas: você recebeu a Carta {got.Display}!");
                }
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }
        GUILayout.Label("<b>1. Escolha o equipamento</b>", _label);
        _scrollA = GUILayout.BeginScrollView(_scrollA, GUILayout.Height(200));
        // Only items with at least one card slot are listed, each with its used and total slots.
        foreach (var item in new List<ItemDrop.ItemData>(inv.GetAllItems()))
        {
            int slots = EquipData.SlotCount(item);
            if (slots == 0) continue;
            int used = EquipData.GetCards(item).Count;
            string label = $"{ItemName(item)}  [{used}/{slots}]" + (item.m_equipped ? " (E)" : "");
            bool selected = _selected == item;
            if (GUILayout.Toggle(selected, label, _button) && !selected) _selected = item;
        }
        GUILayout.EndScrollView();
        // Same guard as on the rune table: a selection no longer in the inventory is dropped.
        if (_selected == null || !inv.ContainsItem(_selected)) { _selected = null; GUI.DragWindow(new Rect(0, 0, 10000, 22)); return; }

        // The list read here is edited and written back with SetCards, for both removal and
        // insertion.
        var cards = EquipData.GetCards(_selected);
        int total = EquipData.SlotCount(_selected);
        GUILayout.Space(4);
        GUILayout.Label($"<b>2. Cartas em {ItemName(_selected)}</b>", _label);
        for (int i = 0; i < cards.Count; i++)
        {
            // Stored names not in Cards.ByItem get no row here but still count as a used slot.
            if (!Cards.ByItem.TryGetValue(cards[i], out var def)) continue;
            long cost = EquipData.CardRemovalCost(def);
            GUILayout.BeginHorizontal();
            GUILayout.Label($"[{def.Display}] " + EffectsShort(def), _small, GUILayout.Width(300));
            // Removal needs the fee and room in the inventory for the card's prefab.
            GUI.enabled = d.Zeny >= cost && inv.CanAddItem(ObjectDB.instance.GetItemPrefab(def.ItemName));
            if (GUILayout.Button($"Remover\n{cost:N0}z", _button, GUILayout.Width(90)))
            {
                if (RoPlayer.TrySpendZeny(cost))
                {
                    // Index i is the clicked row, so the card at that position is the one removed.
                    cards.RemoveAt(i);
                    EquipData.SetCards(_selected, cards);
                    inv.AddItem(def.ItemName, 1, 1, 0, 0, "");
                    RoPlayer.Center($"Carta {def.Display} removida.");
                    RoPlayer.Recalculate();
                }
                // Breaks because the card list changed in the middle of the loop; the row is
                // closed first to keep the layout balanced.
                GUI.enabled = true; GUILayout.EndHorizontal(); break;
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }
        // Slots beyond the stored cards are drawn as empty, up to the item's total.
        for (int i = cards.Count; i < total; i++)
            GUILayout.Label("<color=#888888>[ slot vazio ]</color>", _small);

        GUILayout.Space(4);
        GUILayout.Label("<b>3. Cartas compatíveis no inventário</b>", _label);
        _scrollB = GUILayout.BeginScrollView(_scrollB);
        bool any = false;
        // Tracks card names already listed, so a card held in several stacks gets a single row.
        var shown = new HashSet<string>();
        foreach (var item in new List<ItemDrop.ItemData>(inv.GetAllItems()))
        {
            var def = EquipData.CardOf(item);
            // Only cards the selected equipment accepts are listed.
            if (def == null || !EquipData.AcceptsCard(_selected, def) || !shown.Add(def.ItemName)) continue;
            any = true;
            GUILayout.BeginHorizontal();
            GUILayout.Label($"[{def.Display}] " + EffectsShort(def), _small, GUILayout.Width(300));
            // Insert is disabled once every slot is filled.
            GUI.enabled = cards.Count < total;
            if (GUILayout.Button("Inserir", _button, GUILayout.Width(90)))
            {
                // One card is taken from the clicked stack and added to the end of the item's card
                // list.
                inv.RemoveItem(item, 1);
                cards.Add(def.ItemName);
                EquipData.SetCards(_selected, cards);
                RoPlayer.Center($"Carta {def.Display} inserida!");
                RoPlayer.Recalculate();
                GUI.enabled = true; GUILayout.EndHorizontal(); break;
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }
        if (!any) GUILayout.Label($"<color=#888888>Nenhuma carta compatível com {EquipKindName(_selected)}.</color>", _small);
        GUILayout.EndScrollView();
        GUI.DragWindow(new Rect(0, 0, 10000, 22));
    }

    /// <summary>
    /// Joins the card's effect descriptions with commas; two effects give "A, B".
    /// </summary>
    static string EffectsShort(CardDef def)
    {
        var parts = new List<string>();
        foreach (var e in def.Effects) parts.Add(Cards.Describe(e));
        return string.Join(", ", parts.ToArray());
    }
    /// <summary>
    /// Maps the equipment kind to its display name; any kind not listed falls through to
    /// "Acessório".
    /// </summary>
    static string EquipKindName(ItemDrop.ItemData item)
    {
        return EquipData.GetKind(item) switch
        {
            EquipData.Kind.Weapon => "Arma",
            EquipData.Kind.Shield => "Escudo",
            EquipData.Kind.Armor => "Armadura",
            EquipData.Kind.Helmet => "Elmo",
            EquipData.Kind.Garment => "Capa",
            EquipData.Kind.Shoes => "Calçado",
            _ => "Acessório"
        };
    }
    // Nome localizado do item com prefixo de refino e estrelas de qualidade
    static string ItemName(ItemDrop.ItemData item)
    {
        // Example: refine 3 and quality 2 give a blue "+3 " before the localized name and " ★2"
        // after it; refine 0 and quality 1 give the plain name.
        int r = EquipData.GetRefine(item);
        string baseName = Localization.instance.Localize(item.m_shared.m_name);
        if (item.m_quality > 1) baseName += " ★" + item.m_quality;
        return (r > 0 ? $"<color=#66ccff>+{r}</color> " : "") + baseName;
    }

    void InitStyles()
    {
        // Styles are built only once; a non-null _box marks them as built.
        if (_box != null) return;
        _texBg = Tex(new Color(0.08f, 0.07f, 0.06f, 0.92f));
        _texBar = Tex(new Color(0.15f, 0.15f, 0.15f, 0.9f));
        _texBase = Tex(new Color(0.85f, 0.65f, 0.15f, 1));
        _texJob = Tex(new Color(0.25f, 0.55f, 0.9f, 1));
        // GUI.skin may only be read inside OnGUI, which is why this method is called from there.
        _box = new GUIStyle(GUI.skin.window);
        _box.normal.background = _texBg; _box.onNormal.background = _texBg;
        _box.normal.textColor = new Color(1f, 0.85f, 0.5f); _box.fontStyle = FontStyle.Bold;
        _box.padding = new RectOffset(10, 10, 24, 10);
        _title = new GUIStyle(GUI.skin.label) { fontSize = 20, richText = true };
        _title.normal.textColor = new Color(1f, 0.85f, 0.5f);
        _label = new GUIStyle(GUI.skin.label) { fontSize = 14, richText = true, wordWrap = true };
        _label.normal.textColor = Color.white;
        // _small is derived from _label, and _bar from _small, so both keep rich text and word
        // wrapping.
        _small = new GUIStyle(_label) { fontSize = 12 };
        _bar = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 10 };
        _button = new GUIStyle(GUI.skin.button) { fontSize = 13, richText = true };
    }

    static Texture2D Tex(Color c)
    {
        // A one-pixel texture; Apply uploads the pixel so the texture can serve as a background.
        var t = new Texture2D(1, 1); t.SetPixel(0, 0, c); t.Apply(); return t;
    }
}
