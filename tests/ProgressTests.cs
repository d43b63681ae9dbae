// Character progression and stats (A), the ro_* console commands (K), and wiki export, backups,
// measurement and persistence (L), played through the same boot as the example.
using System;
using System.IO;
using System.Linq;
using RagnarokValheim;
using RagnarokValheim.Core;
using RagnarokValheim.Data;
using Xunit;

/// <summary>
/// Test names carry a group letter: A for progression and stats, K for the ro_ console commands, L
/// for wiki, backups, measurement and persistence. Several tests wrap their body in KeepKeys
/// because boss kills and ro_boss change the world's global keys.
/// </summary>
public class ProgressTests
{
    /// <summary>Runs a, then puts the world's global keys (boss milestones) back as they were.</summary>
    static void KeepKeys(Action a)
    {
        _ = Play.Player;
        // Takes a snapshot of the keys before the action runs.
        var keys = ZoneSystem.instance.GetGlobalKeys();
        try { a(); }
        finally
        {
            // Clears every key first, so keys the action added do not survive. Then only the
            // snapshot is set again.
            NoKeys();
            foreach (var k in keys) ZoneSystem.instance.SetGlobalKey(k);
        }
    }

    /// <summary>Opens the inventory and its RO panel (the RO tab toggles the panel, which stays open across inventory closes).</summary>
    static void Open()
    {
        if (!InventoryGui.IsVisible()) Play.Lines("/inventory");
        // The panel is treated as open when "Wiki e Guia" is on screen. The RO tab toggles, so
        // clicking it regardless could close an open panel.
        if (!Play.Lines("/screen").Contains("Wiki e Guia")) Play.Lines("/click RO");
    }

    /// <summary>Opens the RO panel's Status page, plays the lines there, reads the screen and closes the inventory.</summary>
    static string Panel(params string[] lines)
    {
        Open();
        // Always starts from Status, plays the lines, reads the screen, then closes the inventory.
        // The output of all of these is returned.
        return Play.Lines(new[] { "/click Status" }.Concat(lines).Concat(new[] { "/screen", "/inventory" }).ToArray());
    }

    static void NoKeys() { foreach (var k in ZoneSystem.instance.GetGlobalKeys()) ZoneSystem.instance.RemoveGlobalKey(k); }

    /// <summary>
    /// Repeats the whole group n times in order: Times(2, "a", "b") gives a, b, a, b.
    /// </summary>
    static string[] Times(int n, params string[] lines) => Enumerable.Repeat(lines, n).SelectMany(l => l).ToArray();

    /// <summary>
    /// Picks the closest living creature that is not a player. First throws when none is left.
    /// </summary>
    static Character Nearest() => UnityEngine.GameObject.FindObjectsOfType<Character>().Where(c => !c.IsPlayer() && !c.IsDead())
        .OrderBy(c => UnityEngine.Vector3.Distance(c.transform.position, Player.m_localPlayer.transform.position)).First();

    [Fact]
    public void A1_KillGivesExpAndZenyOnlyWithinShareRange()
    {
        Play.NewCharacter();
        string s = Play.Lines("/spawn Greydwarf", "/kill", "/tick 1.1");
        // One kill prints base and class EXP side by side, and a zeny gain.
        Assert.Matches(@"\+\d+ EXP</color>  <color=#a0d0ff>\+\d+ EXP de classe", s);
        Assert.Matches(@"\+\d+ z</color>", s);
        Assert.Contains("Nível de base ", s);
        long exp = RoPlayer.Data.BaseExp, zeny = RoPlayer.Data.Zeny;
        // With a share range of 5, a kill 20 units away gives neither EXP nor zeny, and both
        // totals stay as they were.
        RoConfig.ShareRange.Value = 5f;
        s = Play.Lines("/spawn Greydwarf", "/goto 20 0", "/kill");
        Assert.DoesNotContain("EXP", s);
        Assert.Equal((exp, zeny), (RoPlayer.Data.BaseExp, RoPlayer.Data.Zeny));
    }

