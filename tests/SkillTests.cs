// Skills (issue 10, jobs B1-B14): learned in the panel, put on the hotbar and used with its keys.
using System.Linq;
using BepInEx.Configuration;
using RagnarokValheim;
using RagnarokValheim.Core;
using RagnarokValheim.Data;
using RagnarokValheim.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit makes a new instance for every test and calls Dispose after it. Each fact therefore starts
/// with the inventory closed and a fresh character. Tests that change other static state, such as
/// the hotbar page, key bindings or the last death time, put it back in their own finally blocks.
/// </summary>
public class SkillTests : System.IDisposable
{
    /// <summary>Each test leaves a fresh Novice behind, as the boot gives.</summary>
    public void Dispose()
    {
        // The inventory is closed before the new character is made. The next test's Panel call
        // then opens it from a known closed state instead of toggling it shut.
        Closed();
        Play.NewCharacter();
    }

    /// <summary>Spawns the creature 3 m in front of the player and returns it.</summary>
    static Character Spawn(string prefab)
    {
        Play.Lines("/spawn " + prefab);
        // The last non-player character in the list is returned as the one just spawned, so an
        // older creature earlier in the list is passed over.
        return Character.GetAllCharacters().Last(c => !c.IsPlayer());
    }

    /// <summary>A fresh character of that class at base 60, with the given skills, full HP and SP.</summary>
    static Player Hero(string job, params string[] skills)
    {
        var p = Play.NewCharacter();
        // The 2.5 s tick lets the class and level commands take effect before skill levels are
        // written.
        Play.Lines("ro_setjob " + job, "ro_setlevel 60 40", "/tick 2.5");
        // Each skill is given as Name:level; for example, "Bash:6" sets key Bash to 6. The levels
        // are written straight into the data, so Learn's class and point checks are not run. An
        // entry without a colon throws on the index.
        foreach (var s in skills) RoPlayer.Data.Skills[s.Split(':')[0]] = int.Parse(s.Split(':')[1]);
        // Derived values are recalculated after the direct writes, and the short tick lets the
        // player update before HP and SP are filled.
        RoPlayer.Recalculate();
        Play.Lines("/tick 0.1");
        p.AddEitr(1000f);
        p.Heal(1000f, false);
        // Bindings are reset because B4 rebinds keys and every test presses LeftAlt plus a digit.
        DefaultKeys();
        return p;
    }

    static void DefaultKeys()
    {
        // Clears any pending key capture, so a capture left open cannot take the next key a test
        // presses.
        RoHud.CaptureSlot = -1;
        // KeyCode.Alpha1 + i walks the digit codes: slot 0 gets Alt+1 and slot 7 gets Alt+8. These
        // are the defaults the 'Teclas padrão (Alt+1…8)' button restores.
        for (int i = 0; i < 8; i++) RoConfig.SkillKeys[i].Value = new KeyboardShortcut(KeyCode.Alpha1 + i, KeyCode.LeftAlt);
    }

    /// <summary>Opens the inventory on the panel's Habilidades page and plays the lines there.</summary>
    static string Panel(params string[] lines)
    {
        // The /inventory line toggles, so it is sent only when the inventory is hidden; sending it
        // while shown would close it.
        if (!InventoryGui.IsVisible()) Play.Lines("/inventory");
        // When the Habilidades tab cannot be clicked yet, the Ragnarok panel is opened first and
        // then the tab.
        if (!UiHost.Click("Habilidades")) Play.Lines("/click Ragnarok", "/click Habilidades");
        return Play.Lines(lines);
    }

    /// <summary>
    /// Uses the same toggle, sent only while visible, so calling it twice does no harm.
    /// </summary>
    static void Closed() { if (InventoryGui.IsVisible()) Play.Lines("/inventory"); }

