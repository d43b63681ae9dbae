// Jobs F1-F13: elites, variants, scaling, kill loot and world events, played as the player does.
using System.Linq;
using RagnarokValheim;
using RagnarokValheim.Core;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test calls Fresh at its start. Tests that change event chances, global keys or RPC handlers
/// restore them in finally blocks.
/// </summary>
public class WorldTests
{
    /// <summary>A fresh Novice at the centre, with no creature or workbench left in the world and no chance elites.</summary>
    static Player Fresh()
    {
        // Crafting stations are removed because one nearby counts as a base. A base blocks
        // wandering MVPs and allows invasions in the tests below.
        foreach (var b in GameObject.FindObjectsOfType<CraftingStation>()) ZNetScene.instance.Destroy(b.gameObject);
        var p = Play.NewCharacter();
        // A zero chance stops random elite rolls, so tests get elites only through ro_elite or by
        // raising the chance.
        RoConfig.EliteChance.Value = 0f;
        Play.Lines("/tick 3");
        p.SetHealth(p.GetMaxHealth());
        return p;
    }

    static Character Last() => Character.GetAllCharacters().Last(c => !c.IsPlayer());

    /// <summary>Plays the line again while chance (a dodge, a critical hit) changed its result.</summary>
    static string Again(string line, string chance)
    {
        string s;
        // The line and a 2 s tick run at least once and repeat while the output holds the marker,
        // for example 'Esquiva!' on a dodge. The result is then an ordinary hit. If the marker
        // always shows, the loop never ends.
        do s = Play.Lines(line, "/tick 2"); while (s.Contains(chance));
        return s;
    }

    /// <summary>Runs the line until the creature it makes did not roll a rare world variant.</summary>
    static Character Plain(string line)
    {
        while (true)
        {
            Play.Lines(line);
            var c = Last();
            // An empty variant key on the creature's ZDO means no variant. Any other value
            // destroys the creature and runs the line again.
            if (MonsterMods.Zdo(c).GetString(Variants.Key) == "") return c;
            ZNetScene.instance.Destroy(c.gameObject);
        }
    }

    [Fact]
    public void EliteCommandMakesEachAffixWork()
    {
        var p = Fresh();
        var fast = Plain("ro_elite 1");
        Assert.Contains("Elite Veloz", Play.Lines("/hover"));
        // Veloz (affix 1) is expected to run at 7 × 1.4 = 9.8, checked to three decimals.
        Assert.Equal(7f * 1.4f, fast.m_runSpeed, 3);
        Assert.Equal(100f, fast.GetMaxHealth(), 1); // 40 × 2.5
        Assert.Contains("on player] 13", Again("/hurt 10", "Esquiva!")); // × 1.3
        ZNetScene.instance.Destroy(fast.gameObject);

        Assert.Contains("Elite Blindado", Play.Lines("ro_elite 2", "/hover"));
        // Blindado (affix 2) takes 70 % of incoming damage.
        Assert.Equal(0.7f, MonsterMods.Taken(Last()), 3);
        ZNetScene.instance.Destroy(Last().gameObject);

        Play.Lines("ro_elite 3");
        var vamp = Last();
        // Affix 3 is set to 50 HP; its hit on the player must heal it above 50.
        vamp.SetHealth(50f);
        Again("/hurt 20", "Esquiva!");
        Assert.True(vamp.GetHealth() > 50f, "o vampírico se cura");
        ZNetScene.instance.Destroy(vamp.gameObject);

        Play.Lines("ro_elite 9", "/tick 1"); // clamped to 4, and it runs up to the player
        p.SetHealth(p.GetMaxHealth());
        float hp = p.GetHealth();
        // Killing affix 4 warns with PERIGO!, and 1.5 s later its explosion has cost the player
        // HP.
        Assert.Contains("PERIGO!", Play.Lines("/kill"));
        Play.Lines("/tick 1.5");
        Assert.True(p.GetHealth() < hp, "a explosão fere quem está perto");
    }

