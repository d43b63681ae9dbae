// Kafra services, stores in zeny, coins, teleports and the zeny wallet.
using System.Linq;
using RagnarokValheim;
using RagnarokValheim.Content;
using RagnarokValheim.Core;
using RagnarokValheim.Data;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds a new character with Play.NewCharacter. Tests that add stalls, windows or world
/// keys undo them in finally, so the next test starts without them.
/// </summary>
public class KafraTests
{
    /// <summary>
    /// Reads the wallet balance from RoPlayer.Data rather than from the inventory. That is why the
    /// tests check Count("Coins") separately, to show that zeny and coin items stay apart.
    /// </summary>
    static long Zeny => RoPlayer.Data.Zeny;
    /// <summary>
    /// Adds up the stacks of every inventory slot whose drop prefab has this name, so split stacks
    /// count together. With no match the sum is 0.
    /// </summary>
    static int Count(string prefab) => Play.Player.GetInventory().GetAllItems().Where(i => i.m_dropPrefab.name == prefab).Sum(i => i.m_stack);

    /// <summary>Closes the windows and removes every Kafra stall, so that each test starts with none.</summary>
    static void CleanUp()
    {
        if (StoreGui.IsVisible()) StoreGui.instance.Hide();
        if (InventoryGui.IsVisible()) InventoryGui.instance.Hide();
        // Only stalls of type Shop are destroyed here, which covers the RO_KafraShop stalls these
        // tests spawn. Other RoStation objects are left in the scene.
        foreach (var s in GameObject.FindObjectsOfType<RoStation>())
            if (s.Type == StationType.Shop) ZNetScene.instance.Destroy(s.gameObject);
        Play.Lines("/tick 0.1");
    }

    [Fact]
    public void AKafraStallOpensItsServicesOnlyNearby()
    {
        Play.NewCharacter();
        try
        {
            // The stall spawns where the player stands, so /interact reaches it at once and the
            // page shows the shop button, the teleport section and a balance of 0.
            string near = Play.Lines("/spawn RO_KafraShop", "/interact", "/screen");
            Assert.Contains("Mercador Kafra   Zeny: 0", near);
            Assert.Contains("Abrir a loja", near);
            Assert.Contains("Teleporte Kafra", near);
            // Moving to (15, 0) puts the stall out of reach. Interacting there only gives the hint
            // to talk to a merchant, and the shop button is gone.
            string far = Play.Lines("/inventory", "/goto 15 0", "/interact", "/screen");
            Assert.Contains("Fale com um Mercador Kafra para usar a loja", far);
            Assert.DoesNotContain("Abrir a loja", far);
            // the status key opens the panel on Status, not on the Kafra page
            string key = Play.Lines("/inventory", "/goto 0 0", "/key K", "/screen");
            Assert.DoesNotContain("Abrir a loja", key);
            Assert.DoesNotContain("Fale com um Mercador Kafra", key);
        }
        finally { CleanUp(); }
    }

    [Fact]
    public void TheKafraShopSellsForZenyAndHidesGatedItems()
    {
        Play.NewCharacter();
        // Remembers whether the world already had the dragon key. The finally block then removes
        // it only if this test added it.
        bool hadKey = ZoneSystem.instance.GetGlobalKey("defeated_dragon");
        try
        {
            Play.Lines("/spawn RO_KafraShop", "/interact", "/click Abrir a loja", "ro_addzeny 100");
            Assert.True(StoreGui.IsVisible());
            string bought = Play.Lines("/buy RO_RedPotion");
            Assert.Contains("Bought Poção Vermelha x5", bought);
            Assert.DoesNotContain("Thank you", bought);
            // Five Red Potions cost 25 in total: the wallet goes from 100 to 75. No Coins appear
            // in the inventory, so the store charged the wallet alone.
            Assert.Equal(75, Zeny);
            Assert.Equal(5, Count("RO_RedPotion"));
            Assert.Equal(0, Count("Coins"));

            ZoneSystem.instance.RemoveGlobalKey("defeated_dragon");
            // With the key removed, the gated item is refused as not for sale instead of being
            // listed.
            Assert.Contains("Não está à venda: RO_YggSeed", Play.Lines("/buy RO_YggSeed"));
            ZoneSystem.instance.SetGlobalKey("defeated_dragon");
            // After setting the key, the store is left and opened again. The test relies on the
            // item list being read when the store opens.
            Play.Lines("/click Leave", "/interact", "/click Abrir a loja");
            // The Ygg seed is now on sale, but 75 zeny is too little. The wallet stays at 75 and
            // no seed is given.
            Assert.Contains("Not enough coins", Play.Lines("/buy RO_YggSeed"));
            Assert.Equal(75, Zeny);
            Assert.Equal(0, Count("RO_YggSeed"));
        }
        finally
        {
            if (!hadKey) ZoneSystem.instance.RemoveGlobalKey("defeated_dragon");
            CleanUp();
        }
    }

