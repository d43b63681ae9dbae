// The RO panel, its pages, the HUDs and the host's options page, played through the example's boot.
using System.IO;
using RagnarokValheim;
using Xunit;

/// <summary>
/// xUnit calls Dispose after each test. JournalTests.Clean then leaves a new Novice behind for the
/// next one.
/// </summary>
public class PanelTests : System.IDisposable
{
    /// <summary>Each test leaves a new Novice behind it, as the boot gives one.</summary>
    public void Dispose() => JournalTests.Clean();

    /// <summary>Opens the inventory and the RO panel, plays the lines, then /screen; closes both after.</summary>
    static string Panel(params string[] lines)
    {
        // The output of the opening clicks, the test's lines and the final screen are joined into
        // one string. JournalTests.Shut runs even if a line throws.
        try { return Play.Lines(new[] { "/inventory", "/click Ragnarok" }) + Play.Lines(lines) + Play.Lines("/screen"); }
        finally { JournalTests.Shut(); }
    }

    [Fact]
    public void EveryPageOfThePanelBuildsAndItsButtonsAnswer()
    {
        Play.NewCharacter();
        string all = "";
        // Each page is opened through its own Panel call, so every page is built from a freshly
        // opened panel.
        foreach (var page in new[] { "Status", "Habilidades", "Equipamentos", "Servidor", "Wiki e Guia", "Masmorras", "Mundo", "Cartas" })
            all += Panel("/click " + page);
        foreach (var section in new[] { "Jornada", "Alimentos", "Missões", "Conquistas", "Álbum de cartas", "Grupo" })
            all += Panel("/click Coleções", "/click " + section);
        // No page or Coleções section may show the build-error text. The later checks then look
        // for one known line of each page anywhere in the combined output.
        Assert.DoesNotContain("Erro ao montar", all);
        foreach (var seen in new[] { "EXP de base", "0 / 10", "Pontos de habilidade livres", "Equipados", "Opções do servidor",
            "O que fazer agora", "Cartas de ", "Coleção de alimentos", "Missões do dia (Kafra)", "Conquistas 0/51", "Álbum de cartas", "Sinergias de grupo", "Marcos de nível de base" })
            Assert.Contains(seen, all);
        // a button reached by /click: "Entendi" stores the seen version and the news block goes
        Assert.Contains("Novidades da versão 0.14.0", Panel("/click Status"));
        // Clicking Entendi stores "0.14.0" under ro_seenver in the player's custom data. The news
        // block is gone on the next view.
        Assert.DoesNotContain("Novidades da versão", Panel("/click Entendi"));
        Assert.Equal("0.14.0", Play.Player.m_customData["ro_seenver"]);
    }

    [Fact]
    public void StatusKeyOpensAndClosesThePanelButNotWhileTyping()
    {
        try
        {
            Assert.Contains("Habilidades", Play.Lines("/key K", "/screen"));
            Assert.True(InventoryGui.IsVisible());
            Play.Lines("/key K");
            Assert.False(InventoryGui.IsVisible());
            // With the console open, K does not open the panel. The finally block toggles the
            // console shut again.
            Assert.DoesNotContain("Habilidades", Play.Lines("/console", "/key K", "/screen"));
            Assert.False(InventoryGui.IsVisible());
        }
        finally { Play.Lines("/console"); }
    }

    [Fact]
    public void EquipmentPageListsWhatIsWornAndWikiSearchNeedsTwoLetters()
    {
        Play.NewCharacter();
        Play.Lines("/give Club", "/equip Club");
        string equip = Panel("/click Equipamentos");
        Assert.Contains("Club", equip);
        Assert.Contains("Cartas 0/1: nenhuma", equip);
        // A search of two or more letters replaces the guide with results. Eikthyr finds its card,
        // and a string that matches nothing shows the empty-result line.
        string wiki = Panel("/click Wiki e Guia", "/type Eikthyr");
        Assert.Contains("Carta Eikthyr", wiki);
        Assert.DoesNotContain("O que fazer agora", wiki);
        Assert.Contains("Nada encontrado para \"zzqq\"", Panel("/click Wiki e Guia", "/type zzqq"));
        // A one-letter search is ignored: the guide stays and no empty-result message appears.
        string one = Panel("/click Wiki e Guia", "/click Guia", "/type x");
        Assert.Contains("O que fazer agora", one);
        Assert.DoesNotContain("Nada encontrado", one);
        // Ends with the search cleared and the panel on Status.
        Panel("/click Wiki e Guia", "/click Limpar", "/click Status");
    }

    [Fact]
    public void ServerPageChangesTheHostsSettingsWithinTheirRanges()
    {
        _ = Play.Player;
        string diff = RoConfig.Difficulty.Value;
        float zeny = RoConfig.ZenyRate.Value, elite = RoConfig.EliteChance.Value;
        bool loot = RoConfig.DirectLoot.Value;
        try
        {
            // Known start values make the expected results fixed. The finally block puts back what
            // the host had.
            RoConfig.Difficulty.Value = "Normal";
            RoConfig.ZenyRate.Value = 0.2f;
            RoConfig.EliteChance.Value = 0.05f;
            RoConfig.DirectLoot.Value = true;
            // From Normal, Trocar gives Pesadelo. The zeny rate steps down 0.2 → 0.1, elite chance
            // steps up 0.05 → 0.06, and direct loot turns off.
            string page = Panel("/click Servidor", "/click Trocar", "/click Taxa de zeny > −", "/click Chance de elite > +", "/click Saque direto no inventário > Desligar");
            Assert.Contains("Dificuldade: Pesadelo", page);
            Assert.Contains("Saque direto no inventário: desligado", page);
            Assert.Equal(0.1f, RoConfig.ZenyRate.Value, 4);
            Assert.Equal(0.06f, RoConfig.EliteChance.Value, 4);
            // The new values are written to the config file on disk, not only held in memory.
            string file = File.ReadAllText(RoConfig.ZenyRate.ConfigFile.ConfigFilePath);
            Assert.Contains("Dificuldade = Pesadelo", file);
            Assert.Contains("SaqueDireto = false", file);
            // at the floor "−" leaves 0.1; "Trocar" wraps Valhalla back to Normal
            Assert.Contains("Taxa de zeny: 0.1", Panel("/click Servidor", "/click Taxa de zeny > −"));
            Assert.Equal(0.1f, RoConfig.ZenyRate.Value, 4);
            // Two more Trocar clicks go from Pesadelo back to Normal. So the cycle has three
            // difficulties.
            Panel("/click Servidor", "/click Trocar", "/click Trocar");
            Assert.Equal("Normal", RoConfig.Difficulty.Value);
        }
        finally
        {
            // Puts back all four values saved before the test. Status is then opened so the panel
            // ends on its first page.
            RoConfig.Difficulty.Value = diff; RoConfig.ZenyRate.Value = zeny; RoConfig.EliteChance.Value = elite; RoConfig.DirectLoot.Value = loot;
            Panel("/click Status");
        }
    }
}