    [Fact]
    public void SpawnRollMakesElitesButNeverOfAnimals()
    {
        Fresh();
        RoConfig.EliteChance.Value = 0.5f;
        int elites = 0, animals = 0;
        // Twenty spawns of each kind at 50 %. The Greydwarf elites must be neither none nor all,
        // and the Boars must never roll an affix.
        for (int i = 0; i < 20; i++)
        {
            Play.Lines("/spawn Greydwarf");
            if (MonsterMods.Affix(Last()) != RagnarokValheim.Data.EliteAffix.None) elites++;
            Play.Lines("/spawn Boar");
            if (MonsterMods.Affix(Last()) != RagnarokValheim.Data.EliteAffix.None) animals++;
        }
        Assert.InRange(elites, 1, 19);
        Assert.Equal(0, animals);
    }

    [Fact]
    public void VariantCommandSpawnsTitledCreatureWithItsAbility()
    {
        var p = Fresh();
        // An unknown id is refused. Without an id, the command lists the variants as 'id — title'.
        Assert.Contains("Variante desconhecida.", Play.Lines("ro_variant nope"));
        Assert.Contains("troll_raider — Troll Saqueador", Play.Lines("ro_variant"));
        Assert.Contains("Troll Saqueador", Play.Lines("ro_variant troll_raider", "/hover"));
        float hp = p.GetHealth();
        Play.Lines("/tick 9"); // it slams the ground around it
        Assert.True(p.GetHealth() < hp);
        Fresh();

        Play.Lines("/spawn Greydwarf");
        var hurt = Last();
        // A Greydwarf left at 10 HP near a runic greydwarf gains health within 9 s.
        hurt.SetHealth(10f);
        Play.Lines("ro_variant runic_greydwarf", "/tick 9");
        Assert.True(hurt.GetHealth() > 10f, "o rúnico cura os aliados");
        Play.Lines("ro_variant draugr_knight");
        // draugr_knight takes 60 % damage; shadow_greyling runs at 7 × 1.5 = 10.5.
        Assert.Equal(0.6f, MonsterMods.Taken(Last()), 3);
        Play.Lines("ro_variant shadow_greyling");
        Assert.Equal(7f * 1.5f, Last().m_runSpeed, 3);
    }

    [Fact]
    public void HoverShowsTitleElitePrefixAndElement()
    {
        Fresh();
        Play.Lines("ro_variant fenring_alpha");
        MonsterMods.MakeElite(Last(), RagnarokValheim.Data.EliteAffix.Veloz);
        string s = Play.Lines("/hover");
        // The hover puts the elite prefix before the variant title, each in rich-text color tags,
        // and names the element as Água.
        Assert.Contains("Elite Veloz</color> <color=#ff6040>Fenring Alfa</color>", s);
        Assert.Contains("Água", s);
    }

    [Fact]
    public void EnemiesScaleByBiomeAndDifficulty()
    {
        Fresh();
        // Each pair is Biome=hp/damage factor. A Meadows Boar has 2 × 10 = 20 HP and hits 10 × 1.5
        // = 15. At x 1500 it has 3 × 10 = 30 HP. At x 2500 the 'x' pair is skipped, so the Boar
        // keeps 10 HP.
        RoConfig.BiomeScaling.Value = "Meadows=2/1.5,BlackForest=3/2,Swamp=x/2";
        Play.Lines("/spawn Boar");
        Assert.Contains("on player] 15", Again("/hurt 10", "Esquiva!"));
        Assert.Equal(20f, Last().GetMaxHealth(), 1);
        Play.Lines("/kill", "/goto 1500 0", "/spawn Boar");
        Assert.Equal(30f, Last().GetMaxHealth(), 1);
        Play.Lines("/kill", "/goto 2500 0", "/spawn Boar"); // the malformed pair is skipped
        Assert.Equal(10f, Last().GetMaxHealth(), 1);
        // Valhalla difficulty turns the unscaled 10 HP into 22, a factor of 2.2.
        RoConfig.Difficulty.Value = "Valhalla";
        Play.Lines("/kill", "/spawn Boar");
        Assert.Equal(22f, Last().GetMaxHealth(), 1);
    }

