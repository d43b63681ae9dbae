/*
 * Drives a treasure map for the player. Use picks a random land point 200–500 m away, stores
 * "x|z|tier" in the player's custom data and pins it on the minimap. Tick runs at most once per
 * second and keeps the pin matched to that entry. When the player is within 4 m horizontally, Tick
 * deletes the entry and spawns tier-scaled loot, and half the time guardians too. TryGet is the
 * one parser of the entry, always reading the local player's data.
 */
using System.Globalization;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
    public static class Treasure
    {
        private const string Key = "ro_treasure";
        private static Minimap.PinData _pin;
        /// <summary>
        /// Earliest time Tick runs again, giving the one-second throttle.
        /// </summary>
        private static float _next;

        public static bool Active => Player.m_localPlayer != null && Player.m_localPlayer.m_customData.ContainsKey(Key);

        public static void Use(Player p)
        {
            var wg = WorldGenerator.instance;
            float sea = ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;
            // Up to 40 random tries; if all fail, the map item is handed back.
            for (int i = 0; i < 40; i++)
            {
                // The normalized vector supplies only the direction; the distance is rolled
                // separately.
                var d = Random.insideUnitCircle.normalized;
                var pt = p.transform.position + new Vector3(d.x, 0, d.y) * Random.Range(200f, 500f);
                // Points less than 1.5 above water level (30 when ZoneSystem is missing) are
                // rejected, and every try fails without a world generator.
                if (wg == null || wg.GetHeight(pt.x, pt.z) < sea + 1.5f) continue;
                var b = wg.GetBiome(pt);
                if (b == Heightmap.Biome.None || b == Heightmap.Biome.Ocean) continue;
                // The tier is clamped to 1–7 and saved with the spot, so loot follows the tier at
                // the moment of use.
                int tier = Mathf.Clamp(WorldContent.WorldTier(), 1, 7);
                p.m_customData[Key] = pt.x.ToString(CultureInfo.InvariantCulture) + "|" +
                    pt.z.ToString(CultureInfo.InvariantCulture) + "|" + tier;
                RefreshPin();
                RoPlayer.Center("<color=#ffd780>O mapa mostra um X a " + Guide.Direction(p.transform.position, pt) + "!</color>");
                return;
            }
            RoPlayer.Center("O mapa está borrado... tente em outro lugar.");
            WorldDrops.Give(p, "RO_TreasureMap", 1); // não gasta o item se não achou lugar
        }

        private static void RefreshPin()
        {
            if (Minimap.instance == null) return;
            // The old pin is removed first, so at most one treasure pin exists.
            if (_pin != null) { Minimap.instance.RemovePin(_pin); _pin = null; }
            if (!TryGet(out var pt, out _)) return;
            _pin = Minimap.instance.AddPin(pt, Minimap.PinType.Icon3, "Tesouro", false, false);
        }

        public static void Tick(Player p)
        {
            if (p == null || Time.time < _next) return;
            _next = Time.time + 1f;
            if (!TryGet(out var pt, out int tier)) { if (_pin != null && Minimap.instance != null) { Minimap.instance.RemovePin(_pin); _pin = null; } return; }
            if (_pin == null) { RefreshPin(); }
            var me = p.transform.position;
            // Only horizontal distance counts: 3 m east and 2 m north is about 3.6 m, close
            // enough.
            if (new Vector2(me.x - pt.x, me.z - pt.z).magnitude > 4f) return;
            // The entry is removed before loot spawns, so the next tick cannot pay out twice.
            p.m_customData.Remove(Key);
            RefreshPin();
            var at = me + p.transform.forward * 1.5f;
            WorldEvents.Fx(WorldEvents.FxSlam, at);
            // Coins scale with tier, e.g. tier 3 gives 360.
            Rewards.Spawn("Coins", 120 * tier, at);
            for (int i = 0; i < 2; i++) Rewards.Spawn(Random.value < 0.5f ? "RO_Oridecon" : "RO_Elunium", 1, at);
            if (Random.value < 0.5f) Rewards.Spawn("RO_BlueGem", 2, at);
            if (Random.value < 0.25f) Rewards.Spawn("RO_YggLeaf", 1, at);
            Rewards.Spawn(WorldDrops.EssenceFor(RoPlayer.Data != null ? Synergy.FamilyOf(RoPlayer.Data.JobId) : null), 1, at);
            if (Random.value < 0.15f) Rewards.Spawn(WorldDrops.RandomRune(), 1, at);
            // The tier's dungeon supplies both the set pieces and the guardian waves below.
            var d = Dungeons.ByTier(tier);
            if (Random.value < 0.2f)
            {
                var l = new System.Collections.Generic.List<string>(Equipment.Sets[d.SetId].Pieces);
                Rewards.Spawn(l[Random.Range(0, l.Count)], 1, at);
            }
            if (Random.value < 0.1f) { var cs = Journal.AlbumCards(tier); if (cs.Count > 0) Rewards.Spawn(cs[Random.Range(0, cs.Count)].ItemName, 1, at); }
            Journal.CountNear(me, 20f, "treasure");
            if (Random.value < 0.5f)
            {
                RoPlayer.Center("<color=#ffd780>Tesouro encontrado!</color> <color=#ff8060>Guardiões despertaram!</color>");
                for (int i = 0; i < 2 + Random.Range(0, 2); i++)
                {
                    var guardian = DungeonSystem.Spawn(d.Waves[Random.Range(0, d.Waves.Length)], me, 2, 6f, 10f);
                    // Guardians are tagged with the "treasure" source, so they can be told apart
                    // from dungeon spawns.
                    if (guardian != null) MonsterMods.Tag(guardian, 1.3f, 1f, 1.5f, null, "treasure", 0f);
                }
            }
            else RoPlayer.Center("<color=#ffd780>Tesouro encontrado!</color>");
        }

        private static bool TryGet(out Vector3 pos, out int tier)
        {
            pos = Vector3.zero;
            tier = 1;
            if (Player.m_localPlayer == null || !Player.m_localPlayer.m_customData.TryGetValue(Key, out var raw)) return false;
            var parts = raw.Split('|');
            if (parts.Length < 3) return false;
            pos = new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), 0,
                float.Parse(parts[1], CultureInfo.InvariantCulture));
            // A non-numeric tier leaves tier at 0, as TryParse sets it; bad coordinates make
            // float.Parse throw.
            int.TryParse(parts[2], out tier);
            return true;
        }
    }
}