    [Fact]
    public void EveryStoreTradesInZenyWithTheMerchantsDiscountAndOvercharge()
    {
        Play.NewCharacter();
        var go = new GameObject("trader_test");
        try
        {
            // a trader of the game (not a Kafra): selling pays zeny, buying spends it, its own reactions run
            var trader = go.AddComponent<Trader>();
            // A bare Trader with one Torch at price 10. The GameObject that carries it is
            // destroyed in finally.
            trader.m_items.Add(new Trader.TradeItem { m_prefab = ObjectDB.instance.GetItemPrefab("Torch").GetComponent<ItemDrop>(), m_price = 10 });
            StoreGui.instance.Show(trader);
            // Two rubies sell for +40 in total, so 20 each. The zeny goes to the wallet, not into
            // Coins.
            string sold = Play.Lines("/give Ruby 2", "/sell Ruby");
            Assert.Contains("+40 z", sold);
            Assert.Contains("A fine trade.", sold);
            Assert.Equal(40, Zeny);
            Assert.Equal(0, Count("Coins"));
            // Buying runs the trader's own thank-you line and charges the Torch's price of 10: 40
            // → 30.
            Assert.Contains("Thank you for buying.", Play.Lines("/buy Torch"));
            Assert.Equal(30, Zeny);
            Assert.Equal(1, Count("Torch"));

            // a Merchant with Discount 10 and Overcharge 10: 24% off, 24% more
            Play.Lines("ro_setjob Merchant");
            // The skills are written straight into the data. Recalculate is then called so that
            // the prices can use them.
            RoPlayer.Data.Skills["Discount"] = 10;
            RoPlayer.Data.Skills["Overcharge"] = 10;
            RoPlayer.Recalculate();
            Play.Lines("/tick 1.1");
            // Discount at 24% of a price of 10 is 2.4, shown as 2 z, so 8 is paid: 30 → 22.
            Assert.Contains("Desconto: -2 z", Play.Lines("/buy Torch"));
            Assert.Equal(22, Zeny);
            // Overcharge at 24% raises the 40 paid for two rubies to 49.6, shown as +49: 22 → 71.
            Assert.Contains("+49 z", Play.Lines("/give Ruby 2", "/sell Ruby"));
            Assert.Equal(71, Zeny);
        }
        finally { Object.Destroy(go); CleanUp(); }
    }

    [Fact]
    public void CarriedCoinsBecomeZenyOnlyWhenTheSettingIsOn()
    {
        Play.NewCharacter();
        // After a tick, the 50 carried Coins leave the inventory and add 50 to the wallet, one
        // zeny per coin.
        Assert.Contains("+50 z", Play.Lines("/give Coins 50", "/tick 1.1"));
        Assert.Equal(50, Zeny);
        Assert.Equal(0, Count("Coins"));
        // With conversion off, seven more coins stay in the inventory after the same tick, and the
        // wallet keeps its 50.
        RoConfig.ConvertCoins.Value = false;
        Play.Lines("/give Coins 7", "/tick 1.1");
        Assert.Equal(7, Count("Coins"));
        Assert.Equal(50, Zeny);
    }

    [Fact]
    public void AKafraTeleportsToAnotherStallForZeny()
    {
        Play.NewCharacter();
        try
        {
            // Places one stall 200 units east and one at the origin, where the player ends up,
            // with 150 zeny to spend.
            Play.Lines("/goto 200 0", "/spawn RO_KafraShop", "/goto 0 0", "/spawn RO_KafraShop", "ro_addzeny 150");
            // The stall with the largest x is the one at 200. Its position is the teleport target.
            var far = GameObject.FindObjectsOfType<RoStation>().OrderByDescending(s => s.transform.position.x).First().transform.position;
            // The price comes from KafraServices.Cost of the straight-line distance. For the 200
            // between the stalls it is 110.
            long cost = KafraServices.Cost(Vector3.Distance(Play.Player.transform.position, far));
            Assert.Equal(110, cost);
            string page = Play.Lines("/interact", "/screen");
            Assert.Contains("Kafra — ", page);
            Assert.Contains("200 m a leste", page);
            // Clicking the 110z button pays and moves the player: 150 − 110 = 40, landing within 5
            // units of the far stall.
            Assert.Contains("boa viagem!", Play.Lines("/click 110z"));
            Assert.Equal(40, Zeny);
            Assert.True(Vector3.Distance(Play.Player.transform.position, far) < 5f);

            // too little zeny: the button is disabled and the teleport itself refuses
            var back = Play.Player.transform.position;
            // With 40 zeny the 110z button does nothing, so the player's position is exactly as
            // before.
            Play.Lines("/interact", "/click 110z");
            Assert.Equal(back, Play.Player.transform.position);
            // Calling Teleport directly also refuses and charges nothing, so the zeny check is not
            // only in the button.
            Assert.Contains("Zeny insuficiente.", Teleport(Vector3.zero));
            Assert.Equal(40, Zeny);
        }
        finally { CleanUp(); }
    }

