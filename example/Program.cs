// The start: boots the plug-in in the stand-in host, then reads the player's lines from standard
// input (a console command, or a host verb starting with '/'); one frame runs after each line.
using System.IO;

public static class Program
{
    public static void Main()
    {
        Boot.Start(typeof(RagnarokValheim.Plugin).Assembly, Path.Combine(Directory.GetCurrentDirectory(), "run", "BepInEx"));
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
            System.Console.WriteLine("> " + line.Trim());
            Boot.Line(line);
        }
    }
}
