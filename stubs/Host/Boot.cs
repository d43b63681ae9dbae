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
            default: System.Console.WriteLine("Verbo desconhecido: /" + verb); break;
        }
    }
}
