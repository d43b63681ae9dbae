/*
 * Runs on the local player and, every two seconds, re-sends each learned song buff that is still
 * running to every other living player within song range. It publishes on the player's ZDO whether
 * any song is running and how far it reaches. SyncRings reads that flag for every player to create
 * or destroy one ground ring per singer. UpdateRingPositions draws each ring at the radius that
 * singer published, and between ticks it is refreshed about every 0.1 s. With no local player, all
 * rings are destroyed.
 */
using System.Collections.Generic;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
    // Ongoing Song/Dance on the caster -> every player in range gets the buff
    // while it lasts; entering the area while it lasts re-grants via the tick.
    public class SongAura : MonoBehaviour
    {
        /// <summary>
        /// ZDO bool that every client reads in SyncRings to decide whether a player gets a ring.
        /// </summary>
        public const string ZdoKey = "ro_song";
        /// <summary>
        /// ZDO float holding the singer's current song range, read back as the ring radius by all
        /// clients.
        /// </summary>
        public const string RangeKey = "ro_songr";
        public const float AllySeconds = 6f;
        private float _tick;

        /// <summary>
        /// A song is a Buff skill with at least one buff effect (percent or flat) that belongs to
        /// one of the four performer jobs; a null def is rejected.
        /// </summary>
        public static bool IsSong(SkillDef def) =>
            def != null && def.Kind == SkillKind.Buff && (def.BuffFx != null || def.BuffFlatFx != null) &&
            (def.Job == "Bard" || def.Job == "Dancer" || def.Job == "Minstrel" || def.Job == "Wanderer");

        private void Update()
        {
            var me = Player.m_localPlayer;
            if (me == null) { Clear(); return; }
            _tick -= Time.deltaTime;
            _ringTimer -= Time.deltaTime;
            // Inside the two-second window only ring positions move, at most once per 0.1 s, so
            // rings follow walking singers between full ticks.
            if (_tick > 0f)
            {
                if (_ringTimer <= 0f) { _ringTimer = 0.1f; UpdateRingPositions(); }
                return;
            }
            _tick = 2f;

            // Becomes true as soon as any learned song has a running buff, even when no ally is in
            // range, so the caster still shows a ring alone.
            bool active = false;
            if (RoPlayer.Ready)
            {
                var allies = new List<Player>();
                // The range query includes the caster, which the loop below skips with a != me.
                Player.GetPlayersInRange(me.transform.position, ClassProgress.SongRange(), allies);
                foreach (var def in SkillDefs.All)
                {
                    // Both the learned level and the current buff level must be positive, so a
                    // learned song whose buff has lapsed grants nothing.
                    if (!IsSong(def) || SkillSystem.Level(def.Id) <= 0) continue;
                    int lvl = SkillSystem.BuffLevel(def.Id);
                    if (lvl <= 0) continue;
                    active = true;
                    foreach (var a in allies)
                        if (a != null && a != me && !a.IsDead()) SkillSystem.SendBuff(a, def.Id, lvl);
                }
                var z = MonsterMods.Zdo(me);
                // The flag is written only when it differs from the stored value, so an unchanged
                // state does not set the key again every tick.
                if (z != null && z.GetBool(ZdoKey, false) != active) z.Set(ZdoKey, active);
                // The range is rewritten only when it drifts more than 0.01; for example, an unset
                // 0 against a current range of 12 triggers a write.
                if (z != null && Mathf.Abs(z.GetFloat(RangeKey, 0f) - ClassProgress.SongRange()) > 0.01f)
                    z.Set(RangeKey, ClassProgress.SongRange());
            }

            // Rings are created and removed only on the two-second tick, and positions are placed
            // straight away so a new ring never sits at its default points.
            SyncRings();
            UpdateRingPositions();
        }

        // ---------- ground rings for visible song auras ----------
        private readonly Dictionary<Player, LineRenderer> _rings = new Dictionary<Player, LineRenderer>();
        private float _ringTimer;
        private static Material _mat;

        private void SyncRings()
        {
            var all = Player.GetAllPlayers();
            foreach (var p in all)
            {
                if (p == null) continue;
                var z = MonsterMods.Zdo(p);
                bool active = z != null && z.GetBool(ZdoKey, false) && !p.IsDead();
                _rings.TryGetValue(p, out var ring);
                if (active && ring == null)
                {
                    ring = MakeRing();
                    // MakeRing returns null when the shader is missing; no entry is stored, so the
                    // next tick tries again.
                    if (ring != null) _rings[p] = ring;
                }
                else if (!active && ring != null)
                {
                    Destroy(ring.gameObject);
                    _rings.Remove(p);
                }
            }
            // Clean up rings for players who left
            var stale = new List<Player>();
            // Departed or destroyed players are gathered first, because entries cannot be removed
            // from the dictionary while it is being enumerated.
            foreach (var kv in _rings) { if (kv.Key == null || !all.Contains(kv.Key)) stale.Add(kv.Key); }
            foreach (var p in stale) { if (_rings[p] != null) Destroy(_rings[p].gameObject); _rings.Remove(p); }
        }

        private static LineRenderer MakeRing()
        {
            if (_mat == null)
            {
                var sh = Shader.Find("Sprites/Default");
                if (sh == null) return null;
                _mat = new Material(sh);
            }
            var go = new GameObject("RO_SongRing");
            var lr = go.AddComponent<LineRenderer>();
            lr.material = _mat;
            lr.loop = true;
            lr.useWorldSpace = true;
            // 48 points with loop enabled close the circle, one point every 7.5 degrees.
            lr.positionCount = 48;
            lr.startWidth = 0.12f; lr.endWidth = 0.12f;
            var col = new Color(1f, 0.82f, 0.35f, 0.55f);
            lr.startColor = col; lr.endColor = col;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            return lr;
        }

        private void UpdateRingPositions()
        {
            if (_rings.Count == 0) return;
            foreach (var kv in _rings)
            {
                var p = kv.Key;
                var ring = kv.Value;
                if (p == null || ring == null) continue;
                var center = p.transform.position;
                // Radius published by the singer, falling back to the support range.
                var z = MonsterMods.Zdo(p);
                float r = z != null ? z.GetFloat(RangeKey, RoConfig.SupportRange.Value) : RoConfig.SupportRange.Value;
                // A published radius of zero or less also falls back to the support range.
                if (r <= 0f) r = RoConfig.SupportRange.Value;
                for (int i = 0; i < ring.positionCount; i++)
                {
                    float a = i * Mathf.PI * 2f / ring.positionCount;
                    var pos = center + new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
                    // Each point follows the terrain 0.15 above ground; where no height is
                    // returned, the point keeps the singer's own height.
                    if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(pos, out float gh))
                        pos.y = gh + 0.15f;
                    ring.SetPosition(i, pos);
                }
            }
        }

        private void Clear()
        {
            foreach (var ring in _rings.Values) if (ring != null) Destroy(ring.gameObject);
            _rings.Clear();
        }
    }
}
