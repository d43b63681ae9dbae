// Stand-in for the game's world start-up (host API): the managers in the game's order, plus host verbs for night, map and inventory.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class GameWorld
{
    /// <summary>The GUI canvas that holds the inventory, store, map and HUD objects.</summary>
    public static GameObject GuiRoot;

    /// <summary>
    /// Starts the world once: its ObjectDB, WorldGenerator and the terrain, ZNet (server), ZRoutedRpc, ZDOMan, ZoneSystem, EnvMan, Game, then the GUI
    /// (InventoryGui, Hud, Minimap, MessageHud, Chat, Console, StoreGui, DamageText, Menu, TextInput), Localization and
    /// GameCamera; then runs the world's first frame, in which Game.Start runs (the plug-in registers its RPCs there).
    /// </summary>
    public static void StartWorld()
    {
        if (ZNet.instance != null) return;
        LoadWorldObjectDB();
        new WorldGenerator();
        Make<HeightmapCollider>("Terrain");
        Make<ZNet>("_NetWork");
        new ZRoutedRpc(true);
        new ZDOMan();
        Make<ZoneSystem>("_ZoneSystem");
        Make<EnvMan>("_EnvMan");
        Make<Game>("_GameMain");
        GuiRoot = new GameObject("GUI", typeof(RectTransform), typeof(Canvas));
        Gui<InventoryGui>("Inventory_screen");
        Gui<Hud>("hud");
        Gui<Minimap>("Minimap");
        Gui<MessageHud>("MessageHud");
        Gui<Chat>("Chat");
        Gui<Console>("Console");
        Gui<StoreGui>("Store_Screen");
        Gui<DamageText>("DamageText");
        Gui<Menu>("Menu");
        Gui<TextInput>("TextInput");
        _ = Localization.instance;
        Make<GameCamera>("Main Camera");
        Frame.Run();
    }

    /// <summary>Host: night (true) or day (false).</summary>
    public static void SetNight(bool night) => EnvMan.instance.SetNight(night);

    /// <summary>Host: opens the large map (or back to the small one).</summary>
    public static void OpenMap(bool open = true) => Minimap.instance.SetMapMode(open ? Minimap.MapMode.Large : Minimap.MapMode.Small);

    /// <summary>Host: opens the inventory if closed, else closes it; returns whether it is open now.</summary>
    public static bool ToggleInventory()
    {
        if (InventoryGui.IsVisible()) InventoryGui.instance.Hide();
        else InventoryGui.instance.Show(null);
        return InventoryGui.IsVisible();
    }

    static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();
    static T Gui<T>(string name) where T : Component => Ui(name, GuiRoot.transform).gameObject.AddComponent<T>();

    internal static RectTransform Ui(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    internal static Text Label(Transform parent, string text)
    {
        var t = Ui("Text", parent).gameObject.AddComponent<Text>();
        t.text = text;
        return t;
    }

    internal static Button Button(Transform parent, string text, UnityAction onClick)
    {
        var go = Ui(text, parent).gameObject;
        var b = go.AddComponent<Button>();
        b.targetGraphic = go.AddComponent<Image>();
        b.onClick.AddListener(onClick);
        Label(go.transform, text);
        return b;
    }

    internal static Sprite MakeSprite(string name)
    {
        var s = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        s.name = name;
        return s;
    }
}