    [Fact]
    public void B1_PlusRaisesASkillAndMagnumBreakWaitsForBash5()
    {
        Hero("Swordman");
        int free = SkillSystem.FreePoints();
        // The part after '>' picks a button inside the row named before it. The asserts tie Golpe
        // Fulminante to Bash and Impacto Explosivo to MagnumBreak.
        string s = Panel("/click Golpe Fulminante > +", "/click Impacto Explosivo > +", "/tip Impacto Explosivo");
        Closed();
        Assert.Equal(1, SkillSystem.Level("Bash"));
        Assert.Equal(free - 1, SkillSystem.FreePoints());
        // After one click Bash is only at level 1, so Magnum Break's + stays disabled and its
        // tooltip names the Bash 5 requirement.
        Assert.Contains("Botão desativado", s);
        Assert.Contains("Requer Golpe Fulminante nv. 5.", s);
        Assert.Equal(0, SkillSystem.Level("MagnumBreak"));
    }

    [Fact]
    public void LearnRefusesOtherClassesMaxLevelAndPointsOfALaterTier()
    {
        Hero("Swordman");
        // CanLearn returns a reason when learning is refused and null when it is allowed. A
        // Swordman asking for Heal gets the other-class reason, and FirstAid is already at its
        // maximum on this character.
        Assert.Equal("Habilidade de outra classe.", SkillSystem.CanLearn(SkillDefs.Get("Heal")));
        Assert.Equal("Nível máximo.", SkillSystem.CanLearn(SkillDefs.Get("FirstAid")));
        // Points earned as a Novice pay for Novice skills, never for a later class's.
        RoPlayer.Data.TierPoints = new[] { 3, 0, 0, 0 };
        Assert.StartsWith("Os pontos livres são de uma classe anterior", SkillSystem.CanLearn(SkillDefs.Get("Bash")));
        Assert.Null(SkillSystem.CanLearn(SkillDefs.Get("BasicSkill")));
        // With every entry at zero, the reason becomes the plain no-points message, and Learn
        // returns false.
        RoPlayer.Data.TierPoints = new[] { 0, 0, 0, 0 };
        Assert.Equal("Sem pontos de habilidade.", SkillSystem.CanLearn(SkillDefs.Get("Bash")));
        Assert.False(SkillSystem.Learn(SkillDefs.Get("Bash")));
    }

    [Fact]
    public void B2_FreeResetGivesThePointsBackAndClearsTheHotbar()
    {
        Hero("Swordman");
        int free = SkillSystem.FreePoints();
        // Bash is raised twice and bound to hotbar button 3 before the free reset. The reset is
        // therefore checked against both spent points and a filled slot.
        Panel("/click Golpe Fulminante > +", "/click Golpe Fulminante > +", "/click Golpe Fulminante > 3", "/click Redefinir habilidades (grátis)");
        Closed();
        // The free reset returns exactly the points spent, zeroes every level and empties every
        // slot.
        Assert.Equal(free, SkillSystem.FreePoints());
        Assert.DoesNotContain(RoPlayer.Data.Skills, kv => kv.Value > 0);
        Assert.All(RoPlayer.Data.Hotbar, Assert.Null);
    }

    [Fact]
    public void B3_ABoundSkillShowsOnTheHudAndThePageSwitches()
    {
        Hero("Swordman", "Bash:1", "Provoke:1");
        // Page is static, so the finally returns it to page 0 for later tests.
        try
        {
            // Button n binds index n-1. Bash goes to 0, Provoke to 1, then Bash to 1. The assert
            // shows this overwrites Provoke and also clears index 0, so a skill is bound in one
            // slot at a time.
            Panel("/click Golpe Fulminante > 1", "/click Provocar > 2", "/click Golpe Fulminante > 2");
            Assert.Equal(new string[] { null, "Bash" }, RoPlayer.Data.Hotbar.Take(2));
            Assert.Contains("Barra de habilidades: página 2/2", Panel("/click Trocar página"));
            Closed();
            // The [MaceBronze] icon is missing from the screen while page 2 is shown and returns
            // after Alt+0. That icon therefore marks Bash's slot on page 1.
            Assert.DoesNotContain("[MaceBronze]", Play.Lines("/tick 0.3", "/screen"));
            Assert.Contains("página 1/2", Play.Lines("/key LeftAlt+Alpha0"));
            Assert.Contains("[MaceBronze]", Play.Lines("/tick 0.3", "/screen"));
            // Provoke lost its slot to Bash above, so the assert shows that neither index 8 nor -1
            // put it back.
            SkillSystem.Bind(8, "Provoke");
            SkillSystem.Bind(-1, "Provoke");
            Assert.DoesNotContain("Provoke", RoPlayer.Data.Hotbar);
        }
        finally { SkillSystem.Page = 0; }
    }

