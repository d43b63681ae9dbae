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

public class SkillTests : System.IDisposable
{
    /// <summary>Each test leaves a fresh Novice behind, as the boot gives.</summary>
    public void Dispose() { Closed(); Play.NewCharacter(); }

    /// <summary>A fresh character of that class and levels, with the given skills, full SP and nothing on cooldown.</summary>
    static Player Hero(string job, params string[] skills)
    {
        var p = Play.NewCharacter();
        Play.Lines("ro_setjob " + job, "ro_setlevel 60 40", "/tick 2.5");
        foreach (var s in skills) RoPlayer.Data.Skills[s.Split(':')[0]] = int.Parse(s.Split(':')[1]);
        RoPlayer.Recalculate();
        Play.Lines("/tick 0.1");
        p.AddEitr(1000f);
        return p;
    }

    /// <summary>Opens the inventory on the panel's Habilidades page and plays the lines there.</summary>
    static string Panel(params string[] lines)
    {
        if (!InventoryGui.IsVisible()) Play.Lines("/inventory");
        if (!UiHost.Click("Habilidades")) Play.Lines("/click Ragnarok", "/click Habilidades");
        return Play.Lines(lines);
    }

    static void Closed() { if (InventoryGui.IsVisible()) Play.Lines("/inventory"); }

    [Fact]
    public void B1_PlusRaisesASkillAndMagnumBreakWaitsForBash5()
    {
        Hero("Swordman");
        int free = SkillSystem.FreePoints();
        string s = Panel("/click Golpe Fulminante > +", "/click Impacto Explosivo > +", "/tip Impacto Explosivo");
        Closed();
        Assert.Equal(1, SkillSystem.Level("Bash"));
        Assert.Equal(free - 1, SkillSystem.FreePoints());
        Assert.Contains("Botão desativado", s);
        Assert.Contains("Requer Golpe Fulminante nv. 5.", s);
        Assert.Equal(0, SkillSystem.Level("MagnumBreak"));
    }

    [Fact]
    public void LearnRefusesOtherClassesMaxLevelAndPointsOfALaterTier()
    {
        Hero("Swordman");
        Assert.Equal("Habilidade de outra classe.", SkillSystem.CanLearn(SkillDefs.Get("Heal")));
        Assert.Equal("Nível máximo.", SkillSystem.CanLearn(SkillDefs.Get("FirstAid")));
        // Points earned as a Novice pay for Novice skills, never for a later class's.
        RoPlayer.Data.TierPoints = new[] { 3, 0, 0, 0 };
        Assert.StartsWith("Os pontos livres são de uma classe anterior", SkillSystem.CanLearn(SkillDefs.Get("Bash")));
        Assert.Null(SkillSystem.CanLearn(SkillDefs.Get("BasicSkill")));
        RoPlayer.Data.TierPoints = new[] { 0, 0, 0, 0 };
        Assert.Equal("Sem pontos de habilidade.", SkillSystem.CanLearn(SkillDefs.Get("Bash")));
        Assert.False(SkillSystem.Learn(SkillDefs.Get("Bash")));
    }

    [Fact]
    public void B2_FreeResetGivesThePointsBackAndClearsTheHotbar()
    {
        Hero("Swordman");
        int free = SkillSystem.FreePoints();
        Panel("/click Golpe Fulminante > +", "/click Golpe Fulminante > +", "/click Golpe Fulminante > 3", "/click Redefinir habilidades (grátis)");
        Closed();
        Assert.Equal(free, SkillSystem.FreePoints());
        Assert.DoesNotContain(RoPlayer.Data.Skills, kv => kv.Value > 0);
        Assert.All(RoPlayer.Data.Hotbar, Assert.Null);
    }

    [Fact]
    public void B3_ABoundSkillShowsOnTheHudAndThePageSwitches()
    {
        Hero("Swordman", "Bash:1", "Provoke:1");
        try
        {
            Panel("/click Golpe Fulminante > 1", "/click Provocar > 2", "/click Golpe Fulminante > 2");
            Assert.Equal(new string[] { null, "Bash" }, RoPlayer.Data.Hotbar.Take(2));
            Assert.Contains("Barra de habilidades: página 2/2", Panel("/click Trocar página"));
            Closed();
            Assert.DoesNotContain("[MaceBronze]", Play.Lines("/tick 0.3", "/screen"));
            Assert.Contains("página 1/2", Play.Lines("/key LeftAlt+Alpha0"));
            Assert.Contains("[MaceBronze]", Play.Lines("/tick 0.3", "/screen"));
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
        try
        {
            Panel("/click 2: > Mudar", "/key LeftControl+Alpha9");   // inside the 0.25 s guard: ignored
            string s = Play.Lines("/tick 0.3", "/key LeftControl+Alpha9", "/click 3: > Mudar", "/tick 0.3", "/key Mouse0", "/key LeftShift", "/key LeftControl+Alpha9");
            Assert.Contains("Espaço 2 da barra: C+9", s);
            Assert.Contains("Espaço 3 da barra: C+9", s);
            Assert.Equal(new KeyboardShortcut(KeyCode.None), RoConfig.SkillKeys[1].Value);
            Panel("/click 4: > Mudar", "/tick 0.3", "/key Escape", "/key Alpha7");
            Assert.Equal(new KeyboardShortcut(KeyCode.Alpha4, KeyCode.LeftAlt), RoConfig.SkillKeys[3].Value);
            Assert.Contains("4: A+4", Panel("/screen"));
            Panel("/click Teclas padrão (Alt+1…8)");
            Assert.Equal(new KeyboardShortcut(KeyCode.Alpha3, KeyCode.LeftAlt), RoConfig.SkillKeys[2].Value);
        }
        finally
        {
            RoHud.CaptureSlot = -1;
            for (int i = 0; i < 8; i++) RoConfig.SkillKeys[i].Value = new KeyboardShortcut(KeyCode.Alpha1 + i, KeyCode.LeftAlt);
            Closed();
        }
    }
}
