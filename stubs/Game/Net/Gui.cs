// Stand-in for the game's GUI windows: inventory (with its info-panel tabs), store and trader, minimap with pins, tooltips.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITooltip : MonoBehaviour
{
    public string m_topic = "", m_text = "";
    public GameObject m_tooltipPrefab;
    public void Set(string topic, string text) { m_topic = topic; m_text = text; }
}

/// <summary>
/// The inventory screen. Awake builds its layout: a root (shown by Show) holding the player panel and the info panel,
/// whose tab buttons (horizontal layout) call OnOpenSkills / OnOpenTexts / OnOpenTrophies as persistent listeners.
/// </summary>
public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RectTransform m_player;
    public GameObject m_infoPanel;
    GameObject m_root;
    Text m_items, m_page;
    Container m_currentContainer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        instance = this;
        m_root = GameWorld.Ui("root", transform).gameObject;
        m_root.SetActive(false);
        m_player = GameWorld.Ui("Player", m_root.transform);
        m_items = GameWorld.Label(m_player, "");
        m_infoPanel = GameWorld.Ui("Info", m_root.transform).gameObject;
        var tabs = GameWorld.Ui("Tabs", m_infoPanel.transform);
        tabs.gameObject.AddComponent<HorizontalLayoutGroup>();
        m_page = GameWorld.Label(m_infoPanel.transform, "");
        var tooltip = GameWorld.Ui("InventoryTooltip", transform).gameObject;
        tooltip.SetActive(false);
        GameWorld.Label(tooltip.transform, "");
        var bg = GameWorld.MakeSprite("tab_bg");
        Tab(tabs, "Skills", nameof(OnOpenSkills), OnOpenSkills, bg, tooltip);
        Tab(tabs, "Texts", nameof(OnOpenTexts), OnOpenTexts, bg, tooltip);
        Tab(tabs, "Trophies", nameof(OnOpenTrophies), OnOpenTrophies, bg, tooltip);
    }

    void Tab(Transform parent, string label, string method, Action call, Sprite bg, GameObject tooltip)
    {
        var go = GameWorld.Ui(label, parent).gameObject;
        var img = go.AddComponent<Image>();
        img.sprite = bg;
        var button = go.AddComponent<Button>();
        button.targetGraphic = img;
        button.onClick.AddPersistentListener(this, method, call);
        var tip = go.AddComponent<UITooltip>();
        tip.Set("$inventory_" + label.ToLowerInvariant(), "");
        tip.m_tooltipPrefab = tooltip;
        GameWorld.Ui("Icon", go.transform).gameObject.AddComponent<Image>().sprite = GameWorld.MakeSprite(label + "_icon");
        GameWorld.Ui("Label", go.transform).gameObject.AddComponent<TextMeshProUGUI>().text = label;
    }

    public void OnOpenSkills() => m_page.text = "Skills";
    public void OnOpenTexts() => m_page.text = "Texts";
    public void OnOpenTrophies() => m_page.text = "Trophies";

    // While open, the player panel lists what the local player carries.
    void Update()
    {
        var p = Player.m_localPlayer;
        if (!IsVisible() || p == null) return;
        var sb = new StringBuilder("Inventory:");
        foreach (var i in p.GetInventory().GetAllItems())
            sb.Append("\n").Append(Localization.instance.Localize(i.m_shared.m_name)).Append(" x").Append(i.m_stack).Append(i.m_equipped ? " (equipped)" : "");
        m_items.text = sb.ToString();
    }

    public static bool IsVisible() => instance != null && instance.m_root != null && instance.m_root.activeSelf;
    /// <summary>
    /// activeGroup is ignored and the container is only stored, not listed, where the game's
    /// inventory screen also shows the container's contents.
    /// </summary>
    public void Show(Container container, int activeGroup = 1) { m_currentContainer = container; m_root.SetActive(true); Update(); }
    public void Hide() { m_currentContainer = null; m_root.SetActive(false); }
}

public class Trader : MonoBehaviour
{
    [Serializable]
    public class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack = 1, m_price = 100;
        public string m_requiredGlobalKey = "", m_name = "", m_tooltip = "", m_buyKey = "", m_incrementKey = "";
    }

    public string m_name = "Trader";
    public List<TradeItem> m_items = new List<TradeItem>();

    public List<TradeItem> GetAvailableItems() => m_items.FindAll(i => i.m_prefab != null &&
        (string.IsNullOrEmpty(i.m_requiredGlobalKey) || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(i.m_requiredGlobalKey))));

    /// <summary>
    /// OnBought ignores the item, and both handlers print a fixed line to standard output, where
    /// the game's trader speaks a random line and plays effects.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnBought(TradeItem item) => System.Console.Out.WriteLine("[" + Localization.instance.Localize(m_name) + "] Thank you for buying.");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSold() => System.Console.Out.WriteLine("[" + Localization.instance.Localize(m_name) + "] A fine trade.");
}

