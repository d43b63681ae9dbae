// Stand-in for the host game's start-up: loads a plug-in and starts a world, in the game's order,
// then takes the player's lines: console commands, or host verbs for the player's hands and eyes.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the world from text lines. A line without a leading slash goes to the game console, and
/// one with a slash names a host verb; every line ends with one frame. Many verbs call game methods
/// directly in place of the player's input: pieces appear without a placement ghost, a kill is one
/// oversized hit, and the spawn point is set with no bed.
/// </summary>
public static class Boot
{
    /// <summary>The local player of the running world (null before Start).</summary>
    public static Player Player;

    /// <summary>
    /// Starts the world once per process, with BepInEx's root at <paramref name="root"/>: the
    /// Chainloader loads the plug-in (its Awake), the game loads its prefabs, Jotunn's
    /// OnVanillaPrefabsAvailable fires, the world starts, the local player spawns, a frame runs.
    /// </summary>
    public static Player Start(Assembly plugin, string root)
    {
        if (Player != null) return Player;
        Directory.CreateDirectory(root);
        Paths.SetRoot(root);
        Chainloader.Load(plugin);
        GameWorld.LoadPrefabs();
        Jotunn.Managers.PrefabManager.FireVanillaPrefabsAvailable();
        GameWorld.StartWorld();
        Player = GameWorld.SpawnPlayer();
        Frame.Run();
        return Player;
    }

    /// <summary>
    /// One line of the player: a console command exactly as typed, or a host verb starting with
    /// '/'. One frame runs after it.
    /// </summary>
    public static void Line(string line)
    {
        line = line.Trim();
        if (!line.StartsWith("/")) global::Console.instance.TryRunCommand(line);
        else
        {
            int sp = line.IndexOf(' ');
            Verb(sp < 0 ? line.Substring(1) : line.Substring(1, sp - 1), sp < 0 ? "" : line.Substring(sp + 1).Trim());
        }
        Frame.Run();
    }

