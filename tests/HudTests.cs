// HUDs, map and quality of life, and the party's local part, played through the example's boot.
using System.Linq;
using RagnarokValheim;
using RagnarokValheim.Core;
using UnityEngine;
using Xunit;

public class HudTests : System.IDisposable
{
    public void Dispose() => JournalTests.Clean();

    static ZDO Zdo => MonsterMods.Zdo(Play.Player);

    [Fact]
    public void RefineGlowLightsAWeaponFromPlusSeven()
    {
        Play.NewCharacter();
        Light Glow() => Play.Player.GetComponentsInChildren<Light>(false).FirstOrDefault();
        Play.Lines("/give SwordBronze", "/equip SwordBronze", "ro_refine 6", "/tick 2");
        Assert.Equal(6, Zdo.GetInt(RefineGlow.ZdoKey));
        Assert.Null(Glow());
        Play.Lines("ro_refine 7", "/tick 2");
        Assert.Equal(7, Zdo.GetInt(RefineGlow.ZdoKey));
        var blue = Glow().color;
        Play.Lines("ro_refine 10", "/tick 2");
        Assert.NotEqual(blue, Glow().color);
    }

    [Fact]
    public void SkillBarTrackerAndPartyDataShowAndHideWithTheGameHud()
    {
        Play.NewCharacter();
        string hud = Play.Lines("ro_addexp 5", "/tick 3", "/screen");
        Assert.Contains("Aprendiz     Base 1     Classe 1", hud);
        Assert.Contains("50.0%", hud);
        Assert.Contains("Jornada — Campos: Chegue ao nível de base 15 1/15", hud);
        // the party HUD's local part: what this player publishes for the others' rows
        Assert.Equal("Novice", Zdo.GetString("ro_job", ""));
        Assert.Equal(1, Zdo.GetInt("ro_bl", 0));
        Assert.Equal(Play.Player.GetMaxHealth(), Zdo.GetFloat("ro_hpmax", -1f), 0);
        Assert.Contains("Agora: nenhum aliado por perto", Play.Lines("/inventory", "/click Ragnarok", "/click Coleções", "/click Grupo", "/screen"));
        try
        {
            Hud.instance.m_userHidden = true;
            Assert.DoesNotContain("Aprendiz     Base", Play.Lines("/tick 1", "/screen"));
        }
        finally { Hud.instance.m_userHidden = false; }
    }

    [Fact]
    public void LargeMapShowsCoordinatesAndEnemiesGetMapPins()
    {
        Play.NewCharacter();
        Assert.DoesNotContain("Você: X", Play.Lines("/screen"));
        Play.Lines("/goto 120 -40");
        string map = Play.Lines("/map", "/screen", "/map");
        Assert.Contains("Você: X 120   Z -40", map);
        Assert.Contains("X 120   Z -40", map.Replace("Você: X 120   Z -40", ""));
        Play.Lines("/spawn Greydwarf", "/tick 1");
        bool Greydwarf(Minimap.PinData p) => p.m_type == Minimap.PinType.Icon3 && p.m_icon != null && p.m_icon.name == "TrophyGreydwarf"
            && Vector3.Distance(p.m_pos, Play.Player.transform.position) < 10f;
        Assert.Contains(Minimap.instance.GetPins(), Greydwarf);
        Play.Lines("/relog", "/goto 120 -40", "/tick 1");
        Assert.Single(Minimap.instance.GetPins(), Greydwarf);
        Play.Lines("/kill", "/tick 1");
        Assert.DoesNotContain(Minimap.instance.GetPins(), Greydwarf);
        Play.Lines("/goto 0 0");
    }

    [Fact]
    public void LightKeyTogglesTheLightButNotWithTheInventoryOpen()
    {
        Play.NewCharacter();
        Assert.Contains("Luz ligada", Play.Lines("/key L", "/tick 1"));
        Assert.True(Zdo.GetBool("ro_light"));
        Assert.DoesNotContain("Luz", Play.Lines("/inventory", "/key L", "/inventory"));
        Assert.True(Zdo.GetBool("ro_light"));
        Assert.Contains("Luz desligada", Play.Lines("/key L", "/tick 1"));
    }