/// <summary>
/// The store window: the trader's available items as buttons (a click selects one), "Buy", "Sell" and "Leave".
/// Buying adds the item and removes the price in coins; selling removes the first sellable item and adds its value in coins.
/// </summary>
public class StoreGui : MonoBehaviour
{
    public const string CoinPrefab = "Coins";
    public static StoreGui instance;
    public GameObject m_rootPanel;
    public Trader m_trader;
    Trader.TradeItem m_selectedItem;
    Transform m_list;
    Text m_title, m_coins, m_selected, m_sell;

    void Awake()
    {
        instance = this;
        m_rootPanel = GameWorld.Ui("Store", transform).gameObject;
        m_rootPanel.SetActive(false);
        var t = m_rootPanel.transform;
        m_title = GameWorld.Label(t, "");
        m_coins = GameWorld.Label(t, "");
        m_list = GameWorld.Ui("Items", t);
        m_list.gameObject.AddComponent<VerticalLayoutGroup>();
        m_selected = GameWorld.Label(t, "");
        m_sell = GameWorld.Label(t, "");
        GameWorld.Button(t, "Buy", BuySelectedItem);
        GameWorld.Button(t, "Sell", SellItem);
        GameWorld.Button(t, "Leave", Hide);
    }

    public static bool IsVisible() => instance != null && instance.m_rootPanel != null && instance.m_rootPanel.activeSelf;

    public void Show(Trader trader)
    {
        m_trader = trader;
        m_selectedItem = null;
        m_rootPanel.SetActive(true);
        FillList();
    }

    public void Hide() { m_trader = null; m_rootPanel.SetActive(false); }

