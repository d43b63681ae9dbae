// Quests, journal, achievements, titles, album and journey, played through the example's boot.
using System.Linq;
using RagnarokValheim.Core;
using Xunit;

public class JournalTests : System.IDisposable
{
    /// <summary>Each test leaves a new Novice behind it, as the boot gives one.</summary>
    public void Dispose() => Clean();

    /// <summary>Closes the panel, removes what the test left in the world (creatures, drops, bushes, stations) and gives a new Novice.</summary>
    internal static void Clean()
    {
        Shut();
        foreach (var b in UnityEngine.GameObject.FindObjectsOfType<UnityEngine.MonoBehaviour>())
            if ((b is Character && b != Play.Player) || b is ItemDrop || b is Pickable || b is RagnarokValheim.Content.RoStation) ZNetScene.instance.Destroy(b.gameObject);
        Play.NewCharacter();
    }

    /// <summary>Plays the lines and returns what was printed, colour tags stripped.</summary>
    static string P(params string[] lines) => System.Text.RegularExpressions.Regex.Replace(Play.Lines(lines), "<[^>]+>", "");

    static int Count(string prefab) => WorldDrops.Count(Play.Player, prefab);

    /// <summary>Closes the RO panel (its window stays open inside a hidden inventory otherwise) and the inventory.</summary>
    internal static void Shut() { if (!InventoryGui.IsVisible()) Play.Lines("/inventory"); Play.Lines("/click X", "/inventory"); }

    [Fact]
    public void DailyQuestsPayAtTheKafraAndADeliveryNeedsItsItems()
    {
        Play.NewCharacter();
        var quests = Journal.Daily();
        string Button(QuestState q) => "/click " + Journal.Describe(q) + " > " + (q.Type == "deliver" ? "Entregar" : "Concluir");
        Play.Lines("/spawn RO_KafraShop", "/interact");
        Assert.DoesNotContain("Missão concluída", Play.Lines(quests.Select(Button).ToArray()));
        foreach (var q in quests)
        {
            if (q.Type == "deliver") Play.Lines("/give " + q.Target + " " + q.Need);
            else if (q.Type == "kill") while (Journal.Progress(q) < q.Need) Play.Lines("/spawn " + q.Target, "/kill");
            else Journal.Add(q.Type == "elite" ? "elite" : "dg", q.Need);
        }
        Play.Lines("/tick 1", "/click X", "/interact");
        string paid = Play.Lines(quests.Select(Button).ToArray());
        Assert.Equal(2, paid.Split("Missão concluída!").Length - 1);
        Assert.Contains("Todas as missões do dia concluídas! Bônus da Kafra recebido.", paid);
        Assert.Equal(0, Count(quests.First(q => q.Type == "deliver").Target));
        Assert.Equal(2, Count("RO_BlueGem"));
        Assert.Equal(3, Count("RO_Oridecon") + Count("RO_Elunium"));
        Assert.Equal(3, Journal.Get("quest"));
        Assert.DoesNotContain("Missão concluída", Play.Lines("/click X", "/interact", Button(quests[0])));
    }

    [Fact]
    public void ClassQuestFinishesOnlyAtItsNeed()
    {
        Play.NewCharacter();
        Play.Lines("/inventory", "/click Ragnarok", "/click Status");
        Assert.Contains("Missão de classe (etapa 1/1): Derrote 10× Javali", Play.Lines("/click Espadachim > Começar"));
        for (int i = 0; i < 7; i++) Play.Lines("/spawn Boar", "/kill");
        Assert.Contains("etapa 1/1: Derrote 10× Javali  7/10", Play.Lines("/click Status", "/screen"));
        Assert.DoesNotContain("concluída", Play.Lines("/click Espadachim > Concluir"));
        for (int i = 0; i < 3; i++) Play.Lines("/spawn Boar", "/kill");
        Assert.Contains("Missão de classe concluída! Você já pode mudar de classe.", P("/click Status", "/click Espadachim > Concluir"));
        Assert.True(Journal.JobQuestDone("Swordman"));
        // a delivery quest takes its items
        Play.Lines("/click Mago > Começar", "/give GreydwarfEye 5", "/click Status");
        Assert.Contains("concluída", Play.Lines("/click Mago > Entregar"));
        Assert.Equal(0, Count("GreydwarfEye"));
    }

    [Fact]
    public void AchievementsPayOnceAndTheirTitlesCanBeChosen()
    {
        Play.NewCharacter();
        Assert.Contains("Conquista: Primeiro Sangue!", Play.Lines("/spawn Boar", "/kill", "/tick 3"));
        Assert.DoesNotContain("Conquista:", Play.Lines("/spawn Boar", "/kill", "/tick 3"));
        Assert.Contains("Conquista: Magnata! Título: Magnata", P("ro_addzeny 1000000", "/tick 3"));
        Play.Lines("/inventory", "/click Ragnarok", "/click Coleções", "/click Conquistas", "/click Magnata", "/tick 3");
        Assert.Equal("Magnata", RagnarokValheim.Core.RoPlayer.Data.Title);
        Assert.Equal("Magnata", MonsterMods.Zdo(Play.Player).GetString(Journal.TitleZdoKey, ""));
        Assert.Contains("Atual: Magnata", Play.Lines("/screen"));
        Play.Lines("/click Nenhum", "/tick 3");
        Assert.Equal("", MonsterMods.Zdo(Play.Player).GetString(Journal.TitleZdoKey, "x"));
    }

