// Test helper: starts the plug-in through the same boot as the example and plays lines,
// returning what the player would read on standard output.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    public static Player Player => Boot.Start(typeof(RagnarokValheim.Plugin).Assembly, Path.Combine(Path.GetTempPath(), "ro-tests-" + Environment.ProcessId, "BepInEx"));

    /// <summary>Leaves the world and enters it with a new character (a new Novice), for a test of its own.</summary>
    /// <summary>
    /// The world is put back as it started (settings at their defaults, day, no global keys, no
    /// creatures nor things near the centre, windows closed, no buffs, a fixed random seed, timers in step), so a test doesn't depend on the
    /// ones before.
    /// </summary>
    public static Player NewCharacter()
    {
        _ = Player;
        foreach (var f in typeof(RagnarokValheim.RoConfig).GetFields())
            foreach (var e in f.GetValue(null) is ConfigEntryBase one ? new[] { one } : f.GetValue(null) as ConfigEntryBase[] ?? new ConfigEntryBase[0])
                e.BoxedValue = e.DefaultValue;
        GameWorld.SetNight(false);
        foreach (var k in ZoneSystem.instance.GetGlobalKeys()) ZoneSystem.instance.RemoveGlobalKey(k);
        foreach (var c in Character.GetAllCharacters().ToArray()) ZNetScene.instance.Destroy(c.gameObject);
        foreach (var b in UnityEngine.GameObject.FindObjectsOfType<UnityEngine.MonoBehaviour>())
            if ((b is Interactable || b is ItemDrop) && b && UnityEngine.Vector3.Distance(b.transform.position, UnityEngine.Vector3.zero) < 50f) ZNetScene.instance.Destroy(b.gameObject);
        if (InventoryGui.IsVisible()) InventoryGui.instance.Hide();
        if (StoreGui.IsVisible()) StoreGui.instance.Hide();
        var panel = RagnarokValheim.UI.RoPanel.Instance;
        (panel == null ? null : typeof(RagnarokValheim.UI.RoPanel).GetField("_window", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel) as UnityEngine.GameObject)?.SetActive(false);
        typeof(PlayerProfile).GetField("m_customSpawnPoint", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game.instance.GetPlayerProfile(), null);
        // One long frame lets every timer and ticker run out, so each test starts them in step.
        foreach (var name in new[] { "Buffs", "Cooldowns" })
            ((System.Collections.IDictionary)typeof(RagnarokValheim.Core.SkillSystem).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        UnityEngine.Frame.Run(10f);
        UnityEngine.Random.InitState(1);
        Boot.Player = GameWorld.SpawnPlayer();
        UnityEngine.Frame.Run(10f);
        return Boot.Player;
    }

    /// <summary>Runs each line as the example does and returns everything printed meanwhile.</summary>
    public static string Lines(params string[] lines)
    {
        _ = Player;
        var old = System.Console.Out;
        var sw = new StringWriter();
        System.Console.SetOut(sw);
        try { foreach (var l in lines) Boot.Line(l); }
        finally { System.Console.SetOut(old); }
        return sw.ToString();
    }
}