    void FillList()
    {
        for (int i = m_list.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(m_list.GetChild(i).gameObject);
        if (m_trader == null) return;
        m_title.text = Localization.instance.Localize(m_trader.m_name);
        var items = m_trader.GetAvailableItems();
        if (m_selectedItem == null || !items.Contains(m_selectedItem)) m_selectedItem = items.Count > 0 ? items[0] : null;
        foreach (var item in items)
        {
            var it = item;
            GameWorld.Button(m_list, ItemLabel(it), () => m_selectedItem = it);
        }
        Update();
    }

    /// <summary>Selects the index-th available item, as a click on its row does.</summary>
    public void SelectItem(int index, bool center)
    {
        var items = m_trader != null ? m_trader.GetAvailableItems() : new List<Trader.TradeItem>();
        if (index >= 0 && index < items.Count) m_selectedItem = items[index];
    }

    static string ItemLabel(Trader.TradeItem i) =>
        Localization.instance.Localize(i.m_prefab.m_itemData.m_shared.m_name) + (i.m_stack > 1 ? " x" + i.m_stack : "") + " (" + i.m_price + ")";

    void Update()
    {
        if (!IsVisible()) return;
        if (m_trader == null) { Hide(); return; }
        m_coins.text = "Coins: " + GetPlayerCoins();
        m_selected.text = m_selectedItem != null ? "Selected: " + ItemLabel(m_selectedItem) : "Nothing to buy";
        var sell = GetSellableItem();
        m_sell.text = sell != null ? "Sell: " + Localization.instance.Localize(sell.m_shared.m_name) + " x" + sell.m_stack + " (" + sell.m_shared.m_value * sell.m_stack + ")" : "Nothing to sell";
    }

    static string CoinName()
    {
        var go = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(CoinPrefab) : null;
        var drop = go != null ? go.GetComponent<ItemDrop>() : null;
        return drop != null ? drop.m_itemData.m_shared.m_name : "$item_coins";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetPlayerCoins() => Player.m_localPlayer != null ? Player.m_localPlayer.GetInventory().CountItems(CoinName()) : 0;

    public bool CanAfford(Trader.TradeItem item) => GetPlayerCoins() >= item.m_price;

    static void Message(string text) { if (MessageHud.instance != null) MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BuySelectedItem()
    {
        var player = Player.m_localPlayer;
        if (m_selectedItem == null || m_trader == null || player == null) return;
        if (!CanAfford(m_selectedItem)) { Message("Not enough coins"); return; }
        var inv = player.GetInventory();
        var data = m_selectedItem.m_prefab.m_itemData;
        int stack = Mathf.Min(m_selectedItem.m_stack, data.m_shared.m_maxStackSize);
        if (inv.AddItem(m_selectedItem.m_prefab.gameObject.name, stack, data.m_quality, data.m_variant, 0L, "", false) == null)
        { Message("Inventory full"); return; }
        inv.RemoveItem(CoinName(), m_selectedItem.m_price, -1, true);
        m_trader.OnBought(m_selectedItem);
        Message("Bought " + Localization.instance.Localize(data.m_shared.m_name) + " x" + stack);
    }

    /// <summary>The first item carried that has a value (coins and equipped items excluded).</summary>
    public ItemDrop.ItemData GetSellableItem()
    {
        var p = Player.m_localPlayer;
        if (p == null) return null;
        string coins = CoinName();
        foreach (var i in p.GetInventory().GetAllItems())
            if (i.m_shared.m_value > 0 && !i.m_equipped && i.m_shared.m_name != coins) return i;
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SellItem()
    {
        var item = GetSellableItem();
        if (item == null || m_trader == null) return;
        int value = item.m_shared.m_value * item.m_stack;
        var inv = Player.m_localPlayer.GetInventory();
        inv.RemoveItem(item);
        inv.AddItem(CoinPrefab, value, 1, 0, 0L, "", false, false);
        m_trader.OnSold();
        Message("Sold " + Localization.instance.Localize(item.m_shared.m_name) + " x" + item.m_stack + " for " + value);
    }
}

/// <summary>The map: pins, and the large map (open or not). Pin elements (icon + name) live under the large map.</summary>
public class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Death, Bed, Icon4, Shout, None, Boss, Player, RandomEvent, Ping, EventArea }

    public class PinData
    {
        public string m_name = "";
        public PinType m_type;
        public Sprite m_icon;
        public Vector3 m_pos;
        public bool m_save, m_checked;
        public long m_ownerID;
        public Splatform.PlatformUserID m_author;
        public RectTransform m_uiElement;
        public Image m_iconElement;
    }

    public static Minimap instance;
    public MapMode m_mode = MapMode.Small;
    /// <summary>World metres per screen pixel on the large map, centred on the local player.</summary>
    public float m_largeZoom = 2f;
    public GameObject m_largeRoot;
    RectTransform m_pinRoot;
    readonly List<PinData> m_pins = new List<PinData>();
    bool m_pinUpdateRequired;

    void Awake()
    {
        instance = this;
        m_largeRoot = GameWorld.Ui("large", transform).gameObject;
        m_largeRoot.SetActive(false);
        m_pinRoot = GameWorld.Ui("pins", m_largeRoot.transform);
    }

    public static bool IsOpen() => instance != null && instance.m_mode == MapMode.Large;

    public void SetMapMode(MapMode mode)
    {
        m_mode = mode;
        m_largeRoot.SetActive(mode == MapMode.Large);
        m_pinUpdateRequired = true;
    }

    /// <summary>
    /// m_icon is left null here, so a pin's image has no sprite until something sets it; the game
    /// picks the icon from the pin type.
    /// </summary>
    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0L, Splatform.PlatformUserID author = default)
    {
        var pin = new PinData { m_pos = pos, m_type = type, m_name = name ?? "", m_save = save, m_checked = isChecked, m_ownerID = ownerID, m_author = author };
        m_pins.Add(pin);
        m_pinUpdateRequired = true;
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        if (pin == null) return;
        if (pin.m_uiElement != null) UnityEngine.Object.Destroy(pin.m_uiElement.gameObject);
        pin.m_uiElement = null; pin.m_iconElement = null;
        m_pins.Remove(pin);
    }

    public List<PinData> GetPins() => m_pins;

    Vector3 Center() => Player.m_localPlayer != null ? Player.m_localPlayer.transform.position : Vector3.zero;

    Vector3 ScreenToWorldPoint(Vector3 mousePos)
    {
        var c = Center();
        return new Vector3(c.x + (mousePos.x - Screen.width / 2f) * m_largeZoom, 0f, c.z + (mousePos.y - Screen.height / 2f) * m_largeZoom);
    }

    // A pin update rebuilds every pin element (taking each pin's current icon); each frame the elements follow the pins.
    void Update()
    {
        if (m_pinUpdateRequired)
        {
            m_pinUpdateRequired = false;
            foreach (var pin in m_pins)
            {
                if (pin.m_uiElement != null) UnityEngine.Object.Destroy(pin.m_uiElement.gameObject);
                pin.m_uiElement = GameWorld.Ui("pin", m_pinRoot);
                pin.m_iconElement = pin.m_uiElement.gameObject.AddComponent<Image>();
                pin.m_iconElement.sprite = pin.m_icon;
                GameWorld.Label(pin.m_uiElement, pin.m_name);
            }
        }
        var c = Center();
        foreach (var pin in m_pins)
            if (pin.m_uiElement != null) pin.m_uiElement.anchoredPosition = new Vector2((pin.m_pos.x - c.x) / m_largeZoom, (pin.m_pos.z - c.z) / m_largeZoom);
    }
}