    [Fact]
    public void A2_BaseLevelHeldAtTheCapUntilTheBossIsMarked() => KeepKeys(() =>
    {
        NoKeys();
        Play.NewCharacter();
        // Without Eikthyr marked, base level stops at the cap of 20. EXP is held one short of the
        // next level instead of being lost into a level-up.
        string s = Play.Lines("ro_addexp 100000");
        Assert.Contains("Base 1 → 20", s);
        Assert.Contains("Derrote Eikthyr (ou use ro_boss) para liberar mais.", s);
        Assert.Equal(Progression.BaseExpToNext(20) - 1, RoPlayer.Data.BaseExp);
        // Killing Eikthyr counts as an MVP and raises the cap to 35. The message then points to
        // the next boss.
        s = Play.Lines("/spawn Eikthyr", "/kill", "ro_addexp 100000");
        Assert.Contains("MVP!</color> ", s);
        Assert.Contains("Base 20 → 35", s);
        Assert.Contains("Derrote O Ancião", s);
        // ro_boss 2 marks bosses up to the second one, raising the cap to 50.
        s = Play.Lines("ro_boss 2", "ro_addexp 100000");
        Assert.Contains("Chefes marcados até O Ancião. Teto de base: 50.", s);
        Assert.Contains("Base 35 → 50", s);
    });

    [Fact]
    public void A2_ExpRateInTheConfigScalesWhatAddexpGives()
    {
        Play.NewCharacter();
        Assert.Contains("+10 EXP", Play.Lines("ro_addexp 10"));
        RoConfig.ExpRate.Value = 3f;
        // ExpRate multiplies what ro_addexp gives: 10 × 3 = 30.
        Assert.Contains("+30 EXP", Play.Lines("ro_addexp 10"));
    }

    [Fact]
    public void A3_PlusSpendsPointsUntilItCanNoLongerBeClicked()
    {
        Play.NewCharacter();
        // A new character starts with 48 points and every stat at 1. Two clicks make STR 3, and
        // the test expects each raise to cost StatRaiseCost(1).
        Panel("/click STR > +", "/click STR > +");
        Assert.Equal(3, RoPlayer.Data.Stats[0]);
        Assert.Equal(48 - 2 * Progression.StatRaiseCost(1), RoPlayer.Data.StatPoints);
        // Thirty clicks use up more points than there are. Once fewer points remain than the next
        // raise costs, the button reports itself disabled and RaiseStat returns false.
        string s = Panel(Times(30, "/click STR > +"));
        Assert.Contains("Botão desativado: STR > +", s);
        var d = RoPlayer.Data;
        Assert.True(d.StatPoints < Progression.StatRaiseCost(d.Stats[0]));
        Assert.False(RoPlayer.RaiseStat(0));
    }

    [Fact]
    public void A4_FreeResetGivesEveryPointBack()
    {
        Play.NewCharacter();
        // The free reset puts every stat back to 1 and returns all 48 points.
        string s = Panel("/click VIT > +", "/click LUK > +", "/click Redefinir atributos (grátis)");
        Assert.Contains("Atributos redefinidos.", s);
        Assert.All(RoPlayer.Data.Stats, v => Assert.Equal(1, v));
        Assert.Equal(48, RoPlayer.Data.StatPoints);
    }

    [Fact]
    public void A5_RaisedStatsChangeWhatTheGameReads()
    {
        var p = Play.NewCharacter();
        Play.Lines("ro_setlevel 60", "/tick 1.1");
        float hp = p.GetMaxHealth(), sp = p.GetMaxEitr(), st = p.GetMaxStamina(), carry = p.GetMaxCarryWeight();
        // Ten raises each of VIT, INT, STR and AGI. The tick after lets the game read the new
        // maxima.
        Panel(Times(10, "/click VIT > +", "/click INT > +", "/click STR > +", "/click AGI > +"));
        Play.Lines("/tick 1.1");
        Assert.True(p.GetMaxHealth() > hp && p.GetMaxEitr() > sp, $"{hp}->{p.GetMaxHealth()} {sp}->{p.GetMaxEitr()}");
        // These raises add exactly 3 stamina and 20 carry weight, the latter scaled by the config
        // multiplier.
        Assert.Equal(st + 3f, p.GetMaxStamina(), 2);
        Assert.Equal(carry + 20f * RoConfig.CarryWeightMultiplier.Value, p.GetMaxCarryWeight(), 2);
    }