    [Fact]
    public void KillsDropCardsOresAndTheEliteTableOnlyForPlayers()
    {
        Fresh();
        // Cards drop at 20 % and refine ore always. Up to ten armored elite kills are picked up,
        // their output joined until the card appears.
        RoConfig.CardDropChance.Value = 0.2f;
        RoConfig.RefineMaterialDropChance.Value = 1f;
        string got = "";
        for (int i = 0; i < 10 && !got.Contains("Carta Greydwarf"); i++)
            got += Play.Lines("ro_elite 2", "/tick 1", "/kill", "/tick 4", "/pick");
        Assert.Contains("Carta Greydwarf", got);
        Assert.Contains("$item_coins x15", got); // the elite table
        Assert.Matches("Oridecon|Elunium", got);

        Play.Lines("/spawn Greydwarf");
        var c = Last();
        // A hit with no attacker kills without a player killer, so only the normal Resin drops,
        // with no EXP and no ore.
        c.Damage(new HitData { m_damage = { m_damage = 1000f } }); // no killer
        got = Play.Lines("/tick 4", "/pick");
        Assert.DoesNotMatch("EXP|Oridecon|Elunium", got);
        Assert.Contains("Resin", got);
    }

    [Fact]
    public void DirectLootGoesIntoTheKillersInventory()
    {
        var p = Fresh();
        // Direct loot lands in the killer's inventory at once, leaving nothing to pick up.
        RoConfig.DirectLoot.Value = true;
        Assert.Contains("Added Resin", Play.Lines("/spawn Greydwarf", "/kill"));
        Assert.DoesNotContain("Added", Play.Lines("/tick 4", "/pick"));
        // The emptied inventory is filled with 32 clubs; the next Resin must then land within 2 m
        // of the player.
        p.GetInventory().GetAllItems().Clear();
        Play.Lines(Enumerable.Repeat("/give Club", 32).ToArray());
        Play.Lines("/spawn Greydwarf", "/kill", "/tick 1"); // full: it falls at the feet
        Assert.Contains(GameObject.FindObjectsOfType<ItemDrop>(), d => d.name.StartsWith("Resin")
            && Vector3.Distance(d.transform.position, p.transform.position) < 2f);
    }

    [Fact]
    public void WanderingMvpAppearsWithPinAndLootButNotInABase()
    {
        Fresh();
        string s = Play.Lines("ro_wmvp");
        Assert.Contains("MVP errante: Brutamontes Ancestral surgiu em Campos!", s);
        // Single requires exactly one pin with this name and throws on zero or two.
        var pin = Minimap.instance.GetPins().Single(x => x.m_name == "MVP: Brutamontes Ancestral");
        Play.Lines($"/goto {pin.m_pos.x:0} {pin.m_pos.z:0}");
        // Killing the MVP at its pin and picking up after 7 s must give the defeat message and the
        // MVP core, with no leaving message. The pin must also be removed.
        s = Play.Lines("/kill", "/tick 7", "/pick");
        Assert.Contains("foi derrotado!", s);
        Assert.Contains("Núcleo de MVP", s);
        Assert.DoesNotContain("foi embora", s);
        Assert.DoesNotContain(Minimap.instance.GetPins(), x => x.m_name.StartsWith("MVP:"));

        // At x 1500 a different MVP appears, so the choice follows the place.
        Assert.Contains("MVP errante: Troll Ancestral", Play.Lines("/goto 1500 0", "ro_wmvp"));
        Fresh();
        Assert.DoesNotContain("MVP errante", Play.Lines("/spawn piece_workbench", "ro_wmvp")); // inside a base
        Assert.DoesNotContain("MVP errante", Play.Lines("/goto 0 8000", "ro_wmvp")); // Deep North
    }

