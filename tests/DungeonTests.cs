// Dungeons, towers, rifts, raid, maze and sky instances (jobs E1-E19), played as the player does.
using System;
using System.Linq;
using RagnarokValheim;
using RagnarokValheim.Core;
using RagnarokValheim.Data;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a new instance for every test and calls Dispose after it. The tests share the
/// static Play world and DungeonSystem state, so each one begins with NewChar or Fresh and ends by
/// leaving a fresh Novice.
/// </summary>
public class DungeonTests : IDisposable
{
    // Leaves a new Novice behind for the tests of other areas.
    public void Dispose()
    {
        Play.NewCharacter();
    }

    // A new Novice; the 1 s after lets the dungeon places be found again if the swap dropped them.
    static void NewChar() { Play.NewCharacter(); Run("/tick 1.1"); }

    /// <summary>
    /// Returns the text Play.Lines hands back for the commands; the tests search that text with
    /// Contains for the messages the player would read.
    /// </summary>
    static string Run(params string[] l) => Play.Lines(l);
    /// <summary>
    /// Resolves a dungeon id through Dungeons.Get to the world position DungeonSystem placed it at.
    /// The gate has to be placed already, which NewChar's extra tick provides.
    /// </summary>
    static Vector3 Gate(string id) => DungeonSystem.Instance.PositionOf(Dungeons.Get(id));
    /// <summary>
    /// Keeps only x and z, formats them with the invariant culture and at most two decimals: (12.5,
    /// 30, -7.25) gives "/goto 12.5 -7.25". The invariant culture keeps the decimal point a dot
    /// under comma locales.
    /// </summary>
    static string Goto(Vector3 p) => FormattableString.Invariant($"/goto {p.x:0.##} {p.z:0.##}");

    // A new Novice 1 m beside the gate (or its rift), bosses marked up to `boss`, cooldowns cleared, nothing alive near.
    static void Fresh(string id, bool rift = false, int boss = 0)
    {
        NewChar();
        if (boss > 0) Run("ro_boss " + boss);
        // Seeding UnityEngine.Random with 7 makes whatever the dungeon code draws from it repeat
        // between test runs, so wave and message checks see the same sequence.
        UnityEngine.Random.InitState(7);
        var d = Dungeons.Get(id);
        // The rift sits 14 m from the gate along the dungeon's SearchAngle. The offset is
        // Vector3.right rotated about y, so a SearchAngle of 90 gives an offset of (0, 0, -14).
        // With rift false the offset is zero.
        var p = Gate(id) + (rift ? Quaternion.Euler(0f, d.SearchAngle, 0f) * Vector3.right * 14f : Vector3.zero);
        // ro_dgreset clears cooldowns before the move. The player lands 1 m east of the spot,
        // close enough for /hover and /interact, and the 2 s tick lets the gate be discovered and
        // spawned there, as E2 shows.
        Run("ro_dgreset", Goto(p + Vector3.right), "/tick 2");
        // Leftovers of earlier runs are killed (the first kill's award brings zeny).
        while (!Run("/kill").Contains("Nenhuma")) { }
    }

    // Kills (and waits) until the player reads until; returns all read.
    static string KillUntil(string until, int max = 80, string tick = "/tick 1")
    {
        string all = "";
        // Each round sends /kill, then the tick, and appends the reply. The loop stops once the
        // accumulated text contains until, or after max rounds: with the defaults that is at most
        // 80 kills and 80 s of game time. A missing message then fails the caller's assert instead
        // of hanging.
        for (int i = 0; i < max && !all.Contains(until); i++) all += Run("/kill", tick);
        return all;
    }

    // Ends any run by walking away from it.
    static void Leave() { Run("/goto 0 -900", "/tick 3"); Assert.Null(DungeonSystem.ActiveRun); }

    [Fact]
    public void E1_AllDungeonsArePlacedAndPinned()
    {
        NewChar();
        // Right after NewChar's 1.1 s tick, every dungeon in Dungeons.All must already have a
        // position, and the ro_dg listing must contain no "sem local" entry.
        Assert.All(Dungeons.All, d => Assert.True(DungeonSystem.Instance.HasPosition(d)));
        Assert.DoesNotContain("sem local", Run("ro_dg"));
        var pins = Minimap.instance.GetPins().Where(p => p.m_type == Minimap.PinType.Boss).Select(p => p.m_name).ToList();
        // Only Boss-type pins are read. The meadows pin name starts with the gate's name and level
        // and also contains the rift part, so the gate and its rift share one pin.
        Assert.Contains(pins, n => n.StartsWith("Covil dos Javalis (Nv 10+, +") && n.Contains("+ Fenda do Tempo — "));
        Assert.Contains(pins, n => n.StartsWith("Torre sem Fim — checkpoint andar "));
    }