    [Fact]
    public void A6_RegenWaitsForTheDelayAfterAHit()
    {
        var p = Play.NewCharacter();
        RoConfig.HpRegenPerSec.Value = 0.05f;
        // A fixed seed makes the hit's damage roll the same on every run.
        UnityEngine.Random.InitState(7);
        Play.Lines("/spawn Greydwarf", "/hurt 10");
        float h0 = p.GetHealth();
        Play.Lines("/tick 3");
        float h1 = p.GetHealth();
        Play.Lines("/tick 5");
        // In the 3 s right after the hit, less than 0.5 health returns. In the next 5 s, more than
        // 2 returns.
        Assert.True(h1 - h0 < 0.5f && p.GetHealth() - h1 > 2f, $"{h0} {h1} {p.GetHealth()}");
    }

    [Fact]
    public void A7_HitsAreScaledByTheMeleeMultiplier()
    {
        Play.NewCharacter();
        // Removes other creatures, so Nearest finds the Greydwarf spawned below.
        Clear();
        UnityEngine.Random.InitState(7);
        Play.Lines("ro_setlevel 60");
        Play.Lines("/spawn Greydwarf");
        var g = Nearest();
        float m1 = RoPlayer.Stats.MeleeMult, h = g.GetHealth();
        Play.Lines("/hit", "/tick 1");
        float d1 = h - g.GetHealth();
        Panel(Times(20, "/click STR > +"));
        float m2 = RoPlayer.Stats.MeleeMult;
        h = g.GetHealth();
        Play.Lines("/hit", "/tick 1");
        float d2 = h - g.GetHealth();
        Play.Lines("/kill");
        Assert.True(m2 > m1 + 0.1f);
        // Damage scales with the melee multiplier: if it goes from 1.0 to 1.2, the second hit does
        // 1.2 times the first.
        Assert.Equal(m2 / m1, d2 / d1, 2);
    }

    [Fact]
    public void A8_VitReductionCutsTheHitsYouTake()
    {
        var p = Play.NewCharacter();
        UnityEngine.Random.InitState(7);
        Play.Lines("ro_setlevel 60", "/spawn Greydwarf");
        float r1 = RoPlayer.Stats.DamageReduction, h = p.GetHealth();
        Play.Lines("/hurt 10");
        float d1 = h - p.GetHealth();
        Panel(Times(30, "/click VIT > +"));
        float r2 = RoPlayer.Stats.DamageReduction;
        h = p.GetHealth();
        Play.Lines("/hurt 10");
        float d2 = h - p.GetHealth();
        Play.Lines("/kill");
        Assert.True(r2 > r1 + 0.05f, $"{r1} {r2}");
        // Damage taken scales with 1 − reduction: going from 0.1 to 0.2 reduction gives d2/d1 =
        // 0.8 / 0.9 ≈ 0.89.
        Assert.Equal((1 - r2) / (1 - r1), d2 / d1, 2);
    }

    [Fact]
    public void A9_ClassButtonNeedsBasicSkill9ThenChangesClassWithAGift() => KeepKeys(() =>
    {
        Play.NewCharacter();
        // One boss mark and base 20, class 10 meet the level needs, so only the Basic Skill level
        // is missing.
        Play.Lines("ro_boss 1", "ro_setlevel 20 10");
        string s = Panel("/click Espadachim > Espadachim");
        Assert.Contains("Requer Habilidades Básicas nv. 9 (aba Habilidades).", s);
        Assert.Contains("Botão desativado: Espadachim > Espadachim", s);
        Open();
        // Nine clicks bring Habilidades Básicas to 9.
        Play.Lines(new[] { "/click Habilidades" }.Concat(Times(9, "/click Habilidades Básicas > +")).ToArray());
        // Between Começar and Concluir, ten Boars are spawned and killed. After Concluir the class
        // button gives the class and its gift.
        s = Play.Lines(new[] { "/click Status", "/click Começar" }.Concat(Times(10, "/spawn Boar", "/kill"))
            .Concat(new[] { "/click Status", "/click Concluir", "/click Espadachim > Espadachim", "/inventory" }).ToArray());
        Assert.Contains("Você agora é Espadachim!", s);
        Assert.Contains("Presente de Espadachim: ", s);
        // JobId holds the internal name Swordman, while the messages show Espadachim.
        Assert.Equal("Swordman", RoPlayer.Data.JobId);
    });

