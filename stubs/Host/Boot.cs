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
            case "tick": for (int i = (int)(float.Parse(arg, CultureInfo.InvariantCulture) * 30); i > 0; i--) Frame.Run(); break;
            case "key": Input.Press(arg.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray()); break;
            case "click": if (!UiHost.Click(arg)) GUI.Click(arg); break;
            case "screen":
                Frame.Run();
                foreach (var t in GUI.Lines.Concat(UiHost.VisibleTexts())) System.Console.WriteLine("  " + t);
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
                var target = Nearest<Character>(c => c != Player && !c.IsDead());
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
                Player = GameWorld.SpawnPlayer(name);
                foreach (var kv in saved) Player.m_customData[kv.Key] = kv.Value;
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