    [Fact]
    public void E2_AGateIsDiscoveredWithin150mAndRemovedPast250m()
    {
        NewChar();
        // 120 m ahead of the gate is inside the 150 m discovery range; the gate object that
        // appears must be the real gate, not its rift.
        Assert.Contains("Portal descoberto: Covil dos Javalis", Run(Goto(Gate("meadows") + Vector3.forward * 120f), "/tick 2"));
        Assert.Contains(GameObject.FindObjectsOfType<RoDungeonGate>(), g => g.Def.Id == "meadows" && !g.Rift);
        // At 300 m, beyond the 250 m removal range, every meadows gate object must be gone after 2
        // s.
        Run(Goto(Gate("meadows") + Vector3.forward * 300f), "/tick 2");
        Assert.DoesNotContain(GameObject.FindObjectsOfType<RoDungeonGate>(), g => g.Def.Id == "meadows");
    }

    [Fact]
    public void E3_HoverShowsLevelRecordRecommendationAndCooldown()
    {
        Fresh("meadows");
        string h = Run("/hover");
        // A brand-new character sees level +0 with nothing above it unlocked.
        Assert.Contains("Nível da masmorra: <color=#ffd700>+0</color> (liberado até +0)", h);
        // The recommendation line compares the dungeon's level 10 with the new character's level
        // 1.
        Assert.Contains("Recorde do grupo: sem recorde\nNível recomendado: <color=#ffd700>10</color> (você: 1)", h);
        Assert.Contains("Recarga: 60 min (só desta masmorra)</color>\n[", h);
        // Fresh replaces the character, and the tower's hover shows a checkpoint and record line
        // instead of a recommended level.
        Fresh("tower");
        Assert.Contains("Checkpoint: andar 0 — recorde: sem recorde", h = Run("/hover"));
        Assert.DoesNotContain("Nível recomendado", h);
    }

    [Fact]
    public void E4_ShiftECyclesTheUnlockedLevelsDownAndWraps()
    {
        Fresh("meadows");
        // With only +0 unlocked, Shift+E (the "alt" interact) has nothing lower to go to and stays
        // on +0.
        Run("/interact alt");
        Assert.Contains("+0</color> (liberado até +0)", Run("/hover"));
        // Writing ro_dglv_meadows straight into the player's custom data unlocks up to +2, and the
        // next hover shows it without any tick.
        Play.Player.m_customData["ro_dglv_meadows"] = "2";
        Assert.Contains("+0</color> (liberado até +2)", Run("/hover"));
        // The cycle goes downward and wraps: from +0 the next step is the top level, +2, then +1.
        Assert.Contains("+2</color>", Run("/interact alt", "/hover"));
        Assert.Contains("+1</color>", Run("/interact alt", "/hover"));
        // Cycling the level never starts a run.
        Assert.Null(DungeonSystem.ActiveRun);
        foreach (var id in new[] { "glacial", "sewer" })
        {
            Fresh(id, boss: 3);
            Play.Player.m_customData["ro_dglv_" + id] = "6";
            // With up to +6 unlocked, one Shift+E from a fresh start lands on +5, and at that
            // level the hover lists the Furiosos affix with +15% damage.
            string h = Run("/interact alt", "/hover");
            Assert.Contains("+5</color> (liberado até +6)", h);
            Assert.Contains("Afixos: Furiosos (+15% de dano)", h);
        }
    }

    [Fact]
    public void E5_StartSetsTheCooldownAndTheStartRulesRefuse()
    {
        Fresh("meadows");
        Assert.Contains("Covil dos Javalis começou!", Run("/interact"));
        // The second interact is refused with about 59 minutes left, showing that the 60 minute
        // cooldown was set when the run started.
        Assert.Contains("Disponível em 59:", Run("/interact"));
        Assert.Equal("Você já está em uma masmorra (Covil dos Javalis).", DungeonSystem.CanStart(Dungeons.Get("meadows"), true));
        Leave();
        var ash = Dungeons.Get("ashlands");
        bool had = ZoneSystem.instance.GetGlobalKey(ash.UnlockKey);
        // The ashlands unlock is a world global key. It is removed to check the refusal text, then
        // restored in finally only if it had been set, so the world stays as it was even when the
        // assert fails.
        ZoneSystem.instance.RemoveGlobalKey(ash.UnlockKey);
        try { Assert.Equal("Bloqueada: derrote A Rainha.", DungeonSystem.CanStart(ash)); }
        finally { if (had) ZoneSystem.instance.SetGlobalKey(ash.UnlockKey); }
    }