    /// <summary>
    /// Some commands carry arguments, so each would do real work if a world were loaded.
    /// </summary>
    static readonly string[] AllCommands = { "ro_status", "ro_addexp", "ro_setlevel 5", "ro_boss 1", "ro_setjob Mage", "ro_addzeny", "ro_card Boar",
        "ro_refine 3", "ro_wiki", "ro_dg", "ro_dgtp meadows", "ro_dgreset", "ro_elite", "ro_backup", "ro_restore", "ro_medir", "ro_ess",
        "ro_variant", "ro_wmvp", "ro_invasion", "ro_equip", "ro_reset" };

    [Fact]
    public void K_EveryCommandNeedsAWorld()
    {
        var p = Play.Player;
        // With no local player, every command gives the same refusal. The player is put back in
        // finally.
        Player.m_localPlayer = null;
        try { foreach (var c in AllCommands) Assert.Equal("Entre em um mundo primeiro.", Play.Lines(c).Trim()); }
        finally { Player.m_localPlayer = p; }
    }

    [Fact]
    public void K_CommandsOnTheirBadInput() => KeepKeys(() =>
    {
        Play.NewCharacter();
        // Adding −5 to an empty wallet leaves 0.
        Play.Lines("ro_addzeny -5");
        Assert.Equal(0, RoPlayer.Data.Zeny);
        // A non-numeric amount falls back to 1000 EXP.
        Assert.Contains("+1000 EXP", Play.Lines("ro_addexp abc"));
        Assert.Contains("Uso: ro_setlevel <base> [classe]", Play.Lines("ro_setlevel"));
        // A boss index past the end marks every boss, up to Fader, with a base cap of 150.
        Assert.Contains("Chefes marcados até Fader. Teto de base: 150.", Play.Lines("ro_boss 99"));
        Assert.Contains("Classes: Novice, Swordman, Mage", Play.Lines("ro_setjob Foo"));
        Assert.Equal("Novice", RoPlayer.Data.JobId);
        Assert.Contains("Monstros com carta: Neck, Boar", Play.Lines("ro_card Foo"));
        // Refining with no weapon equipped prints nothing.
        Assert.Equal("", Play.Lines("ro_refine 5"));
        Assert.Contains("Masmorra desconhecida ou sem local.", Play.Lines("ro_dgtp foo"));
        Clear();
        // ro_elite 9 gives the nearest creature the Explosivo affix, and ro_elite 2 gives
        // Blindado. Clear runs first, so Nearest finds that creature.
        Play.Lines("ro_elite 9");
        Assert.Equal(EliteAffix.Explosivo, MonsterMods.Affix(Nearest()));
        Play.Lines("/kill");
        Assert.Contains("Backup não encontrado.", Play.Lines("ro_restore 99"));
        Assert.Contains("Variante desconhecida.", Play.Lines("ro_variant foo"));
        Assert.Contains("Equipamentos: RO_Eq_", Play.Lines("ro_equip foo"));
    });

    /// <summary>Removes every creature from the world (world state that a test made).</summary>
    static void Clear()
    {
        foreach (var c in UnityEngine.GameObject.FindObjectsOfType<Character>()) if (!c.IsPlayer()) ZNetScene.instance.Destroy(c.gameObject);
        Play.Lines("/tick 0.1");
    }

    /// <summary>
    /// The ?. makes slots without a drop prefab count as no match instead of throwing.
    /// </summary>
    static int Count(string item) => Player.m_localPlayer.GetInventory().GetAllItems().Where(i => i.m_dropPrefab?.name == item).Sum(i => i.m_stack);