    [Fact]
    public void CardsPassingThroughTheInventoryFillTheAlbum()
    {
        Play.NewCharacter();
        Assert.Contains("Álbum: Carta Javali registrada", Play.Lines("ro_card Boar", "/tick 3"));
        string full = Play.Lines("ro_card Neck", "ro_card Deer", "ro_card Greyling", "/tick 3");
        Assert.Contains("Álbum do bioma 1 completo! +1 em todos os atributos.", full);
        foreach (var it in Play.Player.GetInventory().GetAllItems().ToArray()) Play.Player.GetInventory().RemoveItem(it);
        string page = Play.Lines("/tick 3", "/inventory", "/click Ragnarok", "/click Coleções", "/click Álbum de cartas", "/screen");
        Assert.Contains("Bônus atual: Todos os atributos +1", page);
        Assert.Contains("Bioma 1  4/4", page);
        Assert.Contains("Bioma 2  0/", page);
    }

    [Fact]
    public void JourneyChapterAndLevelMilestonesPayOnce()
    {
        Play.NewCharacter();
        try
        {
            string lv = P("ro_setlevel 30", "/tick 3");
            Assert.Contains("Marco do nível 30: 4,500z, 3 Essências", lv);
            Assert.DoesNotContain("Marco do nível 30", P("/tick 3"));
            Play.Lines("ro_setjob Swordman", "ro_boss 1");
            Journal.Add("dg:meadows", 1);
            string eaten = "";
            foreach (var f in new[] { "Raspberry", "Mushroom", "RoyalJelly", "NeckTailGrilled", "CookedMeat", "Honey", "CookedDeerMeat", "FeastMeadows" })
                eaten += P("/give " + f, "/use " + f, "/tick 10.5");
            Assert.Contains("Jornada: capítulo \"Campos\" concluído!  Título: Desbravador dos Campos", eaten);
            Assert.Contains("Desbravador dos Campos", Journal.UnlockedTitles());
            Assert.Equal(1, Count("RO_BattleManual"));
            Assert.Contains("[x] 1. Campos", P("/inventory", "/click Ragnarok", "/click Coleções", "/click Jornada", "/screen"));
        }
        finally { ZoneSystem.instance.RemoveGlobalKey("defeated_eikthyr"); }
    }

    [Fact]
    public void TowerAuraShinesUntilTurnedOff()
    {
        Play.NewCharacter();
        Journal.Add("twch", 1);
        Play.Lines("/tick 2");
        Assert.Equal(1, MonsterMods.Zdo(Play.Player).GetInt(TowerAura.ZdoKey, 0));
        Assert.Contains(UnityEngine.GameObject.FindObjectsOfType<UnityEngine.Light>(), l => l.transform.parent == Play.Player.transform);
        Assert.Contains("Nível 1/3 (1 desafios). ligada", P("/inventory", "/click Ragnarok", "/click Coleções", "/click Jornada", "/screen"));
        Play.Lines("/click Desligar", "/tick 2");
        Assert.True(ClassProgress.AuraHidden());
        Assert.Equal(0, MonsterMods.Zdo(Play.Player).GetInt(TowerAura.ZdoKey, 9));
        Assert.DoesNotContain(UnityEngine.GameObject.FindObjectsOfType<UnityEngine.Light>(), l => l.transform.parent == Play.Player.transform);
    }

    [Fact]
    public void GroupCountersReachPlayersInRangeAndShowOnTheCountersPage()
    {
        Play.NewCharacter();
        RagnarokValheim.RoConfig.BloodMoonChance.Value = 1f;
        RagnarokValheim.RoConfig.InvasionsEnabled.Value = false;
        var bm = P("ro_boss 1", "/night", "/tick 3", "/day", "/tick 5");
        Assert.Contains("Conquista: Sobrevivente da Lua de Sangue! Título: Filho da Lua", bm);
        Journal.CountNear(Play.Player.transform.position + UnityEngine.Vector3.right * 50f, 20f, "camp");
        Journal.CountNear(Play.Player.transform.position, 20f, "treasure");
        string page = P("/tick 1", "/inventory", "/click Ragnarok", "/click Coleções", "/click Missões", "/screen");
        Assert.Contains("Acampamentos: 0   Tesouros: 1   Luas de Sangue: 1", page);
    }

    [Fact]
    public void EmblemExchangeNeedsEnoughEmblemsAndAnOpenOffer()
    {
        Play.NewCharacter();
        try
        {
            Assert.Contains("Mude para uma classe de 1ª", P("/spawn RO_KafraShop", "/interact", "/screen"));
            Play.Lines("/click X", "ro_setjob Priest", "ro_boss 2", "/interact");
            string page = P("/screen");
            Assert.Contains("Livro da Absolvição  relíquia de Sacerdote  você já tem", page);
            Assert.Contains("Relicário de Odin  relíquia de Arcebispo  precisa ser Arcebispo", page);
            Assert.Contains("derrote Moder", page);
            Assert.DoesNotContain("Troca:", P("/click Capuz do Peregrino > 4 emblemas"));
            Play.Lines("/give RO_ClassEmblem 4", "/click X", "/interact");
            Assert.Contains("Troca: Capuz do Peregrino!", P("/click Capuz do Peregrino > 4 emblemas"));
            Assert.Equal(2, Count("RO_ClassEmblem"));
            Assert.Equal(1, Count("RO_Eq_PilHelm"));
        }
        finally { ZoneSystem.instance.RemoveGlobalKey("defeated_eikthyr"); ZoneSystem.instance.RemoveGlobalKey("defeated_gdking"); }
    }
}
