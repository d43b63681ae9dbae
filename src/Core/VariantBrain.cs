/*
 * Runs a monster variant's periodic special ability on whichever client owns the character's ZDO.
 * Start sets the first trigger time, and each Update returns early until Time.time reaches _next.
 * Once it does, Update switches on Def.Ability and each branch sets its own cooldown. Fireball's
 * delayed strike runs as a coroutine on Plugin.Instance, so it is not tied to this component's
 * lifetime.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
    /// <summary>Active ability behaviour for monster variants (runs on the ZDO owner).</summary>
    public class VariantBrain : MonoBehaviour
    {
        /// <summary>
        /// Update does nothing while this is null, so the component stays idle until Def is
        /// assigned.
        /// </summary>
        public VariantDef Def;
        private Character _c;
        /// <summary>
        /// Holds the Time.time at which the next ability check may run. Start adds 4–8 s of random
        /// delay so variants spawned together do not all act at once.
        /// </summary>
        private float _next;

        private void Start()
        {
            _c = GetComponent<Character>();
            _next = Time.time + Random.Range(4f, 8f);
        }

        private void Update()
        {
            if (Def == null || _c == null || _c.IsDead() || Time.time < _next) return;
            ZDO zdo = MonsterMods.Zdo(_c);
            // A client that does not own the ZDO rechecks every 2 s instead of every frame, so it
            // can take over if ownership moves to it.
            if (zdo == null || !zdo.IsOwner()) { _next = Time.time + 2f; return; }
            Vector3 pos = _c.transform.position;
            switch (Def.Ability)
            {
                // Heals each living, untamed non-player within 10 m, including this one, by 15% of
                // max health if it is at or below 90%. For example, 200 max HP heals 30. The
                // effect plays only if at least one heal happened.
                case "heal":
                    _next = Time.time + 6f;
                    var near = new List<Character>();
                    Character.GetCharactersInRange(pos, 10f, near);
                    bool any = false;
                    foreach (var ch in near)
                    {
                        if (ch == null || ch.IsPlayer() || ch.IsDead() || ch.IsTamed()) continue;
                        if (ch.GetHealthPercentage() > 0.9f) continue;
                        ch.Heal(ch.GetMaxHealth() * 0.15f, true);
                        any = true;
                    }
                    if (any) WorldEvents.Fx(WorldEvents.FxHoly, pos);
                    break;
                case "howl":
                    _next = Time.time + 12f;
                    var group = new List<Character>();
                    Character.GetCharactersInRange(pos, 12f, group);
                    foreach (var ch in group)
                    {
                        if (ch == null || ch.IsPlayer() || ch.IsDead() || ch.IsTamed()) continue;
                        var z = MonsterMods.Zdo(ch);
                        // The ro_howled flag on each target's ZDO lets a character get the 1.15×
                        // damage multiplier at most once. Targets whose ZDO is not owned here are
                        // skipped.
                        if (z == null || z.GetBool("ro_howled", false) || !z.IsOwner()) continue;
                        z.Set("ro_howled", true);
                        MonsterMods.MultiplyDamage(ch, 1.15f);
                    }
                    // Plays even when no ally was buffed.
                    WorldEvents.Fx(WorldEvents.FxSlam, pos);
                    break;
                case "fireball":
                    _next = Time.time + 9f;
                    var pl = new List<Player>();
                    Player.GetPlayersInRange(pos, 25f, pl);
                    pl.RemoveAll(p => p == null || p.IsDead());
                    // Aims at a random living player within 25 m, using their position at cast
                    // time, so a player who moves during the 2 s warning avoids the hit.
                    if (pl.Count > 0) Plugin.Instance.StartCoroutine(Fireball(pl[Random.Range(0, pl.Count)].transform.position));
                    break;
                case "slam":
                    _next = Time.time + 10f;
                    var nearPlayers = new List<Player>();
                    Player.GetPlayersInRange(pos, 5f, nearPlayers);
                    // Only fires when a player is inside the 5 m radius. Otherwise the 10 s
                    // cooldown is spent with no effect.
                    if (nearPlayers.Count > 0)
                    {
                        WorldEvents.Fx(WorldEvents.FxSlam, pos);
                        var d = new HitData.DamageTypes();
                        d.m_blunt = 0.15f;
                        WorldEvents.DamagePlayers(pos, 5f, d, true);
                    }
                    break;
                default:
                    // Unrecognised ability names just retry every 30 s.
                    _next = Time.time + 30f;
                    break;
            }
        }

        /// <summary>
        /// Shows a warning effect at the target point, waits 2 s, then applies fire damage in a 4 m
        /// radius around that same fixed point.
        /// </summary>
        private static IEnumerator Fireball(Vector3 pos)
        {
            WorldEvents.Fx(WorldEvents.FxWarn, pos);
            yield return new WaitForSeconds(2f);
            WorldEvents.Fx(WorldEvents.FxFire, pos);
            var d = new HitData.DamageTypes();
            d.m_fire = 0.2f;
            WorldEvents.DamagePlayers(pos, 4f, d, true);
        }
    }
}