    [Fact]
    public void K_LevelJobAndZenyCommands()
    {
        Play.NewCharacter();
        // Without an amount, ro_addzeny adds 10,000. Then −300 leaves 9700.
        Assert.Contains("+10,000 z", Play.Lines("ro_addzeny"));
        Play.Lines("ro_addzeny -300");
        Assert.Equal(9700, RoPlayer.Data.Zeny);
        Assert.Contains("Agora: base 60, classe 10, ", Play.Lines("ro_setlevel 60 30"));
        Assert.Contains("Classe alterada para Espadachim.", Play.Lines("ro_setjob Swordman"));
        // The lower-case Portuguese name is accepted. Changing class resets the class level to 1.
        Assert.Contains("Classe alterada para Mago.", Play.Lines("ro_setjob mago"));
        Assert.Equal(("Mage", 1), (RoPlayer.Data.JobId, RoPlayer.Data.JobLevel));
        Assert.Contains("Progresso RO apagado", Play.Lines("ro_reset"));
        // ro_reset returns the character to a Novice at base 1 with no zeny.
        Assert.Equal(("Novice", 1, 0L), (RoPlayer.Data.JobId, RoPlayer.Data.BaseLevel, RoPlayer.Data.Zeny));
    }

    [Fact]
    public void K_ItemCommands()
    {
        Play.NewCharacter();
        Play.Lines("ro_card Greydwarf", "ro_card boar", "ro_equip RO_Eq_AdvHelm", "ro_ess 5");
        Assert.Equal((1, 1, 1), (Count(Cards.ByMonster["Greydwarf"].ItemName), Count(Cards.ByMonster["Boar"].ItemName), Count("RO_Eq_AdvHelm")));
        // ro_ess 5 gives five essence of every gear family and one RO_MvpCore.
        Assert.All(ClassGear.Families, f => Assert.Equal(5, Count(ClassGear.Essence(f))));
        Assert.Equal(1, Count("RO_MvpCore"));
        Play.Lines("/give Club", "/equip Club", "ro_refine 5");
        var w = Player.m_localPlayer.GetCurrentWeapon();
        Assert.Equal(5, EquipData.GetRefine(w));
        Play.Lines("ro_refine 99");
        // Refine 5 sets the weapon to +5. A request of 99 stops at 10.
        Assert.Equal(10, EquipData.GetRefine(w));
    }

    [Fact]
    public void K_WorldCommands() => KeepKeys(() =>
    {
        var p = Play.NewCharacter();
        try
        {
            string s = Play.Lines("/tick 2", "ro_dg");
            // ro_dg prints exactly one " — " line per dungeon. After a 2 s tick, the meadows
            // dungeon has a location.
            Assert.Equal(Dungeons.All.Count(), s.Split('\n').Count(l => l.Contains(" — ")));
            Assert.DoesNotContain("meadows — Covil dos Javalis: sem local", s);
            Play.Lines("ro_dgtp meadows", "/tick 0.5");
            var gate = DungeonSystem.Instance.PositionOf(Dungeons.Get("meadows"));
            // ro_dgtp leaves the player within 3 units of the gate plus (6, 2, 6).
            Assert.True(UnityEngine.Vector3.Distance(gate + new UnityEngine.Vector3(6f, 2f, 6f), p.transform.position) < 3f);
            Play.Lines("/goto 0 0");
            // Sets a dungeon cooldown marker by hand. ro_dgreset must remove it.
            p.m_customData["ro_dg_meadows"] = "1";
            Assert.Contains("Recargas zeradas.", Play.Lines("ro_dgreset"));
            Assert.False(p.m_customData.ContainsKey("ro_dg_meadows"));
            Clear();
            Play.Lines("ro_elite 2");
            Assert.Equal(EliteAffix.Blindado, MonsterMods.Affix(Nearest()));
            Clear();
            Play.Lines("ro_variant runic_greydwarf");
            Assert.Equal("Greydwarf Rúnico", MonsterMods.Title(Nearest()));
            Assert.Contains("MVP errante: ", Play.Lines("ro_wmvp"));
            Assert.Contains("Invasão! Mortos-vivos atacam a base!", Play.Lines("ro_invasion", "/tick 1"));
            // Moving 500 away from the base ends the invasion.
            Play.Lines("/goto 500 0", "/tick 2");
            Assert.False(WorldEvents.InvasionActive);
        }
        finally { Play.Lines("/goto 0 0"); Clear(); }
    });

