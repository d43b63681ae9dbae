// The food collection: tasting, the eat cooldown, foods outside the collection, the catalogue and its panel.
using System.Linq;
using Jotunn.Entities;
using Jotunn.Managers;
using RagnarokValheim.Core;
using Xunit;

public class FoodTests
{
    /// <summary>
    /// Reads only the HP total from GetTotalFoodValue and discards stamina and eitr.
    /// </summary>
    static float MaxHp() { Play.Player.GetTotalFoodValue(out float hp, out _, out _); return hp; }

    [Fact]
    public void TastingANewFoodGivesAPermanentBonusOnce()
    {
        Play.NewCharacter();
        // The first 11 s tick gets past the 10 s eat cooldown. Three raspberries are given so one
        // can be eaten again later.
        Play.Lines("/tick 11", "/give Raspberry 3", "/give CookedMeat");
        float before = MaxHp();
        string first = Play.Lines("/use Raspberry");
        Assert.Contains("Novo sabor: Raspberry!", first);
        Assert.Contains("permanente", first);
        Assert.Contains("Alimentos: Campos 1/", first);
        Assert.True(MaxHp() > before);
        Assert.Contains("Raspberry", RoPlayer.Data.Foods);

        // Another food within 10 s is refused, and the meat stays in the inventory.
        Assert.Contains("Espere 10 s para comer de novo.", Play.Lines("/use CookedMeat"));
        Assert.Equal(1, Play.Player.GetInventory().CountItems("CookedMeat"));

        float after = MaxHp();
        // The repeat raspberry is eaten, leaving 1 of 3, but it gives no new flavor and no HP.
        string again = Play.Lines("/tick 11", "/use Raspberry");
        Assert.DoesNotContain("Novo sabor", again);
        Assert.Equal(1, Play.Player.GetInventory().CountItems("Raspberry"));
        Assert.Equal(after, MaxHp());
        Assert.Contains("Novo sabor: CookedMeat!", Play.Lines("/tick 11", "/use CookedMeat"));
        Assert.Equal(2, RoPlayer.Data.Foods.Count);
    }

    [Fact]
    public void TastingAWholeBiomeCompletesIt()
    {
        Play.NewCharacter();
        var meadows = FoodSystem.Catalog.Where(f => f.Tier == 1).Select(f => f.Prefab).ToList();
        string last = "";
        // Each tier-1 food is given, the eat cooldown is waited out, and the food is eaten; last
        // keeps only the final reply.
        foreach (var food in meadows) last = Play.Lines("/give " + food, "/tick 11", "/use " + food);
        Assert.Contains("Você provou todos os alimentos de Campos!", last);
        Assert.Equal(1, FoodSystem.CompleteBiomes());
        var b = FoodSystem.Current();
        Assert.Equal(RoPlayer.Data.Foods.Count, meadows.Count);
        // the complete biome: HP x1.02 and +5 stamina on top of the tier's shares
        float hp = RagnarokValheim.RoConfig.FoodStartHp.Value + FoodSystem.Catalog.Where(f => f.Tier == 1).Sum(f => f.GiveHp);
        Assert.Equal(hp * 1.02f, b.Hp, 2);
    }

    [Fact]
    public void AFoodOutsideTheCollectionOnlyRestores()
    {
        Play.NewCharacter();
        // another mod's food, registered after the catalogue was built
        if (ItemManager.Instance.GetItem("TesteSopaDeFora") == null)
            ItemManager.Instance.AddItem(new CustomItem("TesteSopaDeFora", "Honey", null));
        string seen = Play.Lines("/tick 11", "/give TesteSopaDeFora", "/use TesteSopaDeFora");
        Assert.Contains("(fora da coleção)", seen);
        Assert.DoesNotContain("Novo sabor", seen);
        Assert.Empty(RoPlayer.Data.Foods);
        // The outside food is still eaten and used up, yet it is not added to the collection.
        Assert.Equal(0, Play.Player.GetInventory().CountItems("TesteSopaDeFora"));
    }

    [Fact]
    public void TheGamesFoodBuffsAreCleared()
    {
        Play.NewCharacter();
        // foods the character still had running (as saved with it)
        var honey = ObjectDB.instance.GetItemPrefab("Honey").GetComponent<ItemDrop>().m_itemData;
        // Adds a game food entry with 900 s left, as a saved character would carry; 1.1 s later it
        // must be gone.
        Play.Player.GetFoods().Add(new Player.Food { m_name = "Honey", m_item = honey.Clone(), m_time = 900f, m_health = 8f, m_stamina = 35f });
        Play.Lines("/tick 1.1");
        Assert.Empty(Play.Player.GetFoods());
    }

    [Fact]
    public void TheCatalogueHasTiersPerBiomeAndThePanelShowsProgress()
    {
        // Reading Play.Player first makes sure the world and catalogue exist before the catalogue
        // is inspected.
        _ = Play.Player;
        var catalog = FoodSystem.Catalog;
        Assert.Equal(1, catalog.Single(f => f.Prefab == "Raspberry").Tier);
        Assert.Equal(3, catalog.Single(f => f.Prefab == "SerpentStew").Tier);
        Assert.True(catalog.All(f => f.GiveHp >= 0f && f.Tier >= 1 && f.Tier <= FoodSystem.MaxTier));
        // a tier's shares add up to its top three
        var meadows = catalog.Where(f => f.Tier == 1).ToList();
        // The tier-1 GiveHp shares must add up to the HP of the three tier-1 foods with the
        // highest combined HP, stamina and eitr.
        Assert.Equal(meadows.OrderByDescending(f => f.Hp + f.Stamina + f.Eitr).Take(3).Sum(f => f.Hp), meadows.Sum(f => f.GiveHp), 2);

        Play.NewCharacter();
        // Hiding an open inventory first lets the K key and the clicks reach the collections panel
        // from a known state.
        if (InventoryGui.IsVisible()) InventoryGui.instance.Hide();
        string panel = Play.Lines("/tick 11", "/give Honey", "/use Honey", "/key K", "/click Coleções", "/click Alimentos", "/screen", "/inventory");
        Assert.Contains("Coleção de alimentos   1/" + catalog.Count + " provados", panel);
        Assert.Contains("Campos  1/" + meadows.Count, panel);
        Assert.Contains("Floresta Negra  0/", panel);
    }
}
