/*
 * Keeps a client-side list of Kafra shop positions from the server, and prices and performs paid
 * teleports to them. RequestList sends a routed request. OnRequest answers it only on the server:
 * it scans the world for "RO_KafraShop" objects and sends their positions back to the asking peer.
 * OnReply then replaces Known and stamps LastReply. Both handlers are registered in a Game.Start
 * postfix. Two more postfixes force both IsTeleportable checks to true while FreeTeleport is on.
 */
using System.Collections.Generic;
using HarmonyLib;
using RagnarokValheim.UI;
using UnityEngine;

namespace RagnarokValheim.Core;

public static class KafraServices
{
    private const string ListRequestRpc = "RO_KafraListReq";
    private const string ListReplyRpc = "RO_KafraListRep";
    public const long HallCost = 100;
    public static readonly List<Vector3> Known = new();
    /// <summary>
    /// Stays -1 until the first reply arrives, then holds the Time.time of the latest reply, so
    /// callers can tell an empty list from one never fetched.
    /// </summary>
    public static float LastReply = -1f;

    public static void RequestList()
    {
        if (ZRoutedRpc.instance == null) return;
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, ListRequestRpc);
    }

    private static void OnRequest(long sender)
    {
        if (ZNet.instance == null || !ZNet.instance.IsServer() || ZDOMan.instance == null) return;
        var zdos = new List<ZDO>();
        int cursor = 0;
        // Each iterative call adds ZDOs to zdos and moves cursor on, and returns true once the
        // scan is done. The guard caps this at 1001 calls, so a scan still unfinished by then
        // sends a partial list.
        for (int guard = 0; guard <= 1000; guard++)
            if (ZDOMan.instance.GetAllZDOsWithPrefabIterative("RO_KafraShop", zdos, ref cursor)) break;
        var pkg = new ZPackage();
        // Wire format is an int count followed by one Vector3 per shop. OnReply reads them in the
        // same order.
        pkg.Write(zdos.Count);
        foreach (var z in zdos) pkg.Write(z.GetPosition());
        ZRoutedRpc.instance.InvokeRoutedRPC(sender, ListReplyRpc, pkg);
    }

    private static void OnReply(long sender, ZPackage pkg)
    {
        // Each reply replaces the whole list rather than merging into it.
        Known.Clear();
        int n = pkg.ReadInt();
        for (int i = 0; i < n; i++) Known.Add(pkg.ReadVector3());
        LastReply = Time.time;
    }

    /// <summary>
    /// The base fee plus whole 20 m steps times the per-20 m rate, which is rounded and clamped to
    /// at least 1. Example: 130 m at rate 2.4 gives 130/20 = 6.5, truncated to 6, and rate 2, so
    /// 100 + 12 = 112.
    /// </summary>
    public static long Cost(float distance) => HallCost + (long)(distance / 20f) * Mathf.Max(1, Mathf.RoundToInt(RoConfig.KafraTeleportCostPer20m.Value));

    public static string Label(Vector3 from, Vector3 to)
    {
        string biome = WorldGenerator.instance != null ? RoPanel.BiomeName(WorldGenerator.instance.GetBiome(to)) : "";
        return $"Kafra — {biome} ({Guide.Direction(from, to)})";
    }

    public static bool Teleport(Vector3 target)
    {
        Player p = Player.m_localPlayer;
        if (p == null) return false;
        float d = Vector3.Distance(p.transform.position, target);
        // Zeny is charged before travel, so a failed charge leaves the player where they are.
        if (!RoPlayer.TrySpendZeny(Cost(d)))
        {
            RoPlayer.Center("Zeny insuficiente.");
            return false;
        }
        // Lands 2.5 m off on both horizontal axes and 1 m above the recorded shop position, not on
        // it.
        Vector3 dest = target + new Vector3(2.5f, 1.0f, 2.5f);
        DungeonSystem.TravelTo(dest);
        RoPlayer.Center("<color=#ffd780>Kafra: boa viagem!</color>");
        return true;
    }

    [HarmonyPatch(typeof(Inventory), "IsTeleportable")]
    private static class InventoryTeleportPatch
    {
        /// <summary>
        /// Only ever raises the result to true; it never blocks a teleport the game allows.
        /// </summary>
        private static void Postfix(ref bool __result)
        {
            if (RoConfig.FreeTeleport.Value) __result = true;
        }
    }

    [HarmonyPatch(typeof(Humanoid), "IsTeleportable")]
    private static class HumanoidTeleportPatch
    {
        private static void Postfix(ref bool __result)
        {
            if (RoConfig.FreeTeleport.Value) __result = true;
        }
    }

    [HarmonyPatch(typeof(Game), "Start")]
    private static class GameStartPatch
    {
        private static void Postfix()
        {
            ZRoutedRpc.instance.Register(ListRequestRpc, new System.Action<long>(OnRequest));
            ZRoutedRpc.instance.Register<ZPackage>(ListReplyRpc, OnReply);
        }
    }
}