    [Fact]
    public void L1_WikiHoldsJobsSkillsCardsEquipmentAndDungeons()
    {
        string s = Play.Lines("ro_wiki");
        // The path follows the marker: "Wiki salva em: " is 15 characters.
        string path = s.Substring(s.IndexOf("Wiki salva em: ") + 15).Trim();
        string html = File.ReadAllText(path);
        // The file lies one folder above the BepInEx root, named after the plugin with _Wiki.html.
        Assert.Equal(Path.GetFullPath(Path.Combine(BepInEx.Paths.BepInExRootPath, "..", RagnarokValheim.Plugin.ModName + "_Wiki.html")), path);
        foreach (var t in new[] { "<h2>Classes e habilidades</h2>", "Espadachim", "Golpe Fulminante", "<h2>Cartas</h2>", "Covil dos Javalis", "Lâmina do Recruta" })
            Assert.Contains(t, html);
    }

    /// <summary>A character name of this test process, so that backups of test runs elsewhere on the machine do not mix in.</summary>
    static string Named() => Player.m_localPlayer.m_playerName = "L" + Environment.ProcessId;

    [Fact]
    public void L2_L3_BackupOnEnteringAndByCommandKeepsTheNewest15()
    {
        Play.NewCharacter();
        string name = Named();
        Play.Lines("/tick 1.5");
        // After the tick, the newest backup is the automatic one made on entering, as its first
        // line shows.
        Assert.Contains("(automático ao entrar)", File.ReadAllLines(Backup.List()[0])[0]);
        // Adds sixteen old backups with this name, so ro_backup must prune down to the newest 15.
        for (int i = 0; i < 16; i++) File.WriteAllText(Path.Combine(Backup.Folder, $"{name}_20200101_0000{i:00}.txt"), "# velho\n");
        string s = Play.Lines("ro_backup");
        // "Backup salvo: " is 14 characters. The saved file holds the ro_data line and is first in
        // the list.
        string path = s.Substring(s.IndexOf("Backup salvo: ") + 14).Trim();
        Assert.Contains("ro_data\t", File.ReadAllText(path));
        Assert.Equal(15, Backup.List().Count);
        Assert.Equal(path, Backup.List()[0]);
        // Removes the 2020 files this test made that pruning did not delete.
        foreach (var f in Backup.List()) if (Path.GetFileName(f).StartsWith(name + "_2020")) File.Delete(f);
    }

    [Fact]
    public void L4_RestoreBringsBackTheNewestAfterSavingTheCurrentState()
    {
        Play.NewCharacter();
        Named();
        Play.Lines("/tick 1.5", "ro_addzeny 500", "ro_backup");
        // Waits over a second so the next backup gets a different timestamp.
        System.Threading.Thread.Sleep(1100);
        Play.Lines("ro_addzeny 100");
        // Without an index, ro_restore lists the backups, with index 0 as the newest.
        Assert.StartsWith("0: " + Named() + "_", Play.Lines("ro_restore").Trim());
        // Restoring index 0 returns the 500 saved before the extra 100. It first saves the current
        // state, with a header saying so.
        string s = Play.Lines("ro_restore 0");
        Assert.Matches(@"Restaurado: L\d+_\d+_\d+\.txt \(\d+ dados\)\.", s);
        Assert.Equal(500, RoPlayer.Data.Zeny);
        Assert.Contains("(antes de restaurar)", File.ReadAllLines(Backup.List()[0])[0]);
        Assert.Contains("Backup não encontrado.", Play.Lines("ro_restore 99"));
        // With 15 backups, the oldest is restored although the save before it prunes that file.
        for (int i = 15 - Backup.List().Count - 1; i >= 0; i--) File.WriteAllText(Path.Combine(Backup.Folder, $"{Named()}_20200101_0000{i:00}.txt"), $"# velho\nro_data\tv=1;z={100 + i}\n");
        System.Threading.Thread.Sleep(1100);
        // Index 14 is that oldest file. The save made before restoring prunes it from disk, yet
        // its single data line still restores 100 zeny.
        Assert.Contains("_20200101_000000.txt (1 dados).", Play.Lines("ro_restore 14"));
        Assert.Equal(100, RoPlayer.Data.Zeny);
        foreach (var f in Backup.List()) if (Path.GetFileName(f).StartsWith(Named() + "_2020")) File.Delete(f);
    }