    [Fact]
    public void HarvestGoesStraightIntoTheInventory()
    {
        Play.NewCharacter();
        Play.Lines("/spawn RaspberryBush", "/interact", "/tick 1");
        Assert.Equal(1, WorldDrops.Count(Play.Player, "Raspberry"));
        Assert.DoesNotContain(GameObject.FindObjectsOfType<ItemDrop>(), d => d.name.StartsWith("Raspberry"));
        RoConfig.HarvestToInventory.Value = false;
        Play.Lines("/spawn RaspberryBush", "/interact", "/tick 5");
        Assert.Equal(1, WorldDrops.Count(Play.Player, "Raspberry"));
    }

    [Fact]
    public void MarkerPingsWhatTheCameraAimsAtButNotTheSky()
    {
        Play.NewCharacter();
        try
        {
            Assert.Contains("Jogador marcou: Aqui!", Play.Lines("/look -30", "/key Mouse2"));
            Assert.Contains("Jogador @ 0 -1", Play.Lines("/pins")); // the ground point, half a metre behind the player
            Assert.Contains("Jogador marcou: Alvo:", Play.Lines("/tick 2", "/spawn Greydwarf", "/look -12", "/key Mouse2"));
            Assert.DoesNotContain("marcou", Play.Lines("/tick 2", "/look 30", "/key Mouse2"));
            Assert.DoesNotContain("marcou", Play.Lines("/tick 2", "/look -12", "/inventory", "/key Mouse2", "/inventory"));
        }
        finally { Play.Lines("/look 0"); }
    }

    [Fact]
    public void RewardWindowLetsThePlayerPickOnePieceAfterADungeon()
    {
        Play.NewCharacter();
        try
        {
            string run = Play.Lines("/tick 3", "ro_dgtp meadows", "/tick 2", "/interact");
            for (int i = 0; i < 60 && !run.Contains("Covil dos Javalis concluída!"); i++) run += Play.Lines("/kill", "/tick 1");
            Assert.Contains("escolha 1 peça do conjunto", run + Play.Lines("/screen"));
            Assert.Contains("Você escolheu: Calças do Aventureiro", Play.Lines("/click Calças do Aventureiro (nova)", "/tick 1"));
            Assert.Contains(Play.Player.GetInventory().GetAllItems(), it => it.m_shared.m_name == "Calças do Aventureiro");
        }
        finally { Play.Lines("ro_dgreset", "/goto 0 0"); }
    }

    [Fact]
    public void KillRewardReachesOnlyPlayersWithinShareRange()
    {
        Play.NewCharacter();
        float range = RoConfig.ShareRange.Value;
        RoConfig.ShareRange.Value = 1f;
        Assert.DoesNotContain("EXP", Play.Lines("/spawn Boar", "/kill"));
        Assert.Equal(0, RoPlayer.Data.BaseExp);
        RoConfig.ShareRange.Value = range;
        Assert.Contains("+10 EXP", Play.Lines("/spawn Boar", "/kill"));
    }

    [Fact]
    public void SkillBarShowsTheCooldownOfABoundSkill()
    {
        Play.NewCharacter();
        Play.Lines("ro_setlevel 20 10", "/inventory", "/click Ragnarok", "/click Habilidades", "/click Habilidades Básicas > +",
            "/click Primeiros Socorros > +", "/click Primeiros Socorros > 1", "/click X", "/inventory", "/hurt 10");
        Assert.Contains("SP insuficiente", Play.Lines("/key LeftAlt+Alpha1"));
        Assert.Contains("  3.0\n", Play.Lines("/tick 60", "/key LeftAlt+Alpha1", "/screen"));
        Assert.DoesNotContain("  3.0\n", Play.Lines("/tick 4", "/screen"));
        // leaving the world and entering again destroys the canvas: the bar is built anew
        Object.Destroy(Jotunn.Managers.GUIManager.CustomGUIFront);
        Assert.Contains("  [Raspberry]\n", Play.Lines("/tick 1", "/screen"));
    }
}