    [Fact]
    public void B4_MudarThenAKeyRebindsASlotEscCancelsAndDefaultsComeBack()
    {
        Hero("Swordman");
        // Other tests press the Alt+digit keys, so the finally restores the default bindings
        // whatever fails here.
        try
        {
            // Mudar on row '2:' starts capturing a new key for slot 2.
            Panel("/click 2: > Mudar", "/key LeftControl+Alpha9");   // inside the 0.25 s guard: ignored
            // After the guard, Ctrl+9 is taken for slot 2. Slot 3's capture ignores the mouse
            // button and the lone Shift, then takes Ctrl+9 too. Giving slot 3 a key that slot 2
            // already holds leaves slot 2 (SkillKeys[1]) unbound.
            string s = Play.Lines("/tick 0.3", "/key LeftControl+Alpha9", "/click 3: > Mudar", "/tick 0.3", "/key Mouse0", "/key LeftShift", "/key LeftControl+Alpha9");
            Assert.Contains("Espaço 2 da barra: C+9", s);
            Assert.Contains("Espaço 3 da barra: C+9", s);
            Assert.Equal(new KeyboardShortcut(KeyCode.None), RoConfig.SkillKeys[1].Value);
            // Escape cancels slot 4's capture, so the following Alpha7 is not taken and
            // SkillKeys[3] keeps Alt+4.
            Panel("/click 4: > Mudar", "/tick 0.3", "/key Escape", "/key Alpha7");
            Assert.Equal(new KeyboardShortcut(KeyCode.Alpha4, KeyCode.LeftAlt), RoConfig.SkillKeys[3].Value);
            Assert.Contains("4: A+4", Panel("/screen"));
            Panel("/click Teclas padrão (Alt+1…8)");
            Assert.Equal(new KeyboardShortcut(KeyCode.Alpha3, KeyCode.LeftAlt), RoConfig.SkillKeys[2].Value);
        }
        finally { DefaultKeys(); }
    }

    [Fact]
    public void B5_TheSlotKeyStrikesSpendsSpStartsTheCooldownAndWantsSp()
    {
        var p = Hero("Swordman", "Bash:6");
        SkillSystem.Bind(0, "Bash");
        // Seeding Unity's Random makes the damage rolls repeat from run to run.
        Random.InitState(1);
        var troll = Spawn("Troll");
        // A plain hit is landed first to measure ordinary damage.
        Play.Lines("/hit", "/tick 1.5");
        float plain = troll.GetMaxHealth() - troll.GetHealth(), sp = p.GetEitr();
        Assert.Contains("[Normal]", Play.Lines("/key LeftAlt+Alpha1"));
        // Bash 6 must deal 180–200 % of the plain hit. With a plain hit of 20, the extra damage
        // must fall between 36 and 40.
        Assert.InRange(troll.GetMaxHealth() - troll.GetHealth() - plain, plain * 1.8f, plain * 2f);
        Assert.Equal(SkillSystem.SpCost(SkillDefs.Get("Bash"), 6), sp - p.GetEitr(), 0.5f);
        Assert.True(SkillSystem.CooldownLeft("Bash") > 0f);
        Assert.Empty(p.GetInventory().GetEquippedItems());   // Alt+1 left the game's own hotbar alone
        float hp = troll.GetHealth();
        // The second press happens between two /inventory toggles, so it is made while the
        // inventory is open.
        Play.Lines("/tick 1.5", "/inventory", "/key LeftAlt+Alpha1", "/inventory");
        Assert.Equal(hp, troll.GetHealth());   // hotkeys wait while the inventory is open
        // Spending the whole current SP leaves none, so the next press reports insufficient SP.
        p.UseEitr(p.GetEitr());
        Assert.Contains("SP insuficiente", Play.Lines("/tick 1.5", "/key LeftAlt+Alpha1"));
    }