    [Fact]
    public void BloodMoonRisesAtNightfallAfterEikthyr()
    {
        Fresh();
        // With the chance at 1 but no boss beaten, a whole night and day pass without a blood
        // moon.
        RoConfig.BloodMoonChance.Value = 1f;
        RoConfig.InvasionsEnabled.Value = false;
        Assert.DoesNotContain("Lua de Sangue", Play.Lines("/night", "/tick 3", "/day", "/tick 3"));
        string s = Play.Lines("ro_boss 1", "/night", "/tick 3", "/screen");
        Assert.Contains("A Lua de Sangue nasceu!", s);
        Assert.Contains("0 z     Lua de Sangue", s);
        Plain("/spawn Greydwarf");
        // Plain ensures a non-variant Greydwarf, so the EXP is its base 40 raised 25 %.
        Assert.Contains("+50 EXP", Play.Lines("/kill")); // 40 × 1.25
        Assert.Contains("A Lua de Sangue se pôs.", Play.Lines("/day", "/tick 3"));
    }

    [Fact]
    public void InvasionRunsThreeWavesAndRefusesASecond()
    {
        Fresh();
        // Both chances are saved and restored in finally, together with daytime and the Eikthyr
        // key that ro_boss 1 sets.
        float chance = RoConfig.InvasionChance.Value, moon = RoConfig.BloodMoonChance.Value;
        try
        {
            RoConfig.InvasionChance.Value = 1f;
            RoConfig.BloodMoonChance.Value = 0f;
            Assert.DoesNotContain("Invasão!", Play.Lines("ro_boss 1", "/night", "/tick 3", "/day", "/tick 3")); // no base
            Assert.Contains("Invasão! Mortos-vivos atacam a base!", Play.Lines("/spawn piece_workbench", "/night", "/tick 3"));
        }
        finally
        {
            RoConfig.InvasionChance.Value = chance; RoConfig.BloodMoonChance.Value = moon;
            Play.Lines("/day");
            ZoneSystem.instance.RemoveGlobalKey("defeated_eikthyr");
        }
        // The invasion from the night is still running, so ro_invasion does not announce another.
        Assert.DoesNotContain("Invasão!", Play.Lines("/tick 2", "ro_invasion"));
        string s = "";
        // Each round ticks 1 s and kills twice, for up to 60 rounds. The whole output is kept so
        // the wave-2 message can be checked.
        for (int i = 0; i < 60 && !s.Contains("Invasão repelida!"); i++) s += Play.Lines("/tick 1", "/kill", "/kill");
        Assert.Contains("Onda 2 repelida. Mais virão...", s);
        Assert.Contains("Invasão repelida! A base está segura.", s);
        Assert.Contains("Added $item_coins x80", Play.Lines("/tick 2", "/pick")); // world tier 2

        // An invasion started by command ends with the invaders pulling back when the player takes
        // 5000 damage. InvasionActive is then false.
        Play.Lines("ro_invasion", "/tick 4");
        Assert.Contains("Os invasores recuaram", Play.Lines("/hurt 5000", "/tick 2"));
        Assert.False(WorldEvents.InvasionActive);
    }

    [Fact]
    public void CampIsSightedAssaultedAndBecomesAnOutpost()
    {
        Fresh();
        // Takes the first unconquered Meadows camp.
        var camp = CampSystem.Camps.First(c => c.Biome == Heightmap.Biome.Meadows && !c.Conquered);
        try
        {
            RoConfig.CampsEnabled.Value = false;
            // With camps disabled, standing 150 m off on z gives no sighting. The finally turns
            // camps back on, so the next tick sights the camp.
            Assert.DoesNotContain("avistou", Play.Lines($"/goto {camp.Pos.x:0} {camp.Pos.z - 150:0}", "/tick 2"));
        }
        finally { RoConfig.CampsEnabled.Value = true; }
        Assert.Contains("Você avistou um acampamento inimigo (Campos)", Play.Lines("/tick 2"));
        Assert.Contains("Os defensores do acampamento atacam!", Play.Lines($"/goto {camp.Pos.x:0} {camp.Pos.z - 10:0}", "/tick 2"));
        string s = "";
        // Two kills per second, for up to 60 s, until the camp is conquered. The boss and outpost
        // messages come from the joined output.
        for (int i = 0; i < 60 && !s.Contains("Acampamento conquistado!"); i++) s += Play.Lines("/tick 1", "/kill", "/kill");
        Assert.Contains("O Chefe do Acampamento apareceu!", s);
        Assert.Contains("Agora é um posto avançado com Kafra e cama.", s);
        Assert.True(camp.Conquered);
        // The conquered camp's hover names the Kafra merchant, and a minimap pin marks the
        // outpost.
        Assert.Contains("Mercador Kafra", Play.Lines("/tick 1", "/hover"));
        Assert.Contains(Minimap.instance.GetPins(), x => x.m_name == "Posto avançado (Kafra e cama)");
    }