    [Fact]
    public void E6_E14_E15_WavesThenTheMvpThenTheRewardChoiceAndTheRecord()
    {
        Fresh("meadows");
        Run("/give SwordNiedhogg", "/equip SwordNiedhogg", "/interact", "/tick 1");
        // Waves are killed until the MVP appears, and the run text must include the third of three
        // waves.
        string run = KillUntil("MVP: Greydwarf Bruto apareceu!");
        Assert.Contains("Covil dos Javalis — onda 3/3", run);
        // The MVP is struck with /hit, for at most 40 rounds, until the rage message shows; both
        // the reinforcement and the rage messages must come from that phase.
        for (int i = 0; i < 40 && !run.Contains("furioso"); i++) run += Run("/hit", "/tick 1");
        Assert.Contains("O MVP chamou reforços!", run);
        Assert.Contains("O MVP está furioso!", run);
        // At most 20 more kill rounds finish the run, which sets a group record at +0.
        run += KillUntil("Novo recorde do grupo: +0", 20);
        Assert.Contains("Covil dos Javalis concluída!", run);
        Assert.Contains("No chão:", Run("/screen"));
        // Completion drops the reward set (the screen shows "No chão:"), and clicking a piece by
        // its label picks it.
        Assert.Contains("Você escolheu: Chapéu do Aventureiro", Run("/click Chapéu do Aventureiro", "/tick 1"));
        string h = Run(Goto(Gate("meadows") + Vector3.right), "/hover");
        // Clearing +0 unlocks +1, and the stored record's time starts with "0:", meaning under a
        // minute.
        Assert.Contains("+1</color> (liberado até +1)", h);
        Assert.Contains("Recorde do grupo: +0 em 0:", h);
    }

    [Fact]
    public void E6_ARunFailsOnTimeoutOrWhenTheGroupLeaves()
    {
        Fresh("blackforest", boss: 1);
        // Nothing is killed, so 170 s of game time runs the Cripta out and the run ends as failed.
        Assert.Contains("Cripta dos Anciões falhou.", Run("/interact", "/tick 170"));
        Assert.Null(DungeonSystem.ActiveRun);
        // ro_dgreset clears the cooldown the failed run set, so a second start works at once.
        // Leave then checks that walking away also ends a run.
        Run("ro_dgreset", "/interact", "/tick 1");
        Assert.NotNull(DungeonSystem.ActiveRun);
        Leave();
    }

    [Fact]
    public void E7_TheIceHazardSparesOnlyThoseByTheFire()
    {
        Fresh("glacial", boss: 3);
        Assert.Contains("Fique perto da fogueira!", Run("/interact"));
        // Standing 1 m from the gate, by the fire, nothing in 5 s yields "on player" text. 12 m
        // away, the next 5 s do.
        Assert.DoesNotContain("on player", Run("/tick 5"));
        Assert.Contains("on player", Run(Goto(Gate("glacial") + Vector3.right * 12f), "/tick 5"));
        Leave();
    }

    [Fact]
    public void E8_TheSewerMazeRisesHoldsTheMvpAndFalls()
    {
        Fresh("sewer", boss: 2);
        Assert.Contains("O labirinto se ergueu.", Run("/interact", "/tick 2"));
        // Counts the lights named RO_MazeGlow, which stand for the maze. Six appear once it rises,
        // and none remain 9 s after the run is done.
        int Glows() => GameObject.FindObjectsOfType<Light>().Count(l => l.gameObject.name == "RO_MazeGlow");
        Assert.Equal(6, Glows());
        var d = Dungeons.Get("sewer");
        // The player is moved 25 m along the dungeon's SearchAngle, then kills until completion;
        // the MVP's awakening message must appear along the way.
        string run = Run(Goto(Gate("sewer") + Quaternion.Euler(0f, d.SearchAngle, 0f) * Vector3.forward * 25f)) + KillUntil("Esgotos Afogados concluída!");
        Assert.Contains("O Rei Afogado despertou no fundo do labirinto!", run);
        Run("/tick 9");
        Assert.Equal(0, Glows());
    }