    static void Verb(string verb, string arg)
    {
        switch (verb)
        {
            // Seconds become frames at 30 per second, and the int cast truncates: "/tick 2" runs
            // 60 frames and "/tick 0.05" runs 1 (1.5 truncated).
            case "tick": for (int i = (int)(float.Parse(arg, CultureInfo.InvariantCulture) * 30); i > 0; i--) Frame.Run(); break;
            case "key": Input.Press(arg.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray()); break;
            case "click":
                arg = arg.Replace("\\n", "\n");
                var button = UiHost.Find(arg);
                if (button == null)
                {
                    GUI.Click(arg);
                    Frame.Run();
                    if (GUI.Missed.Contains(arg)) System.Console.WriteLine("Nenhum botão ativo: " + arg);
                }
                else if (!button.interactable) System.Console.WriteLine("Botão desativado: " + arg);
                else button.onClick.Invoke();
                break;
            case "screen":
                Frame.Run();
                foreach (var t in GUI.Lines.Concat(UiHost.VisibleTexts())) System.Console.WriteLine("  " + t);
                System.Console.WriteLine($"  HP {Player.GetHealth():0}/{Player.GetMaxHealth():0}  Stamina {Player.GetStamina():0}/{Player.GetMaxStamina():0}  Eitr {Player.GetEitr():0}/{Player.GetMaxEitr():0}");
                foreach (var se in Player.GetSEMan().GetStatusEffects()) System.Console.WriteLine("  [" + (se.m_icon != null ? se.m_icon.name : "") + "] " + se.m_name + (se.m_ttl > 0f ? " " + se.GetRemaningTime().ToString("0") + " s" : ""));
                break;
            case "inventory": GameWorld.ToggleInventory(); break;
            case "map": GameWorld.OpenMap(Minimap.instance.m_mode != Minimap.MapMode.Large); break;
            case "night": GameWorld.SetNight(true); break;
            case "day": GameWorld.SetNight(false); break;
            case "give":
                var a = arg.Split(' ');
                if (Player.GetInventory().AddItem(a[0], a.Length > 1 ? int.Parse(a[1]) : 1, 1, 0, 0, "", false) == null) System.Console.WriteLine("Item não dado: " + a[0]);
                break;
            case "use": case "equip":
                var item = Player.GetInventory().GetAllItems().Find(i => (i.m_dropPrefab != null && i.m_dropPrefab.name == arg) || i.m_shared.m_name == arg);
                if (item == null) System.Console.WriteLine("Sem o item: " + arg);
                else if (verb == "use") Player.UseItem(null, item, true);
                else Player.EquipItem(item);
                break;
            case "spawn":
                var at = Player.transform.position + Player.transform.forward * 3f;
                if (ZoneSystem.instance.GetGroundHeight(at, out float h)) at.y = h;
                if (GameWorld.Spawn(arg, at) == null) System.Console.WriteLine("Prefab desconhecido: " + arg);
                break;
            case "hit": case "kill":
                var target = Nearest<Character>(c => c != Player && !c.IsDead() && (arg == "" || c.name == arg + "(Clone)"));
                if (target == null) { System.Console.WriteLine("Nenhuma criatura perto."); break; }
                if (verb == "hit") { Player.StartAttack(target, false); break; }
                var kill = new HitData { m_attacker = Player.GetZDOID(), m_point = target.transform.position };
                kill.m_damage.m_damage = target.GetMaxHealth() * 100f;
                target.Damage(kill);
                break;
            case "hurt":
                var hurt = new HitData { m_point = Player.transform.position };
                var by = Nearest<Character>(c => c != Player && !c.IsDead());
                if (by != null) hurt.m_attacker = by.GetZDOID();
                hurt.m_damage.m_blunt = float.Parse(arg, CultureInfo.InvariantCulture);
                Player.Damage(hurt);
                break;
            case "goto":
                var xz = arg.Split(' ');
                var to = new Vector3(float.Parse(xz[0], CultureInfo.InvariantCulture), 0f, float.Parse(xz[1], CultureInfo.InvariantCulture));
                if (ZoneSystem.instance.GetGroundHeight(to, out float gy)) to.y = gy;
                Player.TeleportTo(to, Player.transform.rotation, true);
                break;
            case "hover": case "interact":
                var thing = Nearest<MonoBehaviour>(b => b is Interactable || (verb == "hover" && b is Hoverable && b != Player));
                if (thing == null) System.Console.WriteLine("Nada perto.");
                else if (verb == "hover") System.Console.WriteLine(((Hoverable)thing).GetHoverText());
                else ((Interactable)thing).Interact(Player, false, arg == "alt");
                break;
            case "relog":
                var saved = new System.Collections.Generic.Dictionary<string, string>(Player.m_customData);
                string name = Player.GetPlayerName();
                ZNetScene.instance.Destroy(Player.gameObject);
                Frame.Run();
                // Only m_customData is carried over to the respawned player by this verb; the
                // player's name is passed in again.
                Player = GameWorld.SpawnPlayer(name);
                foreach (var kv in saved) Player.m_customData[kv.Key] = kv.Value;
                break;
            case "tip":
                var tipAt = GameObject.FindObjectsOfType<Text>().FirstOrDefault(t => Bare(t).StartsWith(arg));
                var tip = tipAt == null ? null : tipAt.GetComponentInParent<UITooltip>();
                System.Console.WriteLine(tip == null ? "Sem dica: " + arg : tip.m_topic + ": " + System.Text.RegularExpressions.Regex.Replace(tip.m_text, "<[^<>]*>", ""));
                break;
            case "build": // the hammer places the piece 3 m ahead: in range of its crafting station, paying its resources
                var piece = ZNetScene.instance.GetPrefab(arg)?.GetComponent<Piece>();
                var bag = Player.GetInventory();
                var spot = Player.transform.position + Player.transform.forward * 3f;
                if (piece == null) System.Console.WriteLine("Peça desconhecida: " + arg);
                else if (!bag.GetAllItems().Exists(i => i.m_dropPrefab != null && i.m_dropPrefab.name == "Hammer")) System.Console.WriteLine("Sem martelo.");
                else if (piece.m_craftingStation != null && !GameObject.FindObjectsOfType<CraftingStation>().Any(c => c.m_name == piece.m_craftingStation.m_name && Vector3.Distance(c.transform.position, spot) < 20f))
                    MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "Requires a crafting station: " + piece.m_craftingStation.m_name);
                else if (piece.m_resources.Any(r => bag.CountItems(r.m_resItem.m_itemData.m_shared.m_name) < r.m_amount))
                    MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "Missing requirements");
                else
                {
                    foreach (var r in piece.m_resources) bag.RemoveItem(r.m_resItem.m_itemData.m_shared.m_name, r.m_amount);
                    if (ZoneSystem.instance.GetGroundHeight(spot, out float gh)) spot.y = gh;
                    GameWorld.Spawn(arg, spot);
                }
                break;
            case "tooltip": // hover an item of the inventory
                var tipItem = Player.GetInventory().GetAllItems().Find(i => (i.m_dropPrefab != null && i.m_dropPrefab.name == arg) || i.m_shared.m_name == arg);
                System.Console.WriteLine(tipItem == null ? "Sem o item: " + arg : tipItem.GetTooltip());
                break;
            case "buy":
                var wares = StoreGui.IsVisible() ? StoreGui.instance.m_trader.GetAvailableItems() : new System.Collections.Generic.List<Trader.TradeItem>();
                int ware = wares.FindIndex(w => w.m_prefab.name == arg || w.m_prefab.m_itemData.m_shared.m_name == arg);
                if (ware < 0) { System.Console.WriteLine("Não está à venda: " + arg); break; }
                StoreGui.instance.SelectItem(ware, true);
                UiHost.Click("Buy");
                break;
            case "sell":
                var sale = StoreGui.IsVisible() ? StoreGui.instance.GetSellableItem() : null;
                if (sale == null) System.Console.WriteLine("Nada a vender.");
                else if (sale.m_dropPrefab.name != arg && sale.m_shared.m_name != arg) System.Console.WriteLine("A loja compra antes: " + sale.m_dropPrefab.name);
                else UiHost.Click("Sell");
                break;
            case "bed": Game.instance.GetPlayerProfile().SetCustomSpawnPoint(Player.transform.position); break;
            case "walk": Player.transform.position += Player.transform.forward * float.Parse(arg, CultureInfo.InvariantCulture); break;
            case "pick":
                foreach (var d in GameObject.FindObjectsOfType<ItemDrop>())
                    if (Vector3.Distance(d.transform.position, Player.transform.position) < 12f) Player.Pickup(d.gameObject);
                break;
            case "pins":
                foreach (var pin in Minimap.instance.GetPins())
                    System.Console.WriteLine("  " + pin.m_name + " @ " + pin.m_pos.x.ToString("0", CultureInfo.InvariantCulture) + " " + pin.m_pos.z.ToString("0", CultureInfo.InvariantCulture));
                break;
            case "console": global::Console.instance.m_visible = !global::Console.instance.m_visible; break;
            case "type":
                var field = GameObject.FindObjectsOfType<InputField>().FirstOrDefault(f => f.gameObject.activeInHierarchy && f.interactable);
                if (field == null) System.Console.WriteLine("Nenhum campo de texto.");
                else { field.text = arg; field.onEndEdit.Invoke(field.text); }
                break;
            case "look": GameCamera.instance.m_pitch = float.Parse(arg, CultureInfo.InvariantCulture); break;
            default: System.Console.WriteLine("Verbo desconhecido: /" + verb); break;
        }
    }

    /// <summary>A label's text as the player reads it (tags stripped).</summary>
    static string Bare(Text t) => t == null ? "" : System.Text.RegularExpressions.Regex.Replace(t.text, "<[^<>]*>", "").Trim();

    /// <summary>The live behaviour of type T nearest the player, within 30 m.</summary>
    static T Nearest<T>(Func<T, bool> ok) where T : MonoBehaviour
    {
        T best = null;
        float bestD = 30f;
        foreach (var b in GameObject.FindObjectsOfType<T>())
        {
            float d = Vector3.Distance(b.transform.position, Player.transform.position);
            if (b.gameObject.activeInHierarchy && ok(b) && d < bestD) { best = b; bestD = d; }
        }
        return best;
    }
}