    [Fact]
    public void TreasureMapMarksASpotOnceAndGivesLoot()
    {
        var p = Fresh();
        // Two maps are given. The first use marks a spot and consumes one map; the second use is
        // refused while a treasure is marked.
        Assert.Contains("O mapa mostra um X a", Play.Lines("/give RO_TreasureMap 2", "/use RO_TreasureMap"));
        Assert.Contains("Você já tem um tesouro marcado no mapa.", Play.Lines("/use RO_TreasureMap"));
        Assert.Equal(1, WorldDrops.Count(p, "RO_TreasureMap"));
        var pin = Minimap.instance.GetPins().Single(x => x.m_name == "Tesouro");
        string s = Play.Lines($"/goto {pin.m_pos.x:0} {pin.m_pos.z:0}", "/tick 2", "/pick");
        Assert.Contains("Tesouro encontrado!", s);
        Assert.Contains("$item_coins x120", s);

        // At z 11000 the map is blurred and is not used up.
        Assert.Contains("O mapa está borrado", Play.Lines("/goto 0 11000", "/use RO_TreasureMap"));
        Assert.Equal(1, WorldDrops.Count(p, "RO_TreasureMap"));
    }

    [Fact]
    public void WeaponElementHitsWeaknessHarderAndResistanceSofter()
    {
        Fresh();
        Assert.Contains("Equipe uma arma para encantar.", Play.Lines("/give RO_Stone_Fire", "/use RO_Stone_Fire"));
        Play.Lines("/give Club", "/equip Club", "/use RO_Stone_Fire", "/spawn Greydwarf");
        // CRÍTICO outputs are rerun, so the damage checked is a non-critical hit.
        string s = Again("/hit", "CRÍTICO");
        Assert.Contains("FRAQUEZA! Fogo +20%", s);
        Assert.Contains("[Normal] 15", s); // 12 × 1.2
        Play.Lines("/kill", "/tick 2");
        Play.Lines("/spawn Surtling");
        Assert.Contains("[Normal] 10", Again("/hit", "CRÍTICO")); // 12 × 0.85
    }

    [Fact]
    public void DeathIsBroadcastAndOnlyAnAllysOpensTheLeaf()
    {
        var p = Fresh();
        // The private m_functions table of ZRoutedRpc is read by reflection. Its RO_Died handler
        // is wrapped so each call records the name and then runs the original; the finally puts
        // the original back.
        var rpcs = (System.Collections.IDictionary)typeof(ZRoutedRpc).GetField("m_functions",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ZRoutedRpc.instance);
        var died = (System.Action<long, object[]>)rpcs["RO_Died"];
        string heard = null;
        rpcs["RO_Died"] = (System.Action<long, object[]>)((s, a) => { heard = (string)a[0]; died(s, a); });
        try
        {
            // The player's own death broadcasts their name, yet the leaf still finds no dead ally.
            Assert.Contains("Nenhum aliado morreu", Play.Lines("/spawn Greydwarf", "/hurt 5000", "/give RO_YggLeaf", "/use RO_YggLeaf"));
            Assert.Equal(p.GetPlayerName(), heard);
            died(ZDOMan.GetSessionID() + 1, new object[] { "Outro" }); // another player's death
            // After another player's death the leaf works and is consumed.
            Assert.DoesNotContain("Nenhum aliado morreu", Play.Lines("/use RO_YggLeaf"));
            Assert.Equal(0, WorldDrops.Count(p, "RO_YggLeaf"));
        }
        finally { rpcs["RO_Died"] = died; Play.Lines("/tick 11"); }
    }
}