    [Fact]
    public void E9_TheTowerClimbsSavesACheckpointAndResumes()
    {
        Fresh("tower");
        // Kills through floors 1 to 5 and expects the checkpoint to be saved at floor 5.
        string run = Run("/interact") + KillUntil("Andar 5 concluído");
        Assert.Contains("Torre sem Fim — começando no andar 1", run);
        Assert.Contains("Checkpoint da torre: andar 5", run);
        // Going to the origin for 3 s ends the run. Coming back to the gate with a 2 s tick
        // rediscovers it, so the hover can show the checkpoint and the resume floor 6.
        Run("/goto 0 0", "/tick 3", Goto(Gate("tower") + Vector3.right), "/tick 2");
        string h = Run("/hover");
        Assert.Contains("Checkpoint: andar 5 — recorde: andar 5", h);
        Assert.Contains("Continua do andar 6", h);
        Assert.Contains("começando no andar 6", Run("/interact"));
        Leave();
    }

    [Fact]
    public void E10_TheTowerClassChallengeIsPaidOnlyWhenMet()
    {
        Fresh("tower");
        // ro_twresume in custom data makes the next start resume at that floor; here it is floor
        // 10, which has a class challenge.
        Play.Player.m_customData["ro_twresume"] = "10";
        string run = Run("/interact");
        Assert.Contains("Desafio de classe (andar 10): derrote 4 inimigos", run);
        Assert.Contains("Desafio de classe do andar 10 não cumprido.", KillUntil("Andar 10 concluído"));
        Leave();
        Run("ro_dgreset", Goto(Gate("tower") + Vector3.right), "/tick 2");
        Play.Player.m_customData["ro_twresume"] = "20";
        Run("/interact");
        // On floor 20 an extra Greydwarf is spawned before the kills, and that run reports the
        // challenge as met.
        Assert.Contains("Desafio de classe cumprido!", Run("/spawn Greydwarf") + KillUntil("Andar 20 concluído"));
        Leave();
        // Called directly after the run ended, OnTowerFloorClear for floor 30 must print nothing
        // at all.
        Assert.Equal("", Capture(() => ClassProgress.OnTowerFloorClear(30)));
    }

    // What the player reads while a runs.
    static string Capture(Action a)
    {
        // Console.Out is swapped for a StringWriter and restored in finally even if a throws, so
        // later tests still write to the real console. This captures text printed by code called
        // outside Play.Lines.
        var w = new System.IO.StringWriter(); var o = System.Console.Out; System.Console.SetOut(w);
        try { a(); } finally { System.Console.SetOut(o); }
        return w.ToString();
    }

    [Fact]
    public void E11_TheRaidShieldsRagesAndFalls()
    {
        Fresh("raid", boss: 4);
        // Level 80/40 and the sword are set before the start; the start message tags the raid as
        // made for 3 players.
        Run("ro_setlevel 80 40", "/give SwordNiedhogg", "/equip SwordNiedhogg");
        string run = Run("/interact");
        Assert.Contains("(feita para 3 jogadores)", run);
        // Each of at most 300 rounds hits the GoblinBrute, kills shamans and goblins, and ticks 1
        // s, until the rage message appears; the shield must have been raised and dropped before
        // that.
        for (int i = 0; i < 300 && !run.Contains("FURIOSO"); i++) run += Run("/hit GoblinBrute", "/kill GoblinShaman", "/kill Goblin", "/tick 1");
        Assert.Contains("ergueu um escudo!", run);
        Assert.Contains("O escudo caiu!", run);
        // Only after the rage phase does killing the brute complete the raid.
        Assert.Contains("Salão do Lorde Fuling +3 concluída!", Run("/kill GoblinBrute", "/tick 2"));
        Assert.Null(DungeonSystem.ActiveRun);
    }

