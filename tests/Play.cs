// Test helper: starts the plug-in through the same boot as the example and plays lines,
// returning what the player would read on standard output.
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    public static Player Player => Boot.Start(typeof(RagnarokValheim.Plugin).Assembly, Path.Combine(Path.GetTempPath(), "ro-tests", "BepInEx"));

    /// <summary>Leaves the world and enters it with a new character (a new Novice), for a test of its own.</summary>
    public static Player NewCharacter()
    {
        _ = Player;
        ZNetScene.instance.Destroy(Boot.Player.gameObject);
        UnityEngine.Frame.Run();
        return Boot.Player = GameWorld.SpawnPlayer();
    }

    /// <summary>Runs each line as the example does and returns everything printed meanwhile.</summary>
    public static string Lines(params string[] lines)
    {
        _ = Player;
        var old = System.Console.Out;
        var sw = new StringWriter();
        System.Console.SetOut(sw);
        try { foreach (var l in lines) Boot.Line(l); }
        finally { System.Console.SetOut(old); }
        return sw.ToString();
    }
}
