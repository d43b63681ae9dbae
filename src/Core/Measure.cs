/*
 * Gathers combat figures while On and writes a one-minute summary line to a CSV file and the log,
 * then starts a new window. Dealt and TakenDamage add to the totals. Dealt also records the first
 * time each target was hit. The OnDeath prefix turns that time into a time-to-kill and a
 * per-prefab kill count, and only for targets that Dealt saw. Healing is the rise in the Journal
 * "heal" counter since the window began. All state is static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using HarmonyLib;
using UnityEngine;
using RagnarokValheim.UI;

namespace RagnarokValheim.Core;

// Medição de balanceamento: dano/cura/dano recebido por segundo, tempo médio para matar,
// abates — um resumo por minuto em RagnarokValheim_Medicao.csv e no log.
public class Measure : MonoBehaviour
{
    public static bool On;
    /// <summary>
    /// The CSV sits in the folder one level above the BepInEx root.
    /// </summary>
    public static string FilePath => Path.GetFullPath(Path.Combine(BepInEx.Paths.BepInExRootPath, "..", "RagnarokValheim_Medicao.csv"));

    public static void Toggle()
    {
        On = !On;
        // Toggling either way restarts the window. _start is -1 until the first toggle, so Update
        // does nothing before then.
        Reset();
        RoPlayer.Center(On ? "Medição ligada: um resumo por minuto vai para " + Path.GetFileName(FilePath) : "Medição desligada.");
    }

    private static void Reset()
    {
        _dealt = _taken = 0;
        _kills = 0;
        _start = Time.time;
        _healStart = Journal.Get("heal");
        Ttk.Clear();
        KillsByName.Clear();
    }

    public static void Dealt(Character target, float amount)
    {
        if (!On || target == null) return;
        _dealt += amount;
        int id = target.GetInstanceID();
        // Only the first hit per target instance is kept. FirstHit survives Reset, so a kill in a
        // new window can count from a hit made in an earlier one.
        if (!FirstHit.ContainsKey(id)) FirstHit[id] = Time.time;
    }

    public static void TakenDamage(float amount)
    {
        if (On) _taken += amount;
    }

    [HarmonyPatch(typeof(Character), "OnDeath")]
    private static class DeathPatch
    {
        private static void Prefix(Character __instance)
        {
            if (!On || __instance == null || __instance.IsPlayer()) return;
            int id = __instance.GetInstanceID();
            // Deaths of targets never hit through Dealt are not counted as kills.
            if (!FirstHit.TryGetValue(id, out float t0)) return;
            FirstHit.Remove(id);
            Ttk.Add(Time.time - t0);
            _kills++;
            string what = Utils.GetPrefabName(__instance.gameObject);
            // A missing name reads as 0, so the first kill stores 1.
            KillsByName.TryGetValue(what, out int n);
            KillsByName[what] = n + 1;
        }
    }

    private static float _start = -1f, _dealt, _taken;
    private static long _healStart;
    private static int _kills;
    private static readonly Dictionary<int, float> FirstHit = new();
    private static readonly List<float> Ttk = new();
    private static readonly Dictionary<string, int> KillsByName = new();

    private void Update()
    {
        if (!On || _start < 0f || Time.time - _start < 60f) return;
        Player p = Player.m_localPlayer;
        // Without a player or RoPlayer.Data, the finished window is discarded without writing.
        if (p == null || RoPlayer.Data == null) { Reset(); return; }
        // dt is at least 60 s here. Example: 3000 damage over 60 s is written as 50.0 per second.
        float dt = Time.time - _start;
        float meanTtk = 0;
        foreach (float v in Ttk) meanTtk += v;
        if (Ttk.Count > 0) meanTtk /= Ttk.Count;
        RoData d = RoPlayer.Data;
        string biome = WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(p.transform.position).ToString() : "";
        var kills = new StringBuilder();
        foreach (var kv in KillsByName) kills.Append(kv.Key).Append(" x").Append(kv.Value).Append(' ');
        // Fields are separated by ";" in the same order as the header. The kill list uses "name
        // xN" entries separated by spaces.
        string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm") + ";" + d.JobId + ";" + d.BaseLevel + ";" + biome + ";" +
                      (_dealt / dt).ToString("0.0") + ";" + ((Journal.Get("heal") - _healStart) / dt).ToString("0.0") + ";" +
                      (_taken / dt).ToString("0.0") + ";" + _kills + ";" + meanTtk.ToString("0.0") + ";" +
                      p.GetMaxHealth().ToString("0") + ";" + kills.ToString().Trim();
        try
        {
            // The header is written only when the file does not exist yet. Later lines are
            // appended as UTF-8 without a BOM.
            bool header = !File.Exists(FilePath);
            using var w = new StreamWriter(FilePath, true, new UTF8Encoding(false));
            if (header) w.WriteLine("hora;classe;nivel;bioma;dano_por_s;cura_por_s;dano_recebido_por_s;abates;tempo_medio_para_matar_s;hp_max;monstros");
            w.WriteLine(line);
        }
        catch (Exception e) { Plugin.Log.LogWarning($"Medição: {e.Message}"); }
        // The line is logged even when the file write failed.
        Plugin.Log.LogInfo($"Medição: {line}");
        Reset();
    }
}
