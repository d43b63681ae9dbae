// Stand-in for the game's HUD, console and text: messages, damage numbers, console commands and localization go to standard output.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;

    void Awake() => instance = this;

    /// <summary>
    /// icon is ignored and nothing is drawn on screen.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool localize = true)
    {
        if (localize) text = Localization.instance.Localize(text);
        System.Console.Out.WriteLine("[" + type + "] " + text + (amount > 1 ? " x" + amount : ""));
    }
}

public class DamageText : MonoBehaviour
{
    public enum TextType { Normal, Resistant, Weak, Immune, Heal, TooHard, Blocked, Bonus }
    public static DamageText instance;

    void Awake() => instance = this;

    public void ShowText(TextType type, Vector3 pos, float dmg, bool player = false) => ShowText(type, pos, dmg.ToString("0"), player);
    public void ShowText(TextType type, Vector3 pos, string text, bool player = false)
        => System.Console.Out.WriteLine("[" + type + (player ? " on player" : "") + "] " + text);
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public bool m_userHidden;

    void Awake() => instance = this;
    public static bool IsUserHidden() => instance != null && instance.m_userHidden;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;

    void Awake() => instance = this;
    public bool HasFocus() => m_focused;
}

/// <summary>The game's console: commands by name (args[0] is the name), Print to standard output.</summary>
public class Terminal : MonoBehaviour
{
    public class ConsoleCommand
    {
        public string Command, Description;
        public Action<string[]> Run;
    }

    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Registers a command (used by the mod library's command manager).</summary>
    public static void AddCommand(string name, string help, Action<string[]> run)
        => commands[name] = new ConsoleCommand { Command = name, Description = help, Run = run };

    public void Print(string text) => System.Console.Out.WriteLine(text);

    /// <summary>
    /// skipAllowedCheck is ignored, so any registered command runs, where the game refuses some
    /// commands unless cheats are allowed.
    /// </summary>
    public bool TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        var args = (text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return false;
        if (!commands.TryGetValue(args[0], out var cmd))
        {
            if (!silentFail) Print("Unknown command: " + args[0]);
            return false;
        }
        try { cmd.Run(args); }
        catch (Exception e) { Debug.LogException(e); }
        return true;
    }
}

public class Console : Terminal
{
    public static Console instance;
    public bool m_visible;

    void Awake() => instance = this;
    public static bool IsVisible() => instance != null && instance.m_visible;
}

/// <summary>Replaces the $tokens it knows (AddWord); anything else stays as given.</summary>
public class Localization
{
    static Localization s_instance;
    public static Localization instance => s_instance ??= new Localization();
    readonly Dictionary<string, string> m_words = new Dictionary<string, string>();
    static readonly Regex s_token = new Regex(@"\$\w+");

    public void AddWord(string key, string value) => m_words[key.TrimStart('$')] = value;

    public string Localize(string text)
        => string.IsNullOrEmpty(text) ? text : s_token.Replace(text, m => m_words.TryGetValue(m.Value.Substring(1), out var w) ? w : m.Value);
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public bool m_visible;

    void Awake() => instance = this;
    public static bool IsVisible() => instance != null && instance.m_visible;
}

public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    public bool m_visible;

    void Awake() => instance = this;
    public static bool IsVisible() => instance != null && instance.m_visible;
}

/// <summary>Follows the local player from behind; AddShake keeps the strongest shake felt within its range.</summary>
public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public float m_distance = 4f, m_shake;
    /// <summary>Host: how far the camera looks up (degrees; negative looks down).</summary>
    public float m_pitch;

    void Awake() => instance = this;

    void LateUpdate()
    {
        var p = Player.m_localPlayer;
        if (p != null)
        {
            transform.rotation = p.transform.rotation * Quaternion.Euler(-m_pitch, 0f, 0f);
            transform.position = p.transform.position + Vector3.up * 2f - p.transform.forward * m_distance;
        }
        m_shake = Mathf.Max(0f, m_shake - Time.deltaTime);
    }

    /// <summary>
    /// continous is ignored in this stub.
    /// </summary>
    public void AddShake(Vector3 point, float range, float strength, bool continous)
    {
        float d = Vector3.Distance(point, transform.position);
        if (d < range) m_shake = Mathf.Max(m_shake, strength * (1f - d / range));
    }
}