    [Fact]
    public void UseNeedsTheSkillAndGemSpellsCastFirstAndAreDelayedByHits()
    {
        var p = Hero("Wizard", "LightningBolt:1", "JupitelThunder:1");
        // Binding a skill that was never learned is allowed; the refusal comes only on the key
        // press.
        SkillSystem.Bind(0, "Bash");
        Assert.Contains("Você ainda não aprendeu Golpe Fulminante.", Play.Lines("/key LeftAlt+Alpha1"));
        SkillSystem.Bind(0, "JupitelThunder");
        var troll = Spawn("Troll");
        float sp = p.GetEitr();
        // Jupitel Thunder starts a cast instead of striking at once. The HUD shows its bar, and
        // CastEnd holds the time the cast finishes.
        Play.Lines("/tick 0.5", "/key LeftAlt+Alpha1");
        Assert.Contains("Trovão de Júpiter  |", Play.Lines("/screen"));
        float end = SkillSystem.CastEnd;
        // One point of damage pushes CastEnd back 0.3 s. SP is still within 1 of its start because
        // it is paid when the cast completes.
        Play.Lines("/hurt 1");
        Assert.Equal(end + 0.3f, SkillSystem.CastEnd, 0.01f);
        Assert.True(p.GetEitr() >= sp - 1f);
        // After 2 s the cast is over: Casting is null, more than 20 SP are gone and the troll is
        // hurt.
        Play.Lines("/tick 2");
        Assert.Null(SkillSystem.Casting);
        Assert.True(p.GetEitr() < sp - 20f);
        Assert.True(troll.GetHealth() < troll.GetMaxHealth());
    }