    [Fact]
    public void L4_L6_RestoreSkipsLinesWithoutATabAndMendsUnknownData()
    {
        Play.NewCharacter();
        var f = Path.Combine(Backup.Folder, Named() + "_20200101_000000.txt");
        Play.Lines("/tick 1.5");
        // The unknown class Foo becomes Novice and bl=0 becomes 1. The unknown skill is dropped,
        // and the line without a tab is skipped, so only one data line counts.
        File.WriteAllText(f, "# velho\nro_data\tv=1;bl=0;job=Foo;sk=Nope:3,BasicSkill:2;z=77\nsem tabulação\n");
        try
        {
            Assert.Contains("_20200101_000000.txt (1 dados).", Play.Lines("ro_restore " + Backup.List().IndexOf(f)));
            var d = RoPlayer.Data;
            Assert.Equal(("Novice", 1, 77L, "BasicSkill"), (d.JobId, d.BaseLevel, d.Zeny, string.Join(",", d.Skills.Keys)));
        }
        finally { File.Delete(f); }
    }

    [Fact]
    public void L5_MeasureWritesALineAMinute()
    {
        Play.NewCharacter();
        try
        {
            // The first ro_medir turns measurement on and names its file. The second turns it off.
            Assert.Contains("Medição ligada. Arquivo: " + Measure.FilePath, Play.Lines("ro_medir"));
            string s = Play.Lines("/spawn Greydwarf", "/hit", "/tick 1", "/kill", "/tick 60");
            // "Medição: " is 9 characters. The line printed after 60 s must also be written to the
            // file under its header.
            string line = s.Substring(s.IndexOf("Medição: ") + 9).Split('\n')[0].Trim();
            var lines = File.ReadAllLines(Measure.FilePath);
            Assert.StartsWith("hora;classe;nivel;", lines[0]);
            Assert.Contains(line, lines);
            // One line records the class, level, biome, one kill and the creatures killed, here
            // Greydwarf x1.
            Assert.Matches(@";Novice;\d+;Meadows;[\d.,]+;[\d.,]+;[\d.,]+;1;[\d.,]+;\d+;Greydwarf x1$", line);
            Assert.Contains("Medição desligada.", Play.Lines("ro_medir"));
        }
        finally { if (Measure.On) Measure.Toggle(); }
    }

    [Fact]
    public void L6_ProgressSurvivesLeavingAndReenteringTheWorld()
    {
        var p = Play.NewCharacter();
        Play.Lines("ro_addzeny 1234", "ro_addexp 50", "ro_setjob Thief", "/tick 1.1");
        var (z, lv, exp) = (RoPlayer.Data.Zeny, RoPlayer.Data.BaseLevel, RoPlayer.Data.BaseExp);
        // Relogging gives a new Player object. Zeny, level, EXP and class must come back
        // unchanged.
        Play.Lines("/relog");
        Assert.NotSame(p, Player.m_localPlayer);
        Assert.Equal((z, lv, exp, "Thief"), (RoPlayer.Data.Zeny, RoPlayer.Data.BaseLevel, RoPlayer.Data.BaseExp, RoPlayer.Data.JobId));
        Assert.True(z >= 1234 && lv > 1);
        // The class Thief shows as Gatuno in ro_status.
        Assert.Contains("Classe Gatuno | Base " + lv, Play.Lines("ro_status"));
    }
}