    [Fact]
    public void E12_E18_TheSkyInstanceHasThreeRoomsAndAnExitBackToTheGround()
    {
        Fresh("guild", boss: 1);
        string run = Run("/interact", "/tick 4");
        // Four seconds after the start, the player stands more than 300 m above the gate, inside
        // the sky instance.
        Assert.True(Play.Player.transform.position.y > Gate("guild").y + 300f);
        Assert.Contains("Esconderijo da Guilda — sala 1/3", run);
        // Clearing room 1 and walking 40 m brings the mini-boss; walking 34 m further after it
        // dies brings the boss.
        Assert.Contains("Mini-chefe: Mestre das Sombras!", KillUntil("Sala limpa!") + Run("/walk 40", "/tick 2"));
        Assert.Contains("Chefe: Chefe da Guilda!", KillUntil("Mini-chefe derrotado!") + Run("/walk 34", "/tick 2"));
        // One second after completion, the closing notice gives 60 s. Walking 6 m then reaches the
        // exit, whose hover names the return.
        Assert.Contains("A instância vai se fechar em 60 s.", KillUntil("Esconderijo da Guilda +1 concluída!") + Run("/tick 1"));
        Assert.Contains("Voltar para onde você estava", Run("/walk 6", "/hover"));
        Run("/interact", "/tick 3");
        // Taking the exit puts the player back within 5 m of the ground gate.
        Assert.True(Vector3.Distance(Play.Player.transform.position, Gate("guild")) < 5f);
    }

    [Fact]
    public void E13_TheRiftGivesAMedalByTimeAndHasItsOwnCooldown()
    {
        Fresh("meadows", rift: true);
        // RiftMinutes is a shared config value set before the hover, which then shows four waves
        // plus the MVP in 15:00.
        RoConfig.RiftMinutes.Value = 15f;
        Assert.Contains("4 ondas + MVP em 15:00", Run("/hover"));
        string run = Run("/interact") + KillUntil("Novo recorde da Fenda");
        // A clear well inside 15 minutes earns gold. The rift's own cooldown then reads about 29
        // minutes left.
        Assert.Contains("medalha de Ouro!", run);
        Assert.Contains("Disponível em 29:", Run("/interact"));
        Fresh("meadows", rift: true);
        RoConfig.RiftMinutes.Value = 1f;
        // With RiftMinutes at 1, the output 50 s after the start carries "2:00 para limpar". Kills
        // with half-second ticks then end the rift with silver.
        Assert.Contains("2:00 para limpar", Run("/interact", "/tick 50"));
        Assert.Contains("medalha de Prata!", KillUntil("Fenda fechada", 80, "/tick 0.5"));
    }