    [Fact]
    public void B6_ABuffShowsItsIconAndAWeakerCastDoesNotReplaceIt()
    {
        Hero("Swordman", "Provoke:5", "Endure:3");
        SkillSystem.Bind(0, "Endure");
        Play.Lines("/tick 11", "/key LeftAlt+Alpha1", "/tick 1");
        // Endure 3 shows an 18 s timer on the HUD.
        Assert.Contains("[ShieldWood] Vigor Inabalável 18 s", Play.Lines("/screen"));
        // another player's weaker Endure arrives by RPC
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, SkillSystem.BuffRpc, "Endure", 1);
        // The level-1 Endure arriving by RPC leaves the level at 3 and the timer within 17–18 s.
        Assert.Equal(3, SkillSystem.BuffLevel("Endure"));
        Assert.InRange(SkillSystem.BuffRemaining("Endure"), 17f, 18f);
    }

    [Fact]
    public void B7_HealAndFirstAidHealThePlayer()
    {
        var p = Hero("Acolyte", "Heal:2");
        SkillSystem.Bind(0, "Heal");
        SkillSystem.Bind(1, "FirstAid");
        // The heal journal counter is read first so that its growth after the cast can be checked.
        long journal = Journal.Get("heal");
        Play.Lines("/tick 2", "/hurt 60");
        float hp = p.GetHealth();
        Play.Lines("/key LeftAlt+Alpha1");
        var st = RoPlayer.Stats;
        // Expected heal is (60 + Int) / 8 × 20 × 0.15 × HealMult. For example, with Int 4 and
        // HealMult 1: 64 / 8 = 8, × 20 = 160, × 0.15 = 24 HP, checked within 1.
        Assert.Equal((60 + st.Int) / 8f * 20f * 0.15f * st.HealMult, p.GetHealth() - hp, 1f);
        Assert.True(Journal.Get("heal") > journal);
        Play.Lines("/tick 0.5");
        hp = p.GetHealth();
        Play.Lines("/key LeftAlt+Alpha2");
        // First Aid restores a flat 12 HP, the same amount B12's auto heal expects.
        Assert.Equal(12f, p.GetHealth() - hp, 1f);
    }

    [Fact]
    public void B8_ProvokeAndLexAeternaMarkTheCreatureInFront()
    {
        Hero("Priest", "Provoke:1", "LexAeterna:1");
        SkillSystem.Bind(0, "Provoke");
        // With no creature spawned, the press fails; the troll spawned 3 m ahead is then taken as
        // the target.
        Assert.Contains("Nenhum alvo à frente.", Play.Lines("/key LeftAlt+Alpha1"));
        var troll = Spawn("Troll");
        Assert.Contains("Provocado!", Play.Lines("/tick 1", "/key LeftAlt+Alpha1"));
        Assert.True(SkillSystem.ProvokeBonus(troll) > 0f);
        SkillSystem.Bind(1, "LexAeterna");
        Assert.Contains("Lex Aeterna", Play.Lines("/tick 1", "/key LeftAlt+Alpha2"));
        Assert.True(SkillSystem.HasMarkKind(troll, "Lex Aeterna"));
    }

    [Fact]
    public void StatesFreezeOnceAndHalveOnBosses()
    {
        Hero("Mage");
        var troll = Spawn("Troll");
        // Run captures what States.Apply writes to Console.Out. The tick output is joined to it,
        // so the message may come from either part.
        Assert.Contains("Congelado!", Play.Lines("/tick 0.1") + Run(() => States.Apply(troll, States.Freeze, 3f)));
        // Freeze sets run speed to 0. After 3.2 s the state is gone and speed is no longer 0.
        Assert.Equal(0f, troll.m_runSpeed);
        Play.Lines("/tick 3.2");
        Assert.False(States.Has(troll, States.Freeze));
        Assert.NotEqual(0f, troll.m_runSpeed);
        var boss = Spawn("Eikthyr");
        // A 3 s stun on Eikthyr is already over after 1.7 s, so boss durations are at most half.
        Run(() => States.Apply(boss, States.Stun, 3f));
        Play.Lines("/tick 1.7");
        Assert.False(States.Has(boss, States.Stun));
    }

    /// <summary>
    /// Swaps Console.Out for a StringWriter around the action and restores it in finally, even when
    /// the action throws. It returns all text written.
    /// </summary>
    static string Run(System.Action a) { var old = System.Console.Out; var sw = new System.IO.StringWriter(); System.Console.SetOut(sw); try { a(); } finally { System.Console.SetOut(old); } return sw.ToString(); }

    [Fact]
    public void B9_StealTakesOneDropOncePerCreature()
    {
        var p = Hero("Thief", "Steal:10");
        SkillSystem.Bind(0, "Steal");
        // The seed fixes the steal rolls.
        Random.InitState(3);
        Assert.Contains("Chegue mais perto de um inimigo.", Play.Lines("/key LeftAlt+Alpha1"));
        Spawn("Greydwarf");
        string s = "";
        // A steal can fail, so up to ten tries are made, each 1.1 s apart, stopping at the first
        // success.
        for (int i = 0; i < 10 && !s.Contains("Furtou: "); i++) s = Play.Lines("/tick 1.1", "/key LeftAlt+Alpha1");
        Assert.Contains("Furtou: ", s);
        // The stolen item must be one of the Greydwarf's drops.
        Assert.Contains(p.GetInventory().GetAllItems(), it => new[] { "Resin", "Stone", "GreydwarfEye", "TrophyGreydwarf" }.Contains(it.m_dropPrefab.name));
        // A creature can be robbed only once; the next try reports nothing left.
        Assert.Contains("Não há mais nada para furtar.", Play.Lines("/tick 1.1", "/key LeftAlt+Alpha1"));
    }

    [Fact]
    public void B10_ResurrectionCallsTheRecentlyDeadButSkipsTheCaster()
    {
        Hero("Priest", "Sanctuary:1", "Resurrection:2");
        SkillSystem.Bind(0, "Resurrection");
        // The caster's last death is set to 10 s ago. The cast must leave it unchanged, and the
        // finally moves it far into the past again.
        SkillEffects.LastDeathTime = Time.time - 10f;
        try
        {
            Assert.Contains("Ressuscitar: aliados mortos nos últimos 4 min serão chamados.", Play.Lines("/key LeftAlt+Alpha1"));
            Assert.Equal(Time.time - 10f, SkillEffects.LastDeathTime, 0.5f);
        }
        finally { SkillEffects.LastDeathTime = -9999f; }
    }

    [Fact]
    public void B11_B12_AutoRecastsABuffAndAutoHealsUnderTheThreshold()
    {
        var p = Hero("Swordman", "Provoke:5", "Endure:1");
        // The Auto toggles turn on recasting for Endure and healing with First Aid.
        string s = Panel("/click Vigor Inabalável > Auto", "/click Primeiros Socorros > Auto");
        // Ten '-' clicks stop at the floor of 10. Seven '+' clicks then give 10 + 7 × 5 = 45, so
        // each step is 5.
        for (int i = 0; i < 10; i++) Panel("/click Cura automática > -");
        Assert.Equal(10, RoPlayer.Data.AutoHealThreshold);
        for (int i = 0; i < 7; i++) Panel("/click Cura automática > +");
        Assert.Equal(45, RoPlayer.Data.AutoHealThreshold);
        // While the inventory is open the auto buff waits. Once it is closed, 14 s of ticks cast
        // Endure.
        Play.Lines("/tick 3");
        Assert.Equal(0, SkillSystem.BuffLevel("Endure"));   // waits while the inventory is open
        Closed();
        Play.Lines("/tick 14");
        Assert.InRange(SkillSystem.BuffRemaining("Endure"), 2f, 13f);
        // Losing 70 % of max HP leaves 30 %, below the 45 % threshold, so within 0.5 s First Aid
        // adds its 12 HP.
        Play.Lines("/hurt " + (int)(p.GetMaxHealth() * 0.7f));
        float hp = p.GetHealth();
        Play.Lines("/tick 0.5");
        Assert.Equal(hp + 12f, p.GetHealth(), 1f);
    }

    [Fact]
    public void B13_ARunningSongIsPublishedWithARingAndCounted()
    {
        Hero("Bard", "MusicLessons:3", "Whistle:1");
        SkillSystem.Bind(0, "Whistle");
        long songs = Journal.Get("song");
        // After 2.1 s, Whistle has raised the song counter by one, set the SongAura flag on the
        // player's ZDO and created the RO_SongRing line renderer.
        Play.Lines("/key LeftAlt+Alpha1", "/tick 2.1");
        Assert.Equal(songs + 1, Journal.Get("song"));
        Assert.True(MonsterMods.Zdo(Play.Player).GetBool(SongAura.ZdoKey, false));
        Assert.Contains(GameObject.FindObjectsOfType<LineRenderer>(), r => r.gameObject.name == "RO_SongRing");
    }

    [Fact]
    public void B14_SkillEffectsPlayNearbyOnly()
    {
        Hero("Acolyte", "Heal:1");
        SkillSystem.Bind(0, "Heal");
        // Counts live lights named RO_SkillFx, the skill effect object.
        int Fx() => GameObject.FindObjectsOfType<Light>().Count(l => l.gameObject.name == "RO_SkillFx");
        Play.Lines("/tick 1", "/key LeftAlt+Alpha1");
        // The local Heal plays one effect, which has faded by the next second's tick.
        Assert.Equal(1, Fx());
        Play.Lines("/tick 1");
        var at = Play.Player.transform.position;
        // One effect is sent 100 m away and one at the player with int argument 9. No light
        // appears from either.
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, "RO_SkillFx", at + new Vector3(100f, 0f, 0f), 0, Vector3.forward);
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, "RO_SkillFx", at, 9, Vector3.forward);
        Play.Lines("/tick 0.1");
        Assert.Equal(0, Fx());
    }
}
