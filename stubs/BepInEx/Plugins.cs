// Stand-in for BepInEx (the plug-in loader): plug-in base class, attributes, paths, chainloader and log sources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    public static class Paths
    {
        public static string BepInExRootPath { get; private set; }
        public static string ConfigPath { get; private set; }
        static Paths() { SetRoot(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx")); }
        /// <summary>The host picks the folder: root = dir, config = dir/config.</summary>
        public static void SetRoot(string dir) { BepInExRootPath = Path.GetFullPath(dir); ConfigPath = Path.Combine(BepInExRootPath, "config"); }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// This holds the attribute itself, while in BepInEx Info is a PluginInfo whose Metadata is
        /// this attribute.
        /// </summary>
        public BepInPlugin Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Info = GetType().GetCustomAttribute<BepInPlugin>() ?? throw new InvalidOperationException(GetType() + " has no BepInPlugin attribute");
            Logger = BepInEx.Logging.Logger.CreateLogSource(Info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.GUID + ".cfg"), false);
        }
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>
    /// Unlike BepInEx, which adds every plug-in to one shared manager GameObject after ordering
    /// them by BepInDependency, this stub gives each plug-in its own GameObject and ignores
    /// dependencies.
    /// </summary>
    public static class Chainloader
    {
        /// <summary>Adds every [BepInPlugin] class of the assembly to a GameObject of its own (its Awake runs).</summary>
        public static List<BaseUnityPlugin> Load(Assembly asm)
        {
            var list = new List<BaseUnityPlugin>();
            foreach (Type t in asm.GetTypes().Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.IsDefined(typeof(BepInPlugin))))
            {
                var go = new GameObject(t.GetCustomAttribute<BepInPlugin>().Name);
                list.Add((BaseUnityPlugin)go.AddComponent(t));
            }
            return list;
        }
    }
}

namespace BepInEx.Logging
{
    [Flags] public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }

    /// <summary>Writes "[Level: Source] text" lines to standard output.</summary>
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        /// <summary>
        /// This goes straight to standard output, while BepInEx passes each entry to its registered
        /// log listeners.
        /// </summary>
        public void Log(LogLevel level, object data) => System.Console.Out.WriteLine($"[{level}: {SourceName}] {data}");
        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
