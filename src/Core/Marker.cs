/*
 * Lets the local player mark what they aim at and shows marks received from the network. Update
 * reads the marker key behind a 1 s cooldown. It casts a ray from the camera, takes the nearest
 * hit that is not the player's own body, and broadcasts its position and a "name|label" string.
 * OnPing turns each received mark into a cyan point light, a minimap pin and a Mark entry. Marks
 * is static and shared by every Marker instance. Update also expires entries after 30 s and floats
 * their text during the first 15 s.
 */
using System.Collections.Generic;
using HarmonyLib;
using RagnarokValheim.UI;
using UnityEngine;

namespace RagnarokValheim.Core;

// Marcação no mundo: cada um marca onde mira; todos veem a marca por 30 s, com luz no chão e pino no mapa.
public class Marker : MonoBehaviour
{
    private const string Rpc = "RO_Ping";
    private static readonly List<Mark> Marks = new();
    /// <summary>
    /// Time.time before which another mark cannot be sent. Each accepted press pushes it 1 s ahead.
    /// </summary>
    private float _cooldown;

    private class Mark
    {
        public GameObject Go;
        public Minimap.PinData Pin;
        public float Until;
        public float NextText;
        public Vector3 Pos;
        public string Text;
    }

    private void Update()
    {
        Player p = Player.m_localPlayer;

        // The key is ignored while the inventory, menu, console or map is open, or while chat has
        // focus, so typing never sends a mark.
        if (p != null && Time.time > _cooldown && RoConfig.KeyDown(RoConfig.MarkerKey.Value) &&
            !InventoryGui.IsVisible() && !Menu.IsVisible() && (Chat.instance == null || !Chat.instance.HasFocus()) &&
            !Console.IsVisible() && !Minimap.IsOpen() && GameCamera.instance != null)
        {
            _cooldown = Time.time + 1f;
            Transform cam = GameCamera.instance.transform;
            RaycastHit best = default;
            bool found = false;
            float nearest = float.MaxValue;
            // RaycastAll returns hits in no set order, so the loop picks the nearest itself. The
            // range is 400 m on all layers, with triggers ignored.
            foreach (var hit in Physics.RaycastAll(cam.position, cam.forward, 400f, -1, QueryTriggerInteraction.Ignore))
                if (hit.collider != null && hit.collider.GetComponentInParent<Player>() != p && hit.distance < nearest)
                {
                    nearest = hit.distance;
                    best = hit;
                    found = true;
                }

            if (found)
            {
                Character c = best.collider.GetComponentInParent<Character>();
                // Non-player creatures are labelled "Alvo: " plus their localized name. Players
                // and plain ground get "Aqui!". A character hit uses the character's position, not
                // the hit point.
                string what = c != null && !c.IsPlayer() ? "Alvo: " + Localization.instance.Localize(c.GetHoverName()) : "Aqui!";
                Vector3 pos = c != null ? c.transform.position : best.point;
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, Rpc, pos, p.GetPlayerName() + "|" + what);
            }
        }

        // Vida útil da marca e texto sobre ela a cada 1,5 s nos primeiros 15 s.
        for (int i = Marks.Count - 1; i >= 0; i--)
        {
            // Walking the list from the end lets RemoveAt drop an expired mark without skipping
            // the next one.
            Mark m = Marks[i];
            if (Time.time > m.Until)
            {
                if (m.Go != null) Destroy(m.Go);
                if (m.Pin != null && Minimap.instance != null) Minimap.instance.RemovePin(m.Pin);
                Marks.RemoveAt(i);
            }
            else if (Time.time > m.NextText && Time.time < m.Until - 15f && DamageText.instance != null)
            {
                // NextText starts at 0, so text shows on the first frame, then every 1.5 s while
                // Time.time < Until - 15. With Until = t0 + 30 that covers t0 to t0 + 15, about
                // ten texts.
                m.NextText = Time.time + 1.5f;
                DamageText.instance.ShowText(DamageText.TextType.Bonus, m.Pos + Vector3.up * 2.5f, m.Text);
            }
        }
    }

    private static void OnPing(long sender, Vector3 pos, string info)
    {
        Player p = Player.m_localPlayer;
        if (p == null) return;
        // A string without '|' leaves what empty, so the notice reads "who marcou:  (…)".
        string[] parts = info.Split('|');
        string who = parts[0], what = parts.Length > 1 ? parts[1] : "";

        var go = new GameObject("RO_Mark");
        // The light sits 1.5 m above the mark, while the floating text sits 2.5 m above it.
        go.transform.position = pos + Vector3.up * 1.5f;
        Light l = go.AddComponent<Light>();
        l.type = LightType.Point;
        l.color = new Color(0.30f, 0.90f, 1.00f);
        l.range = 8f;
        l.intensity = 3f;
        l.shadows = LightShadows.None;

        // Every mark lives 30 s from the moment it arrives on this client, not from when it was
        // sent.
        var mark = new Mark { Go = go, Pos = pos, Text = who + ": " + what, Until = Time.time + 30f };
        if (Minimap.instance != null)
            mark.Pin = Minimap.instance.AddPin(pos, Minimap.PinType.Ping, who, false, false);
        Marks.Add(mark);
        RoPlayer.Notify($"<color=#70e0ff>{who} marcou: {what} ({Guide.Direction(p.transform.position, pos)})</color>");
    }

    [HarmonyPatch(typeof(Game), "Start")]
    private static class GameStartPatch
    {
        private static void Postfix() => ZRoutedRpc.instance.Register<Vector3, string>(Rpc, OnPing);
    }
}