    [Fact]
    public void E14_TheChoiceWindowOpensOnlyNearAndForAKnownSet()
    {
        NewChar();
        Run("/tick 61");   // any window left open by an earlier run takes its first piece and closes
        var here = Play.Player.transform.position;
        string set = Dungeons.Get("meadows").SetId;
        // A valid set sent from 100 m away is ignored, and so is an unknown set at the player's
        // own spot; neither opens the window.
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, "RO_RewardChoice", here + Vector3.right * 100f, set + "|Longe");
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, "RO_RewardChoice", here, "Nenhum|Falso");
        Assert.DoesNotContain("escolha 1 peça", Run("/screen"));
        // The payload is set and title separated by '|'; the title shows in bold in the window.
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, "RO_RewardChoice", here, set + "|Perto");
        Assert.Contains("<b>Perto</b> — escolha 1 peça", Run("/screen"));
        Assert.Contains("Você escolheu: Jaqueta do Aventureiro", Run("/click Jaqueta do Aventureiro", "/tick 1"));
    }

    [Fact]
    public void E15_RecordsUnlockTheNextLevelAndIgnoreBadPayloads()
    {
        NewChar();
        var here = Play.Player.transform.position;
        var d = Dungeons.Get("meadows");
        string Rec(Vector3 at, string data) => Capture(() => ZRoutedRpc.instance.InvokeRoutedRPC(0L, DungeonSystem.RecordRpc, at, data));
        // The payload has no trailing '|', and the second one comes from 100 m away; both leave
        // the unlocked level at 0.
        Rec(here, "dg|meadows|3|100.0|A");
        Rec(here + Vector3.right * 100f, "dg|meadows|3|100.0|A|");
        Assert.Equal(0, DungeonSystem.Unlocked(d));
        // 100.0 seconds shows as 1:40 (1 minute and 40 seconds), and a record at +3 unlocks up to
        // +4.
        Assert.Contains("Novo recorde do grupo: +3 em 1:40", Rec(here, "dg|meadows|3|100.0|A|"));
        // A lower level is not a record and does not lower the unlock, which stays at 4.
        Assert.DoesNotContain("Novo recorde", Rec(here, "dg|meadows|1|50.0|B|"));
        Assert.Equal(4, DungeonSystem.Unlocked(d));
        // The same level in 90 seconds beats 100 and replaces the record, now shown as 1:30 with
        // its name C.
        Rec(here, "dg|meadows|3|90.0|C|");
        Assert.Equal("+3 em 1:30 — C", DungeonSystem.DescribeRecord(d));
        // A tower payload for floor 13 saves checkpoint 10, just as clearing floor 5 saved 5 in
        // E9.
        Assert.Contains("Checkpoint da torre: andar 10", Rec(here, "tw|tower|13|10.0|A|"));
    }

    [Fact]
    public void E16_TheCooldownIsConfiguredPerDungeonAndSharedOnlyNearTheGate()
    {
        NewChar();
        var m = Dungeons.Get("meadows");
        // Entries are split on commas and read as key=value: meadows gives 5, " Rift = 2" with
        // spaces and a capital gives the rift 2, and junk and tower=x are skipped.
        RoConfig.DungeonCooldowns.Value = "meadows=5, Rift = 2,junk,tower=x";
        Assert.Equal(5f, DungeonSystem.CooldownMinutes(m, false));
        Assert.Equal(2f, DungeonSystem.CooldownMinutes(m, true));
        // Dungeons absent from the string keep their own defaults: 60 minutes for blackforest, 120
        // for raid.
        Assert.Equal(60f, DungeonSystem.CooldownMinutes(Dungeons.Get("blackforest"), false));
        Assert.Equal(120f, DungeonSystem.CooldownMinutes(Dungeons.Get("raid"), false));
        var here = Play.Player.transform.position;
        // A cooldown sent from 50 m away does not apply here.
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, DungeonSystem.CooldownRpc, "meadows", here + Vector3.right * 50f);
        Assert.Equal(0, DungeonSystem.CooldownLeft(m));
        // The "rift:" prefix targets the rift cooldown alone. Its 2 minutes come back as 119 or
        // 120 seconds left, while the gate's cooldown stays 0.
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, DungeonSystem.CooldownRpc, "rift:meadows", here);
        Assert.InRange(DungeonSystem.CooldownLeft(m, true), 119, 120);
        Assert.Equal(0, DungeonSystem.CooldownLeft(m));
    }

    [Fact]
    public void E17_E18_OdinsHallCostsHundredZenyAndItsExitGoesBack()
    {
        Fresh("meadows");
        // After the tower gate is visited, ro_addzeny -99999999 brings zeny down to 0 and
        // ro_addzeny 50 adds 50, before the shop's panel opens.
        Run(Goto(Gate("tower") + Vector3.right), "/tick 2", "/goto 100 100", "/spawn RO_KafraShop", "ro_addzeny -99999999", "ro_addzeny 50", "/interact");
        // At 50 zeny the hall's price of 100 is refused and nothing is charged.
        Assert.DoesNotContain("Salão de Odin: escolha", Run("/click Ir ao Salão", "/tick 1"));
        Assert.Equal(50L, RoPlayer.Data.Zeny);
        Run("ro_addzeny 50", "/interact", "/interact");   // closes the panel built at 50z and opens it anew
        // With 100 zeny, going to the hall charges all of it, leaving 0.
        Assert.Contains("Salão de Odin: escolha um portal.", Run("/click Ir ao Salão", "/tick 1"));
        Assert.Equal(0L, RoPlayer.Data.Zeny);
        Assert.Contains("Torre sem Fim", Run("/hover"));
        Run("/interact", "/tick 1");
        // The tower portal in the hall lands the player within 10 m of the tower gate.
        Assert.True(Vector3.Distance(Play.Player.transform.position, Gate("tower")) < 10f);
        Run("/goto 100 100", "ro_addzeny 100", "/interact", "/click Ir ao Salão", "/tick 1", "/walk -6");
        Assert.Contains("Portal de saída", Run("/hover"));
        Run("/interact", "/tick 2");
        // The exit portal 6 m back returns the player to within 1 m of (100, 100) horizontally and
        // below height 200, out of the hall.
        Assert.True(Vector3.Distance(Play.Player.transform.position, new Vector3(100f, Play.Player.transform.position.y, 100f)) < 1f);
        Assert.True(Play.Player.transform.position.y < 200f);
    }

    [Fact]
    public void E19_TheStartWarnsWhenFarUnderTheRecommendedLevelButNeverForTheTower()
    {
        Fresh("tower");
        // Even for a level 1 character, starting the tower gives no warning.
        Assert.DoesNotContain("Cuidado", Run("/interact"));
        Leave();
        Fresh("glacial", boss: 3);
        // For glacial the warning names the recommended level 50 and the player's level 1.
        Assert.Contains("Cuidado: Abismo Glacial é recomendada para nível 50 (você está no 1).", Run("/interact"));
        Leave();
    }
}