    static string Teleport(Vector3 to)
    {
        // Swaps Console.Out for a StringWriter to capture what Teleport prints. The finally block
        // puts the old writer back even if Teleport throws.
        var old = System.Console.Out;
        var sw = new System.IO.StringWriter();
        System.Console.SetOut(sw);
        try { KafraServices.Teleport(to); } finally { System.Console.SetOut(old); }
        return sw.ToString();
    }

    [Fact]
    public void TheKafraPageTravelsToADiscoveredPortalAndOdinsHall()
    {
        Play.NewCharacter();
        try
        {
            // On a new world the Kafra page shows that no portal has been discovered yet.
            Assert.Contains("Nenhum portal descoberto ainda", Play.Lines("/tick 3", "/spawn RO_KafraShop", "/interact", "/screen", "/inventory"));
            // After travelling to the meadows dungeon, the page lists its portal. The player is
            // then sent back to the origin to pay from there.
            Play.Lines("ro_dgtp meadows", "/tick 3", "/goto 0 0");
            var dng = Dungeons.All.First(d => d.Id == "meadows");
            var gate = DungeonSystem.GateTravelPoint(dng);
            // The expected price uses the same Cost function from the player's spot to the gate's
            // travel point. So "/click {cost}z" matches the button's label.
            long cost = KafraServices.Cost(Vector3.Distance(Play.Player.transform.position, gate));
            // no zeny: the button is disabled
            Assert.Contains("Covil dos Javalis", Play.Lines("/interact", "/screen", "/click " + cost + "z"));
            // With no zeny the click leaves the player at the origin; |x| + |z| stays under 1.
            Assert.True(Mathf.Abs(Play.Player.transform.position.x) + Mathf.Abs(Play.Player.transform.position.z) < 1f);
            Play.Lines("/inventory", "ro_addzeny 500", "/interact", "/click " + cost + "z");
            // With 500 added, the trip costs exactly the computed price and lands within 1 unit of
            // the gate.
            Assert.Equal(500 - cost, Zeny);
            Assert.True(Vector3.Distance(Play.Player.transform.position, gate) < 1f);

            Play.Lines("/goto 0 0");
            Assert.Contains("Salão de Odin: escolha um portal.", Play.Lines("/interact", "/click Ir ao Salão"));
            // Going to Odin's hall costs another 100: from 500 − cost down to 400 − cost.
            Assert.Equal(400 - cost, Zeny);
        }
        finally { CleanUp(); }
    }

    [Fact]
    public void FreeTeleportLetsTheWingCarryOre()
    {
        Play.NewCharacter();
        // Sets the bed at the origin, then walks 80 east carrying Iron. The wing refuses to fly
        // with ore and neither wing is used up.
        Play.Lines("/bed", "/goto 80 0", "/give Iron 5", "/give RO_ButterflyWing 2");
        Assert.Contains("Você carrega itens que não podem ser teleportados.", Play.Lines("/use RO_ButterflyWing"));
        Assert.Equal(2, Count("RO_ButterflyWing"));
        CleanUp();
        // Turns on FreeTeleport through the panel's server page instead of setting the config
        // value.
        Play.Lines("/key K", "/click Servidor", "/click Ligar", "/inventory");
        Assert.True(RoConfig.FreeTeleport.Value);
        Play.Lines("/use RO_ButterflyWing", "/tick 1");
        // With the setting on, the wing flies while Iron is carried: the player is back near the
        // bed at x < 5, and one wing is used.
        Assert.True(Play.Player.transform.position.x < 5f);
        Assert.Equal(1, Count("RO_ButterflyWing"));
    }

    [Fact]
    public void TheWalletShowsInTheHudAndNeverGoesBelowZero()
    {
        Play.NewCharacter();
        // The HUD shows 1234 with a thousands separator, as "1,234 z".
        Assert.Contains("1,234 z", Play.Lines("ro_addzeny 1234", "/tick 0.3", "/screen"));
        // Spending more than the balance fails and leaves all 1234 in place. Spending exactly the
        // balance succeeds and leaves 0.
        Assert.False(RoPlayer.TrySpendZeny(1235));
        Assert.Equal(1234, Zeny);
        Assert.True(RoPlayer.TrySpendZeny(1234));
        // Adding −50 to an empty wallet leaves it at 0, not at −50.
        RoPlayer.AddZeny(-50);
        Assert.Equal(0, Zeny);
    }
}
