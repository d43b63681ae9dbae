// Test helper: starts the plug-in through the same boot as the example and plays lines,
// returning what the player would read on standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("ByName", "Tests")]
[assembly: TestCaseOrderer("ByName", "Tests")]

/// <summary>The tests share one world, so they run in one fixed order: by class, then by name.</summary>
public class ByName : ITestCollectionOrderer, ITestCaseOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> c) => c.OrderBy(x => x.DisplayName, StringComparer.Ordinal);
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> c) where T : ITestCase => c.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
}

static class Play
{
    static readonly string Root = Path.Combine(Path.GetTempPath(), "ro-tests-" + Environment.ProcessId, "BepInEx");

    /// <summary>
    /// The world starts from a settings file with bigger stacks, as a player may write it (C22 reads them),
    /// and with a fixed random seed, so that the world's own timers (a wandering MVP) come at the same time in every run.
    /// </summary>
    static Play()
    {
        UnityEngine.Random.InitState(1);
        Directory.CreateDirectory(Path.Combine(Root, "config"));
        File.WriteAllText(Path.Combine(Root, "config", RagnarokValheim.Plugin.Guid + ".cfg"), "[11 - Conveniências]\nMultiplicadorPilha = 2.5\n");
    }

    public static Player Player => Boot.Start(typeof(RagnarokValheim.Plugin).Assembly, Root);

    /// <summary>
    /// Leaves the world and enters it with a new character (a new Novice), for a test of its own.
    /// The world is put back as it started (settings at their defaults, day, no bosses defeated,
    /// no creatures nor things near the centre, windows closed, no buffs, a fixed random seed,
    /// timers in step), so a test doesn't depend on the ones before.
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
        foreach (var name in new[] { "Buffs", "Cooldowns" })
            ((System.Collections.IDictionary)typeof(RagnarokValheim.Core.SkillSystem).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        // One long frame lets every timer and ticker run out, so each test starts them in step.
        UnityEngine.Frame.Run(10f);
        UnityEngine.Random.InitState(1);
        return Boot.Player = GameWorld.SpawnPlayer();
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
