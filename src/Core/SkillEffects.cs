/*
 * Runs the active-skill effects of the local player. Each public skill method, or each closure
 * returned by a factory such as Strike, MagicArea or BowShot, takes a skill level, checks its
 * preconditions and applies damage, healing, buffs or marks through SkillSystem, RoPlayer and the
 * game's Character API. It returns whether the cast went ahead. Visuals are built from existing
 * game assets: the hit effects of staff projectiles, the terrain effects of sledges and the start
 * effects of mead status effects, all looked up in ObjectDB. Delayed or multi-hit effects run as
 * coroutines on Plugin.Instance. Resurrection links three parts through the shared LastDeathTime:
 * a Harmony postfix on Player.OnDeath records the death, a postfix on Game.Start registers the
 * routed RPC, and the RPC handler consumes the recorded death.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using RagnarokValheim.Data;
using RagnarokValheim.UI;
using Splatform;
using UnityEngine;

namespace RagnarokValheim.Core
{
    /// <summary>
    /// A static class with no per-instance state. Almost every member acts on Player.m_localPlayer
    /// through P, so skills only make sense on the client that owns the casting player.
    /// </summary>
    public static class SkillEffects
    {
        /// <summary>
        /// Used only by Bolts. Fire, Frost and Lightning map to their own damage types, and Spirit
        /// falls to the default branch, which deals Holy damage.
        /// </summary>
        public enum Element { Fire, Frost, Lightning, Spirit }
        /// <summary>
        /// Picks the centre used by WeaponArea. Self is the player's position, Front is radius*0.8
        /// ahead along the flattened look direction, and Target is the nearest enemy within 8 m and
        /// 40°.
        /// </summary>
        public enum AreaAt { Self, Front, Target }
        /// <summary>
        /// The element set used by the factory skills. Dmg maps Earth, and any unlisted value, to
        /// blunt damage. ElemBurst and RingBurst turn Earth into ground slams, and Poison becomes
        /// an ice burst plus a slam.
        /// </summary>
        public enum Elem { Fire, Frost, Lightning, Spirit, Poison, Earth }

        /// <summary>
        /// The same name is used by Resurrect to send the RPC and by RegisterResurrectRpc to listen
        /// for it. Both ends must agree on it.
        /// </summary>
        public const string ResurrectRpc = "RO_Resurrect";
        /// <summary>
        /// Read anew on every access, so a coroutine that resumes later sees the current local
        /// player, or null once it is gone. Most public skills dereference it without a null check
        /// and expect a live local player.
        /// </summary>
        private static Player P => Player.m_localPlayer;

        /// <summary>
        /// Reflection handle to Character's m_zanim field, used by Anim to fire animation triggers.
        /// If the lookup finds nothing, the handle is null and Anim does nothing.
        /// </summary>
        private static readonly FieldInfo ZanimField = AccessTools.Field(typeof(Character), "m_zanim");

        /// <summary>
        /// Time.time of the local player's last death, written by PlayerDeathPatch. At -9999 any
        /// resurrect window check fails. OnResurrect puts it back to -9999 once accepted, so one
        /// death answers at most one resurrection.
        /// </summary>
        public static float LastDeathTime = -9999f;

        /// <summary>
        /// Buff id mapped to a pair for ExtraBuffFx: index 0 is the emote the caster plays and
        /// index 1 is the mead prefab whose consume start effect glows on the target. Ids found
        /// neither here nor in BuffFx get flex with MeadStaminaMinor.
        /// </summary>
        private static readonly Dictionary<string, string[]> BuffVisuals = new Dictionary<string, string[]>
        {
            { "TwoHandQuicken", new[]{"flex", "MeadStaminaMedium"} },
            { "CounterAttack", new[]{"challenge", "MeadStaminaMinor"} },
            { "AutoGuard", new[]{"flex", "MeadFrostResist"} },
            { "Providence", new[]{"bow", "MeadPoisonResist"} },
            { "EndowFire", new[]{"point", "MeadTasty"} },
            { "EndowFrost", new[]{"point", "MeadFrostResist"} },
            { "EndowLightning", new[]{"point", "MeadEitrMinor"} },
            { "FalconEyes", new[]{"point", "MeadStaminaMinor"} },
            { "Whistle", new[]{"dance", "MeadStaminaMinor"} },
            { "SunsetCross", new[]{"headbang", "MeadStaminaMedium"} },
            { "Bragi", new[]{"dance", "MeadEitrMinor"} },
            { "Idun", new[]{"dance", "MeadHealthMinor"} },
            { "Humming", new[]{"dance", "MeadStaminaMinor"} },
            { "FortuneKiss", new[]{"blowkiss", "MeadTasty"} },
            { "ServiceForYou", new[]{"dance", "MeadEitrMinor"} },
            { "Kyrie", new[]{"kneel", "MeadFrostResist"} },
            { "Aspersio", new[]{"cheer", "MeadHealthMinor"} },
            { "Magnificat", new[]{"cheer", "MeadEitrMinor"} },
            { "Gloria", new[]{"cheer", "MeadTasty"} },
            { "Impositio", new[]{"bow", "MeadStaminaMedium"} },
            { "SteelBody", new[]{"flex", "MeadFrostResist"} },
            { "AdrenalineRush", new[]{"roar", "MeadStaminaMedium"} },
            { "WeaponPerfection", new[]{"flex", "MeadStaminaMinor"} },
            { "PowerThrust", new[]{"roar", "MeadStaminaMedium"} },
            { "MaximizePower", new[]{"flex", "MeadStaminaMedium"} },
            { "ChemicalProtection", new[]{"thumbsup", "MeadPoisonResist"} },
            { "Cloaking", new[]{"cower", "MeadPoisonResist"} },
            { "EnchantPoison", new[]{"point", "MeadPoisonResist"} },
        };

        /// <summary>
        /// Fires a trigger on the player's synced animator. Empty trigger names are ignored, such
        /// as an attack whose m_attackAnimation is unset.
        /// </summary>
        private static void Anim(string trigger)
        {
            if (string.IsNullOrEmpty(trigger) || ZanimField == null) return;
            // The as-cast gives null rather than throwing if the field holds some other type, and
            // the null check then skips the trigger.
            var anim = ZanimField.GetValue(P) as ZSyncAnimation;
            if (anim != null) anim.SetTrigger(trigger);
        }

        // ---------- helpers ----------
        private static ItemDrop.ItemData ItemData(string prefab)
        {
            // ObjectDB is null until the world data loads. Every effect helper goes through here
            // and quietly skips while it is missing, as it does for an unknown prefab or a prefab
            // without an ItemDrop.
            if (ObjectDB.instance == null) return null;
            var go = ObjectDB.instance.GetItemPrefab(prefab);
            var drop = go != null ? go.GetComponent<ItemDrop>() : null;
            return drop != null ? drop.m_itemData : null;
        }

        /// <summary>
        /// Emotes are skipped while the player is attacking, so an emote never cuts off a swing
        /// that the same skill just started. Any exception is swallowed so that cosmetics can never
        /// abort a cast.
        /// </summary>
        private static void Emote(string name)
        {
            try
            {
                if (P != null && !P.InAttack()) P.StartEmote(name, true);
            }
            catch (Exception) { }
        }

        // ----- visuais reaproveitando as proprias FX do jogo (magicos 100% procedurais) -----
        private static void PlayFx(EffectList fx, Vector3 pos, Transform parent)
        {
            // Effect lists that are null or have no prefabs are skipped rather than created empty.
            if (fx == null || fx.m_effectPrefabs == null || fx.m_effectPrefabs.Length == 0) return;
            // No rotation and a scale of 1. Passing a parent makes the effect follow that
            // transform, which PotionGlow uses to keep the glow on its target.
            fx.Create(pos, Quaternion.identity, parent, 1f);
        }

        // rajada colorida: usa o "hit/trigger" de um staff (cada staff tem cor propria)
        private static void ProjectileBurst(Vector3 pos, params string[] staffs)
        {
            // Purely visual: no projectile is spawned. The first staff in the list that has a
            // projectile lends the hit effects of that projectile, played at pos.
            var atk = StaffAttack(staffs);
            if (atk == null) return;
            // StaffAttack only returns attacks whose m_attackProjectile is set, so only the
            // Projectile component can be missing here.
            var proj = atk.m_attackProjectile.GetComponent<Projectile>();
            if (proj != null) PlayFx(proj.m_hitEffects, pos, null); // hit = explosao clara, sem sujar o chao
        }

        // onda de impacto com o efeito de um martelo (geram algumas rachaduras reais no chao)
        private static void GroundSlam(Vector3 pos)
        {
            // Tries the three sledges in order. The first one with a non-empty terrain-hit effect,
            // or else a non-empty trigger effect, is played and ends the loop. If none qualify,
            // nothing visible plays.
            foreach (var name in new[] { "SledgeStagbreaker", "SledgeIron", "SledgeDemolisher" })
            {
                var it = ItemData(name);
                var atk = it != null ? it.m_shared.m_attack : null;
                if (atk == null) continue;
                if (atk.m_hitTerrainEffect != null && atk.m_hitTerrainEffect.m_effectPrefabs != null && atk.m_hitTerrainEffect.m_effectPrefabs.Length > 0)
                { PlayFx(atk.m_hitTerrainEffect, pos, null); break; }
                if (atk.m_triggerEffect != null && atk.m_triggerEffect.m_effectPrefabs != null && atk.m_triggerEffect.m_effectPrefabs.Length > 0)
                { PlayFx(atk.m_triggerEffect, pos, null); break; }
            }
            // The camera shake at strength 12 and range 2.5 happens whether or not an effect was
            // found. Every GroundSlam, including each point of an Earth ring, adds one.
            if (GameCamera.instance != null) GameCamera.instance.AddShake(pos, 12f, 2.5f, false);
        }

        // aura no alvo: some o efeito de consumo de um hidromel
        private static void PotionGlow(string meadPrefab, Character target)
        {
            // A null target gives no glow. Callers pass P or party members.
            if (target == null) return;
            var it = ItemData(meadPrefab);
            // Meads without a consume status effect give no visual.
            if (it == null || it.m_shared.m_consumeStatusEffect == null) return;
            // Parented to the target so the glow moves with it.
            PlayFx(it.m_shared.m_consumeStatusEffect.m_startEffects, target.transform.position, target.transform);
        }

        /// <summary>
        /// Returns the Attack of the first candidate item whose attack fires a projectile, so
        /// callers can read m_projectileVel and instantiate m_attackProjectile. Returns null when
        /// ObjectDB is missing or no candidate qualifies.
        /// </summary>
        private static Attack StaffAttack(params string[] candidates)
        {
            foreach (var name in candidates)
            {
                var it = ItemData(name);
                var atk = it != null ? it.m_shared.m_attack : null;
                if (atk != null && atk.m_attackProjectile != null) return atk;
            }
            return null;
        }

        /// <summary>
        /// Nearest living, untamed, non-player enemy whose centre lies within range of the caster's
        /// centre (straight-line distance) and within maxAngle of the horizontal look direction.
        /// Example with range 12 and maxAngle 40: a foe 10 m away at 30° off is accepted, and a foe
        /// 5 m away at 45° is skipped.
        /// </summary>
        public static Character FindTarget(float range, float maxAngle)
        {
            var me = P;
            Vector3 forward = me.GetLookDir(); forward.y = 0f; forward.Normalize();
            Character best = null;
            float bestDist = float.MaxValue;
            foreach (var c in Character.GetAllCharacters())
            {
                // Excludes the caster, every player, corpses and tamed creatures before the
                // hostility check.
                if (c == null || c == me || c.IsDead() || c.IsPlayer() || c.IsTamed()) continue;
                if (!BaseAI.IsEnemy(me, c)) continue;
                Vector3 to = c.GetCenterPoint() - me.GetCenterPoint();
                float d = to.magnitude;
                if (d > range) continue;
                Vector3 flat = to; flat.y = 0f;
                // Characters almost exactly above or below (horizontal offset under 0.1 m) skip
                // the angle test, since their flat direction has no usable angle.
                if (flat.sqrMagnitude > 0.01f && Vector3.Angle(forward, flat) > maxAngle) continue;
                // A strict comparison, so of two equally distant foes the first one enumerated is
                // kept.
                if (d < bestDist) { bestDist = d; best = c; }
            }
            return best;
        }

        /// <summary>
        /// Players near the caster, from GetPlayersInRange. The caster is added only if not already
        /// listed, so each party skill includes the caster exactly once.
        /// </summary>
        private static List<Player> PartyInRange(float range)
        {
            var list = new List<Player>();
            Player.GetPlayersInRange(P.transform.position, range, list);
            if (!list.Contains(P)) list.Add(P);
            return list;
        }

        /// <summary>
        /// Common HitData builder. The attacker is always the local player, so hits are credited to
        /// them. Stagger starts at 1, and ArrowRepel raises it to 3 afterwards.
        /// </summary>
        private static HitData NewHit(HitData.DamageTypes dmg, Skills.SkillType skill, Vector3 dir, float push)
        {
            var hit = new HitData();
            hit.m_damage = dmg;
            hit.m_skill = skill;
            hit.m_dir = dir;
            hit.m_pushForce = push;
            hit.m_staggerMultiplier = 1f;
            hit.SetAttacker(P);
            return hit;
        }

        /// <summary>
        /// The object is instantiated facing dir. Without a Projectile component it still appears
        /// but receives no velocity or HitData.
        /// </summary>
        private static void Spawn(GameObject projectilePrefab, Vector3 pos, Vector3 dir, float speed, HitData hit, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
        {
            var go = UnityEngine.Object.Instantiate(projectilePrefab, pos, Quaternion.LookRotation(dir));
            var proj = go.GetComponent<Projectile>();
            if (proj != null) proj.Setup(P, dir * speed, 10f, hit, item, ammo);
        }

        /// <summary>
        /// Aims at the nearest enemy within 40 m and a 25° cone, from the eye to the enemy's
        /// centre. With no such enemy it uses the raw look direction, including its vertical tilt.
        /// </summary>
        private static Vector3 AimDir()
        {
            var me = P;
            var t = FindTarget(40f, 25f);
            if (t != null) return (t.GetCenterPoint() - me.m_eye.position).normalized;
            return me.GetLookDir();
        }

        /// <summary>
        /// Coroutines live on the plugin MonoBehaviour so they outlast the calling frame. Without
        /// Plugin.Instance the routine is silently dropped, while the calling skill still returns
        /// true.
        /// </summary>
        private static void Run(IEnumerator routine)
        {
            if (Plugin.Instance != null) Plugin.Instance.StartCoroutine(routine);
        }

        /// <summary>
        /// Shortcut for the RO base level used by most damage and heal formulas.
        /// </summary>
        private static float BaseLevel => RoPlayer.Data.BaseLevel;

        // ============================================================
        //  Espadachim
        // ============================================================
        public static bool FirstAid(int lvl)
        {
            // A flat 12 HP whatever the level. It always succeeds.
            P.Heal(12f, true);
            Emote("kneel");
            PotionGlow("MeadHealthMinor", P);
            return true;
        }

        /// <summary>
        /// Stores the bonus multiplier and extra poison in SkillSystem with a 1.6 value before the
        /// swing starts. If neither swing starts, the pending state is cleared again, so a refused
        /// cast leaves no bonus queued.
        /// </summary>
        private static bool WeaponStrike(float mult, float poison, bool secondary)
        {
            var me = P;
            // Refused while already attacking or blocking, and no pending state is set.
            if (me.InAttack() || me.IsBlocking()) return false;

            SkillSystem.SetPending(mult, poison, 1.6f);
            // The secondary attack is tried only when asked for. If it is not started, or not
            // requested, the primary attack is tried.
            bool ok = secondary && me.StartAttack(null, true);
            if (!ok) ok = me.StartAttack(null, false);
            if (!ok) SkillSystem.ClearPending();
            return ok;
        }

        public static bool Bash(int lvl)
        {
            // Multiplier 1 + 0.15*lvl, so level 5 gives 1.75.
            return WeaponStrike(1.0f + 0.15f * lvl, 0f, true);
        }

        public static bool Mammonite(int lvl)
        {
            // Costs 100 zeny per level, so level 3 costs 300. The balance is checked before the
            // swing, but zeny is only spent after the swing has started, so a refused swing costs
            // nothing.
            long cost = 100L * lvl;
            if (RoPlayer.Data.Zeny < cost)
            {
                RoPlayer.Center($"Zeny insuficiente ({cost} z).");
                return false;
            }
            if (!WeaponStrike(1.0f + 0.4f * lvl, 0f, false)) return false;
            RoPlayer.TrySpendZeny(cost);
            return true;
        }

        public static bool Envenom(int lvl)
        {
            // A normal 1.0 swing carrying poison 8 + 4*lvl + BaseLevel/3. At level 2 with base
            // level 30 that is 8 + 8 + 10 = 26.
            if (!WeaponStrike(1.0f, 8f + 4f * lvl + BaseLevel / 3f, false)) return false;
            PotionGlow("MeadPoisonResist", P);
            return true;
        }

        public static bool Provoke(int lvl)
        {
            // Needs an enemy within 12 m and a 40° cone. The burst, the AI alert and the floating
            // text follow only after SkillSystem.Provoke has been applied.
            var target = FindTarget(12f, 40f);
            if (target == null) { RoPlayer.Center("Nenhum alvo à frente."); return false; }
            SkillSystem.Provoke(target, lvl);
            Emote("challenge");
            ProjectileBurst(target.GetTopPoint(), "StaffFireball");
            var ai = target.GetBaseAI();
            if (ai != null) ai.Alert();
            if (DamageText.instance != null) DamageText.instance.ShowText(DamageText.TextType.Weak, target.GetTopPoint(), "Provocado!", false);
            return true;
        }

        public static bool MagnumBreak(int lvl)
        {
            // The weapon's damage is captured now and passed to MagnumBreakRoutine, which deals it
            // 0.35 s later. If no swing can start, a roar emote plays instead and the cast still
            // succeeds.
            var me = P;
            if (me.InAttack()) return false;
            var weapon = me.GetCurrentWeapon();
            if (weapon == null) return false;
            bool swung = me.StartAttack(null, true) || me.StartAttack(null, false);
            if (!swung) Emote("roar");
            Run(MagnumBreakRoutine(lvl, weapon.GetDamage()));
            return true;
        }

        // ============================================================
        //  Mago
        // ============================================================
        public static bool Bolts(int count, Element element)
        {
            // The element picks which staff projectile is used, with fallbacks. Spirit uses ice
            // shards, or the fireball if those are missing. The cast fails only when no staff
            // prefab is found, and the count is raised to at least 1.
            Attack atk;
            switch (element)
            {
                case Element.Fire: atk = StaffAttack("StaffFireball"); break;
                case Element.Frost: atk = StaffAttack("StaffIceShards", "StaffFireball"); break;
                case Element.Lightning: atk = StaffAttack("StaffLightning", "StaffIceShards", "StaffFireball"); break;
                default: atk = StaffAttack("StaffIceShards", "StaffFireball"); break;
            }
            if (atk == null) { Plugin.Log.LogWarning("Projétil de cajado não encontrado."); return false; }
            Anim(atk.m_attackAnimation);
            Emote("point");
            PotionGlow("MeadEitrMinor", P);
            Run(BoltsRoutine(Mathf.Max(1, count), element, atk));
            return true;
        }

        /// <summary>
        /// Damage per bolt scales with base level: Spirit gets 7 + 0.55*BL and the others 5 +
        /// 0.45*BL. At BL 20 fire deals 14, while Spirit deals Holy(18), which is 18 generic plus 9
        /// spirit. The loop stops if the caster dies or disappears between bolts.
        /// </summary>
        private static IEnumerator BoltsRoutine(int count, Element element, Attack attack)
        {
            float per = element == Element.Spirit ? 7f + BaseLevel * 0.55f : 5f + BaseLevel * 0.45f;
            // Falls back to 30 m/s when the staff's own velocity is 1 or less.
            float speed = attack.m_projectileVel > 1f ? attack.m_projectileVel : 30f;
            for (int i = 0; i < count; i++)
            {
                var me = P;
                if (me == null || me.IsDead()) yield break;
                HitData.DamageTypes dmg = new HitData.DamageTypes();
                switch (element)
                {
                    case Element.Fire: dmg.m_fire = per; break;
                    case Element.Frost: dmg.m_frost = per; break;
                    case Element.Lightning: dmg.m_lightning = per; break;
                    default: dmg = Holy(per); break;
                }
                Vector3 dir = AimDir();
                // The first bolt flies exactly along AimDir. Later ones get a random tilt of up to
                // ±2° pitch and ±3° yaw.
                if (i > 0) dir = Quaternion.Euler(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-3f, 3f), 0f) * dir;
                var hit = NewHit(dmg, Skills.SkillType.ElementalMagic, dir, 5f);
                Spawn(attack.m_attackProjectile, me.m_eye.position + dir * 0.6f, dir, speed, hit, null, null);
                yield return new WaitForSeconds(0.15f);
            }
        }

        // ============================================================
        //  Arqueiro
        // ============================================================
        private static bool GetBowAndAmmo(out ItemDrop.ItemData bow, out ItemDrop.ItemData ammo)
        {
            // Needs a wielded weapon whose skill is Bows and ammo whose attack has a projectile.
            // Each failure shows its own centre message. The out values are assigned even when it
            // returns false.
            var me = P;
            bow = me.GetCurrentWeapon();
            ammo = me.GetAmmoItem();
            if (bow == null || bow.m_shared.m_skillType != Skills.SkillType.Bows)
            { RoPlayer.Center("Requer um arco empunhado."); return false; }
            if (ammo == null || ammo.m_shared.m_attack == null || ammo.m_shared.m_attack.m_attackProjectile == null)
            { RoPlayer.Center("Sem flechas."); return false; }
            return true;
        }

        /// <summary>
        /// Bow and ammo damage are summed, then every type is scaled by mult.
        /// </summary>
        private static HitData.DamageTypes ArrowDamage(ItemDrop.ItemData bow, ItemDrop.ItemData ammo, float mult)
        {
            var dmg = bow.GetDamage();
            dmg.Add(ammo.GetDamage());
            dmg.Modify(mult);
            return dmg;
        }

        public static bool DoubleStrafe(int lvl)
        {
            ItemDrop.ItemData bow, ammo;
            if (!GetBowAndAmmo(out bow, out ammo)) return false;
            // One arrow pays for both shots.
            P.GetInventory().RemoveItem(ammo, 1);
            Anim(bow.m_shared.m_attack.m_attackAnimation);
            Emote("point");
            // Multiplier 1 + 0.1*lvl per arrow, so level 10 gives 2.0.
            Run(StrafeRoutine(bow, ammo, 1f + 0.1f * lvl));
            return true;
        }

        /// <summary>
        /// Two arrows 0.12 s apart, each re-aimed through AimDir. The bow and ammo data go to
        /// Projectile.Setup with the hit. Speed falls back to 50 m/s.
        /// </summary>
        private static IEnumerator StrafeRoutine(ItemDrop.ItemData bow, ItemDrop.ItemData ammo, float mult)
        {
            var prefab = ammo.m_shared.m_attack.m_attackProjectile;
            float speed = bow.m_shared.m_attack.m_projectileVel > 1f ? bow.m_shared.m_attack.m_projectileVel : 50f;
            for (int i = 0; i < 2; i++)
            {
                var me = P;
                if (me == null) yield break;
                Vector3 dir = AimDir();
                var hit = NewHit(ArrowDamage(bow, ammo, mult), Skills.SkillType.Bows, dir, 10f);
                hit.m_ranged = true;
                Spawn(prefab, me.m_eye.position + dir * 0.6f, dir, speed, hit, bow, ammo);
                yield return new WaitForSeconds(0.12f);
            }
        }

        /// <summary>
        /// Consumes one arrow and rains six. Damage per arrow uses multiplier 0.75 + 0.05*lvl, so
        /// level 5 gives 1.0.
        /// </summary>
        public static bool ArrowShower(int lvl)
        {
            ItemDrop.ItemData bow, ammo;
            if (!GetBowAndAmmo(out bow, out ammo)) return false;
            P.GetInventory().RemoveItem(ammo, 1);
            Anim(bow.m_shared.m_attack.m_attackAnimation);
            var me = P;
            var t = FindTarget(30f, 30f);
            // With no enemy within 30 m and 30°, the shower lands 12 m along the look direction,
            // which can tilt up or down.
            Vector3 center = t != null ? t.transform.position : me.transform.position + me.GetLookDir() * 12f;
            var prefab = ammo.m_shared.m_attack.m_attackProjectile;
            for (int i = 0; i < 6; i++)
            {
                var off = UnityEngine.Random.insideUnitCircle * 3f;
                Vector3 spot = center + new Vector3(off.x, 0f, off.y);
                // Each arrow starts 14 m above its landing spot, pulled back towards the centre by
                // 30% of its offset, so it falls steeply outward. For offset (2, 1) the spot is
                // centre+(2,0,1) and the start is centre+(1.4,14,0.7).
                Vector3 start = spot + Vector3.up * 14f + new Vector3(-off.x, 0f, -off.y) * 0.3f;
                Vector3 dir = (spot - start).normalized;
                var hit = NewHit(ArrowDamage(bow, ammo, 0.75f + 0.05f * lvl), Skills.SkillType.Bows, dir, 5f);
                hit.m_ranged = true;
                Spawn(prefab, start, dir, 35f, hit, bow, ammo);
            }
            Emote("point");
            // The slam 0.9 s later is visual and camera shake only. The arrows carry all the
            // damage.
            Run(DelayedSlam(center, 0.9f));
            return true;
        }

        /// <summary>
        /// Waits the given delay, then plays a ground slam and camera shake at the fixed position.
        /// </summary>
        private static IEnumerator DelayedSlam(Vector3 pos, float delay)
        {
            yield return new WaitForSeconds(delay);
            GroundSlam(pos);
        }

        // ============================================================
        //  Acolito
        // ============================================================
        private static void BuffFx(string id, Character target, bool caster)
        {
            // Only the caster's own call plays the emote, while every target gets the mead glow.
            // Ids not listed here go to the BuffVisuals table.
            switch (id)
            {
                case "Endure": if (caster) Emote("flex"); PotionGlow("MeadStaminaMedium", target); break;
                case "ImproveConcentration": if (caster) Emote("point"); PotionGlow("MeadStaminaMinor", target); break;
                case "Blessing": if (caster) Emote("cheer"); PotionGlow("MeadEitrMinor", target); break;
                case "IncreaseAgi": if (caster) Emote("thumbsup"); PotionGlow("MeadStaminaMinor", target); break;
                case "Angelus": if (caster) Emote("bow"); PotionGlow("MeadHealthMinor", target); break;
                case "Pneuma": if (caster) Emote("point"); PotionGlow("MeadFrostResist", target); break;
                case "LoudExclamation": if (caster) Emote("roar"); PotionGlow("MeadStaminaMedium", target); break;
                case "Detoxify": if (caster) Emote("cheer"); PotionGlow("MeadPoisonResist", target); break;
                default: ExtraBuffFx(id, target, caster); break;
            }
        }

        /// <summary>
        /// The buff is applied locally through SkillSystem.ApplyBuff. The returned closure always
        /// reports success.
        /// </summary>
        public static Func<int, bool> SelfBuff(string id) => lvl =>
        {
            SkillSystem.ApplyBuff(id, lvl);
            BuffFx(id, P, true);
            return true;
        };

        /// <summary>
        /// Sends the buff to every player within RoConfig.SupportRange, the caster included. Only
        /// the caster's own entry has caster set to true, so the emote plays once.
        /// </summary>
        public static Func<int, bool> PartyBuff(string id) => lvl =>
        {
            foreach (var p in PartyInRange(RoConfig.SupportRange.Value))
            {
                SkillSystem.SendBuff(p, id, lvl);
                BuffFx(id, p, p == P);
            }
            return true;
        };

        public static bool IncreaseAgi(int lvl)
        {
            var me = P;
            // Costs 15 HP and needs more than 16, so the caster keeps more than 1 HP. At exactly
            // 16 HP the cast is refused.
            if (me.GetHealth() <= 16f) { RoPlayer.Center("HP insuficiente."); return false; }
            me.UseHealth(15f);
            foreach (var p in PartyInRange(RoConfig.SupportRange.Value))
            {
                SkillSystem.SendBuff(p, "IncreaseAgi", lvl);
                BuffFx("IncreaseAgi", p, p == me);
            }
            return true;
        }

        public static bool Heal(int lvl)
        {
            var stats = RoPlayer.Stats;
            // (BaseLevel + Int)/8 * (4 + 8*lvl), scaled by 0.15, floored at 5, then multiplied by
            // HealMult. With BL 40, Int 40 and level 3: 10 * 28 = 280, times 0.15 is 42, before
            // HealMult.
            float amount = ((BaseLevel + stats.Int) / 8f) * (4 + 8 * lvl);
            amount *= 0.15f;
            amount = Mathf.Max(5f, amount) * stats.HealMult;
            Emote("cheer");
            foreach (var p in PartyInRange(ClassProgress.HealRange()))
            {
                // The journal records only the HP actually missing, measured before the heal, so
                // healing a player at full health logs 0.
                Journal.Add("heal", (long)Mathf.Min(amount, p.GetMaxHealth() - p.GetHealth()));
                p.Heal(amount, true);
                PotionGlow("MeadHealthMedium", p);
                ClassProgress.AfterHeal(p, amount);
            }
            return true;
        }

        // ---------- dano em area (base + efeitos) ----------
        private static int AreaDamage(Vector3 center, float radius, HitData.DamageTypes dmg, Skills.SkillType skill, float push, bool undeadDemonOnly, bool stagger)
        {
            // Damages every living, untamed, non-player enemy inside the sphere with one shared
            // damage value. Each target is pushed horizontally away from the centre. Returns how
            // many were hit.
            var me = P;
            var chars = new List<Character>();
            Character.GetCharactersInRange(center, radius, chars);
            int count = 0;
            foreach (var c in chars)
            {
                if (c == null || c == me || c.IsPlayer() || c.IsDead() || c.IsTamed()) continue;
                if (!BaseAI.IsEnemy(me, c)) continue;
                // With undeadDemonOnly set, only the Undead and Demon factions are hit. Sanctuary
                // relies on this.
                if (undeadDemonOnly && c.GetFaction() != Character.Faction.Undead && c.GetFaction() != Character.Faction.Demon) continue;
                Vector3 dir = c.transform.position - center; dir.y = 0f;
                // A target standing on the centre has no outward direction, so it is pushed along
                // the caster's look direction instead.
                if (dir.sqrMagnitude < 0.01f) dir = me.GetLookDir();
                dir.Normalize();
                var hit = NewHit(dmg, skill, dir, push);
                hit.m_point = c.GetCenterPoint();
                c.Damage(hit);
                if (stagger) c.Stagger(dir);
                count++;
            }
            return count;
        }

        /// <summary>
        /// One aimed staff projectile from 0.6 m in front of the eye, trained as ElementalMagic.
        /// Speed falls back to 30 m/s.
        /// </summary>
        private static void ShootOne(Attack attack, HitData.DamageTypes dmg, float push)
        {
            var me = P;
            Vector3 dir = AimDir();
            float speed = attack.m_projectileVel > 1f ? attack.m_projectileVel : 30f;
            var hit = NewHit(dmg, Skills.SkillType.ElementalMagic, dir, push);
            Spawn(attack.m_attackProjectile, me.m_eye.position + dir * 0.6f, dir, speed, hit, null, null);
        }

        /// <summary>
        /// The shared casting visual for the mage spells: a point emote and a mead glow on the
        /// caster.
        /// </summary>
        private static void CastFx() { Emote("point"); PotionGlow("MeadEitrMinor", P); }

        public static bool NapalmBeat(int lvl)
        {
            // Instant, with no projectile: Holy((8 + 0.6*BL) * (0.8 + 0.1*lvl)) in 3 m around the
            // target. At BL 10 and level 2 that is 14, giving 14 generic plus 7 spirit.
            var t = FindTarget(25f, 30f);
            if (t == null) { RoPlayer.Center("Nenhum alvo à frente."); return false; }
            var dmg = Holy((8f + BaseLevel * 0.6f) * (0.8f + 0.1f * lvl));
            CastFx();
            ProjectileBurst(t.GetCenterPoint(), "StaffIceShards", "StaffFireball");
            AreaDamage(t.transform.position, 3f, dmg, Skills.SkillType.ElementalMagic, 10f, false, false);
            return true;
        }

        public static bool FireBall(int lvl)
        {
            // The target's position is fixed now. FireBallRoutine detonates there 0.4 s later,
            // even if the target has moved away.
            var t = FindTarget(25f, 30f);
            if (t == null) { RoPlayer.Center("Nenhum alvo à frente."); return false; }
            CastFx();
            Run(FireBallRoutine(t.transform.position, lvl));
            return true;
        }

        public static bool FrostDiver(int lvl)
        {
            var atk = StaffAttack("StaffIceShards", "StaffFireball");
            if (atk == null) return false;
            var dmg = new HitData.DamageTypes();
            // Frost damage (10 + 0.7*BL) * (1 + 0.1*lvl). At BL 20 and level 5 that is 24 * 1.5 =
            // 36.
            dmg.m_frost = (10f + BaseLevel * 0.7f) * (1f + 0.1f * lvl);
            CastFx();
            ShootOne(atk, dmg, 5f);
            return true;
        }

        public static bool HolyLight(int lvl)
        {
            var atk = StaffAttack("StaffIceShards", "StaffFireball");
            if (atk == null) return false;
            // Level 1 has multiplier exactly 1, and each further level adds 15%. With BL 10, Int
            // 20 and level 3: (15 + 9 + 8) * 1.3 = 41.6 as Holy damage.
            var dmg = Holy((15f + BaseLevel * 0.9f + RoPlayer.Stats.Int * 0.4f) * (1f + 0.15f * (lvl - 1)));
            Emote("cheer");
            PotionGlow("MeadHealthMinor", P);
            ShootOne(atk, dmg, 10f);
            return true;
        }

        public static bool SignumCrucis(int lvl)
        {
            var me = P;
            Emote("cheer");
            var chars = new List<Character>();
            // Covers 15 m around the caster. Every living, non-player Undead or Demon gets a mark
            // of 0.04 + 0.04*lvl for 60 s. The cast succeeds even when nothing is found.
            Character.GetCharactersInRange(me.transform.position, 15f, chars);
            int count = 0;
            foreach (var c in chars)
            {
                if (c == null || c.IsPlayer() || c.IsDead()) continue;
                if (c.GetFaction() != Character.Faction.Undead && c.GetFaction() != Character.Faction.Demon) continue;
                SkillSystem.Mark(c, 0.04f + 0.04f * lvl, 60f);
                ProjectileBurst(c.GetTopPoint(), "StaffIceShards");
                count++;
            }
            RoPlayer.Center(count > 0 ? $"Signum Crucis: {count} inimigo(s) enfraquecido(s)." : "Nenhum morto-vivo ou demônio por perto.");
            return true;
        }

        public static bool Ruwach(int lvl)
        {
            var me = P;
            Emote("cheer");
            Vector3 center = me.transform.position;
            for (int i = 0; i < 6; i++)
            {
                float a = i * Mathf.PI * 2f / 6f;
                // Six bursts on a ring of radius 3. The 0.5 in y is scaled by 3 as well, so they
                // sit 1.5 m up.
                ProjectileBurst(center + new Vector3(Mathf.Cos(a), 0.5f, Mathf.Sin(a)) * 3f, "StaffIceShards");
            }
            // Holy((6 + 0.5*BL) * 1.45) to enemies within 5 m of the caster. At BL 20 that is
            // 23.2.
            var dmg = Holy((6f + BaseLevel * 0.5f) * 1.45f);
            AreaDamage(center, 5f, dmg, Skills.SkillType.ElementalMagic, 10f, false, false);
            return true;
        }

        // ---------- Criador ----------
        public static bool ArrowRepel(int lvl)
        {
            // A single heavy arrow: 1.5x bow and ammo damage, push 200 and stagger multiplier 3.
            // It consumes one arrow.
            ItemDrop.ItemData bow, ammo;
            if (!GetBowAndAmmo(out bow, out ammo)) return false;
            P.GetInventory().RemoveItem(ammo, 1);
            Anim(bow.m_shared.m_attack.m_attackAnimation);
            Emote("point");
            var me = P;
            Vector3 dir = AimDir();
            float speed = bow.m_shared.m_attack.m_projectileVel > 1f ? bow.m_shared.m_attack.m_projectileVel : 50f;
            var hit = NewHit(ArrowDamage(bow, ammo, 1.5f), Skills.SkillType.Bows, dir, 200f);
            hit.m_ranged = true;
            hit.m_staggerMultiplier = 3f;
            Spawn(ammo.m_shared.m_attack.m_attackProjectile, me.m_eye.position + dir * 0.6f, dir, speed, hit, bow, ammo);
            return true;
        }

        public static bool CartRevolution(int lvl)
        {
            var me = P;
            if (me.InAttack()) return false;
            var weapon = me.GetCurrentWeapon();
            if (weapon == null) return false;
            // Carried weight as a fraction of capacity, clamped to 0..1, with capacity floored at
            // 1 to avoid dividing by zero.
            float load = Mathf.Clamp01(me.GetInventory().GetTotalWeight() / Mathf.Max(1f, me.GetMaxCarryWeight()));
            var dmg = weapon.GetDamage();
            // The multiplier grows from 1.5 when empty to 3.0 when fully loaded. At half load it
            // is 2.25.
            dmg.Modify(1.5f + 1.5f * load);
            bool swung = me.StartAttack(null, true) || me.StartAttack(null, false);
            if (!swung) Emote("roar");
            Run(CartRoutine(dmg, weapon.m_shared.m_skillType));
            return true;
        }

        /// <summary>
        /// Waits 0.35 s, then slams and damages 3.5 m around wherever the caster stands by then,
        /// with push 80 and stagger.
        /// </summary>
        private static IEnumerator CartRoutine(HitData.DamageTypes dmg, Skills.SkillType skill)
        {
            yield return new WaitForSeconds(0.35f);
            var me = P;
            if (me == null) yield break;
            GroundSlam(me.transform.position);
            AreaDamage(me.transform.position, 3.5f, dmg, skill, 80f, false, true);
        }

        public static bool SandAttack(int lvl)
        {
            var me = P;
            if (me.InAttack()) return false;
            var weapon = me.GetCurrentWeapon();
            if (weapon == null) return false;
            // Unlike the delayed weapon areas, the 1.3x damage lands at once, 2.2 m ahead on the
            // ground plane within 2.5 m, with stagger.
            var dmg = weapon.GetDamage();
            dmg.Modify(1.3f);
            Vector3 forward = me.GetLookDir(); forward.y = 0f; forward.Normalize();
            Vector3 center = me.transform.position + forward * 2.2f;
            bool swung = me.StartAttack(null, false);
            if (!swung) Emote("point");
            GroundSlam(center);
            AreaDamage(center, 2.5f, dmg, weapon.m_shared.m_skillType, 20f, false, true);
            return true;
        }

        public static bool Steal(int lvl)
        {
            // Only works at close range, 3.5 m within 50°. The return is true whenever a target
            // was found, even if the steal itself fails.
            var t = FindTarget(3.5f, 50f);
            if (t == null) { RoPlayer.Center("Chegue mais perto de um inimigo."); return false; }
            Emote("comehere");
            // (10 + 5*lvl + Dex/10) percent. Level 5 with Dex 50 gives 40%, or 0.4.
            float chance = (10f + 5f * lvl + RoPlayer.Stats.Dex / 10f) / 100f;
            StealFrom(t, chance, false);
            return true;
        }

        // Roubo real: pega 1 drop do inimigo (1x por vida do mob)
        public static bool StealFrom(Character t, float chance, bool silent)
        {
            // Checks run in this order: already stolen, no drop table, failed roll, no usable
            // drop. The target's ZDOID goes into SkillSystem.Stolen only on success, so failed
            // rolls can be tried again. With silent set, failure messages are suppressed.
            if (t == null || P == null) return false;
            var zid = t.GetZDOID();
            if (SkillSystem.Stolen.Contains(zid)) { if (!silent) RoPlayer.Center("Não há mais nada para furtar."); return false; }
            var cd = t.GetComponent<CharacterDrop>();
            if (cd == null || cd.m_drops == null || cd.m_drops.Count == 0)
            { if (!silent) RoPlayer.Center("Furto falhou."); return false; }
            // A chance of 1 or more always passes.
            if (UnityEngine.Random.value > chance)
            { if (!silent) RoPlayer.Center("Furto falhou."); return false; }

            var valid = new List<CharacterDrop.Drop>();
            foreach (var d in cd.m_drops)
            {
                // Only drops whose prefab carries an ItemDrop qualify, since the prefab name is
                // used for AddItem and the ItemDrop's shared name for the message.
                if (d.m_prefab != null && d.m_prefab.GetComponent<ItemDrop>() != null) valid.Add(d);
            }
            if (valid.Count == 0) { if (!silent) RoPlayer.Center("Furto falhou."); return false; }

            // Picks uniformly among the usable entries. The drop table's own chances and amounts
            // are not consulted.
            var drop = valid[UnityEngine.Random.Range(0, valid.Count)];
            SkillSystem.Stolen.Add(zid);
            var inv = P.GetInventory();
            // Adds one item of quality 1 by prefab name. A null result means it did not fit in the
            // inventory.
            var item = inv.AddItem(drop.m_prefab.name, 1, 1, 0, 0L, "", false, false);
            if (item == null)
            {
                // inventario do jogador cheio -> spawna embaixo dos pes no lugar de falhar
                Rewards.Spawn(drop.m_prefab.name, 1, P.transform.position);
            }
            // The message shows the item's localized display name.
            RoPlayer.Center("Furtou: " + Localization.instance.Localize(drop.m_prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name));
            return true;
        }

        // ---------- Elementos ----------

        public static HitData.DamageTypes Dmg(Elem e, float amount)
        {
            // Builds a single-type damage value. Spirit goes through Holy, while Earth and any
            // unlisted value become blunt damage.
            var d = new HitData.DamageTypes();
            switch (e)
            {
                case Elem.Fire: d.m_fire = amount; break;
                case Elem.Frost: d.m_frost = amount; break;
                case Elem.Lightning: d.m_lightning = amount; break;
                case Elem.Spirit: d = Holy(amount); break;
                case Elem.Poison: d.m_poison = amount; break;
                default: d.m_blunt = amount; break;
            }
            return d;
        }

        public static HitData.DamageTypes Holy(float amount)
        {
            // The full amount as generic damage plus half again as spirit, so Holy(10) is 10
            // generic and 5 spirit.
            return new HitData.DamageTypes { m_damage = amount, m_spirit = amount * 0.5f };
        }

        /// <summary>
        /// A linear scaling helper: a + BaseLevel*b. For example, (5, 0.5) at base level 20 gives
        /// 15.
        /// </summary>
        public static float MagicBase(float a, float b) => a + RoPlayer.Data.BaseLevel * b;

        /// <summary>
        /// Public access to the element burst visuals, with no damage.
        /// </summary>
        public static void Burst(Elem e, Vector3 pos) => ElemBurst(e, pos);

        private static void ElemBurst(Elem e, Vector3 pos)
        {
            // Frost and Spirit fall to the default ice-shard or fireball burst. Poison layers an
            // ice burst over a ground slam, and Earth is a slam alone.
            switch (e)
            {
                case Elem.Fire: ProjectileBurst(pos, "StaffFireball"); break;
                case Elem.Lightning: ProjectileBurst(pos, "StaffLightning", "StaffIceShards"); break;
                case Elem.Earth: GroundSlam(pos); break;
                case Elem.Poison: ProjectileBurst(pos, "StaffIceShards"); GroundSlam(pos); break;
                default: ProjectileBurst(pos, "StaffIceShards", "StaffFireball"); break;
            }
        }

        /// <summary>
        /// One burst at the centre, then count bursts spaced evenly on a horizontal circle of the
        /// given radius, all raised 0.4 m. Earth points are plain ground slams, and each one adds a
        /// camera shake.
        /// </summary>
        private static void RingBurst(Elem e, Vector3 center, float radius, int count)
        {
            ElemBurst(e, center + Vector3.up * 0.4f);
            for (int i = 0; i < count; i++)
            {
                float a = i * Mathf.PI * 2f / count;
                Vector3 p = center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius + Vector3.up * 0.4f;
                if (e == Elem.Earth) GroundSlam(p); else ElemBurst(e, p);
            }
        }

        // ---- corpo a corpo (espada/machado) com dano extra ----
        public static Func<int, bool> Strike(Func<int, float> mult, bool secondary, Elem addElem, Func<int, float> addAmount = null, string glow = null) => lvl =>
        {
            // Works like WeaponStrike, but the queued extra is a full damage value of the chosen
            // element. It is empty when addAmount is null. The glow plays only after a swing
            // actually started.
            var me = P;
            if (me.InAttack() || me.IsBlocking()) return false;
            HitData.DamageTypes extra = addAmount != null ? Dmg(addElem, addAmount(lvl)) : new HitData.DamageTypes();
            SkillSystem.SetPending(mult(lvl), extra, 1.6f);
            bool ok = secondary && me.StartAttack(null, true);
            if (!ok) ok = me.StartAttack(null, false);
            if (!ok) { SkillSystem.ClearPending(); return false; }
            if (glow != null) PotionGlow(glow, me);
            return true;
        };

        // ---- ao redor do alvo (ondas) ----
        public static Func<int, bool> MagicArea(Elem e, Func<int, float> perWave, Func<int, int> waves, float radius, float interval, bool stagger, bool undeadOnly, string emote) => lvl =>
        {
            // Waves land around the target's position at cast time and do not track it. Both
            // perWave and waves are evaluated once with the level, and at least one wave runs.
            var t = FindTarget(30f, 35f);
            if (t == null) { RoPlayer.Center("Nenhum alvo à frente."); return false; }
            Emote(emote ?? "point");
            PotionGlow("MeadEitrMinor", P);
            Run(WavesRoutine(e, t.transform.position, radius, perWave(lvl), Mathf.Max(1, waves(lvl)), interval, stagger, undeadOnly, false));
            return true;
        };

        // ---- ao redor do jogador (nova) ----
        public static Func<int, bool> MagicNova(Elem e, Func<int, float> perWave, Func<int, int> waves, float radius, float interval, bool stagger, bool undeadOnly, string emote) => lvl =>
        {
            // The waves re-centre on the caster each time, since followCaster is true. There are
            // no preconditions, so it always succeeds.
            Emote(emote ?? "cheer");
            Run(WavesRoutine(e, P.transform.position, radius, perWave(lvl), Mathf.Max(1, waves(lvl)), interval, stagger, undeadOnly, true));
            return true;
        };

        // ---- disparos dirigidos ao alvo (chuva/pedras) ----
        public static Func<int, bool> Scatter(Elem e, Func<int, float> perHit, Func<int, int> hits, float spread, float radius) => lvl =>
        {
            // Hits fall at random points within spread of the target's position at cast time, each
            // damaging within radius.
            var t = FindTarget(30f, 35f);
            if (t == null) { RoPlayer.Center("Nenhum alvo à frente."); return false; }
            Emote("point");
            PotionGlow("MeadEitrMinor", P);
            Run(ScatterRoutine(e, t.transform.position, perHit(lvl), Mathf.Max(1, hits(lvl)), spread, radius));
            return true;
        };

        // ---- arma (corpo a corpo) em area ----
        public static Func<int, bool> WeaponArea(Func<int, float> mult, AreaAt at, float radius, bool knock, float perm, Elem visual = Elem.Earth, bool swing = true) => lvl =>
        {
            // The weapon's damage and mult(lvl) are taken now, while the hit lands in
            // WeaponAreaRoutine 0.35 s later. The knock argument becomes the stagger flag and perm
            // becomes the push force. With swing false, no attack or emote plays.
            var me = P;
            if (me.InAttack()) return false;
            var weapon = me.GetCurrentWeapon();
            if (weapon == null) return false;
            Vector3 center;
            if (at == AreaAt.Target)
            {
                var t = FindTarget(8f, 40f);
                if (t == null) { RoPlayer.Center("Nenhum alvo à frente."); return false; }
                center = t.transform.position;
            }
            else if (at == AreaAt.Front)
            {
                Vector3 f = me.GetLookDir(); f.y = 0f; f.Normalize();
                center = me.transform.position + f * (radius * 0.8f);
            }
            else center = me.transform.position;
            var dmg = weapon.GetDamage();
            dmg.Modify(mult(lvl));
            if (swing)
            {
                bool ok = me.StartAttack(null, true) || me.StartAttack(null, false);
                if (!ok) Emote("roar");
            }
            Run(WeaponAreaRoutine(center, radius, dmg, weapon.m_shared.m_skillType, knock, perm, visual));
            return true;
        };

        // ---- projeteis de staff (mago/arqueiro) ----
        public static Func<int, bool> Missiles(Elem e, Func<int, float> perBolt, Func<int, int> count, float push) => lvl =>
        {
            // Fire uses the fireball staff. Lightning prefers lightning and then falls back to ice
            // and fire. Every other element uses ice shards, then fireball.
            Attack atk = e == Elem.Fire ? StaffAttack("StaffFireball")
                : e == Elem.Lightning ? StaffAttack("StaffLightning", "StaffIceShards", "StaffFireball")
                : StaffAttack("StaffIceShards", "StaffFireball");
            if (atk == null) return false;
            CastFx();
            Run(MissileRoutine(atk, e, perBolt(lvl), Mathf.Max(1, count(lvl)), push));
            return true;
        };

        // ---- flecha de arco, com possivel elemento extra ----
        public static Func<int, bool> BowShot(Func<int, float> mult, Func<int, int> arrows, float push, Elem addElem, float addPct = 0f) => lvl =>
        {
            // One arrow is consumed however many fire. addPct adds elemental damage as a fraction
            // of each arrow's physical damage, in BowRoutine.
            ItemDrop.ItemData bow, ammo;
            if (!GetBowAndAmmo(out bow, out ammo)) return false;
            P.GetInventory().RemoveItem(ammo, 1);
            Anim(bow.m_shared.m_attack.m_attackAnimation);
            Emote("point");
            Run(BowRoutine(bow, ammo, mult(lvl), Mathf.Max(1, arrows(lvl)), push, addElem, addPct));
            return true;
        };

        // ---- marcar um alvo ----
        public static Func<int, bool> MarkTarget(Func<int, float> bonus, float seconds, string text) => lvl =>
        {
            // The target within 15 m and 40° gets SkillSystem.Mark with bonus(lvl) for the given
            // seconds. The same text is broadcast as the mark kind and shown as floating text.
            var t = FindTarget(15f, 40f);
            if (t == null) { RoPlayer.Center("Nenhum alvo à frente."); return false; }
            SkillSystem.Mark(t, bonus(lvl), seconds);
            SkillSystem.BroadcastMarkKind(t, text, seconds);
            Emote("point");
            ProjectileBurst(t.GetTopPoint(), "StaffIceShards");
            if (DamageText.instance != null) DamageText.instance.ShowText(DamageText.TextType.Weak, t.GetTopPoint(), text, false);
            return true;
        };

        // ---- marcar area ----
        public static Func<int, bool> MarkArea(Func<int, float> bonus, float seconds, float radius, string text) => lvl =>
        {
            // Marks every living, untamed, non-player enemy within radius of the caster. The text
            // doubles as a switch: "Oratio" also gives each target a 50% chance of a 10 s curse
            // through States.Apply.
            Emote("challenge");
            var chars = new List<Character>();
            Character.GetCharactersInRange(P.transform.position, radius, chars);
            int count = 0;
            foreach (var c in chars)
            {
                if (c == null || c.IsPlayer() || c.IsDead() || c.IsTamed() || !BaseAI.IsEnemy(P, c)) continue;
                SkillSystem.Mark(c, bonus(lvl), seconds);
                SkillSystem.BroadcastMarkKind(c, text, seconds);
                if (text == "Oratio" && UnityEngine.Random.value < 0.5f) States.Apply(c, "curse", 10f);
                if (DamageText.instance != null) DamageText.instance.ShowText(DamageText.TextType.Weak, c.GetTopPoint(), text, false);
                count++;
            }
            RoPlayer.Center($"{text}: {count} inimigo(s).");
            return true;
        };

        // ---- enfraquecer alvo ----
        public static Func<int, bool> WeakenTarget(Func<int, float> reduction, float seconds, string text) => lvl =>
        {
            // The weakening is applied before the swing and does not depend on it. If no swing
            // starts, a point emote plays instead.
            var t = FindTarget(4f, 50f);
            if (t == null) { RoPlayer.Center("Chegue mais perto de um inimigo."); return false; }
            SkillSystem.Weaken(t, reduction(lvl), seconds);
            bool swung = P.StartAttack(null, false);
            if (!swung) Emote("point");
            if (DamageText.instance != null) DamageText.instance.ShowText(DamageText.TextType.Weak, t.GetTopPoint(), text, false);
            return true;
        };

        // ---- cura em grupo ----
        public static Func<int, bool> PartyHeal(Func<int, float> amount, string emote) => lvl =>
        {
            // amount(lvl) is scaled by HealMult, or by 1 when stats are unavailable, and is
            // applied in full to each player in HealRange.
            float a = amount(lvl) * (RoPlayer.Stats != null ? RoPlayer.Stats.HealMult : 1f);
            Emote(emote);
            foreach (var p in PartyInRange(ClassProgress.HealRange()))
            {
                Journal.Add("heal", (long)Mathf.Min(a, p.GetMaxHealth() - p.GetHealth()));
                p.Heal(a, true);
                PotionGlow("MeadHealthMedium", p);
                ClassProgress.AfterHeal(p, a);
            }
            return true;
        };

        // ---------- corrotinas ----------
        private static IEnumerator WavesRoutine(Elem e, Vector3 center, float radius, float perWave, int waves, float interval, bool stagger, bool undeadOnly, bool followCaster)
        {
            // Each wave plays a ring of 5 bursts at 0.7 of the radius, then damages the whole
            // radius with push 15. It waits interval after every wave, the last included, and
            // stops early if the caster dies.
            for (int w = 0; w < waves; w++)
            {
                if (P == null || P.IsDead()) yield break;
                if (followCaster) center = P.transform.position;
                RingBurst(e, center, radius * 0.7f, 5);
                AreaDamage(center, radius, Dmg(e, perWave), Skills.SkillType.ElementalMagic, 15f, undeadOnly, stagger);
                yield return new WaitForSeconds(interval);
            }
        }

        /// <summary>
        /// Each hit picks a random point in a disc of the given spread. It plays the element burst
        /// plus a ground slam there, then damages within radius with push 25 and stagger, 0.3 s
        /// apart.
        /// </summary>
        private static IEnumerator ScatterRoutine(Elem e, Vector3 center, float perHit, int hits, float spread, float radius)
        {
            for (int i = 0; i < hits; i++)
            {
                if (P == null || P.IsDead()) yield break;
                var off = UnityEngine.Random.insideUnitCircle * spread;
                Vector3 pos = center + new Vector3(off.x, 0f, off.y);
                ElemBurst(e, pos + Vector3.up * 0.4f);
                GroundSlam(pos);
                AreaDamage(pos, radius, Dmg(e, perHit), Skills.SkillType.ElementalMagic, 25f, false, true);
                yield return new WaitForSeconds(0.3f);
            }
        }

        /// <summary>
        /// Waits 0.35 s, roughly when the started swing connects. Earth draws one slam, and other
        /// elements draw a 5-point ring at 0.7 of the radius.
        /// </summary>
        private static IEnumerator WeaponAreaRoutine(Vector3 center, float radius, HitData.DamageTypes dmg, Skills.SkillType skill, bool stagger, float push, Elem visual)
        {
            yield return new WaitForSeconds(0.35f);
            if (P == null) yield break;
            if (visual == Elem.Earth) GroundSlam(center);
            else RingBurst(visual, center, radius * 0.7f, 5);
            AreaDamage(center, radius, dmg, skill, push, false, stagger);
        }

        /// <summary>
        /// Each missile calls ShootOne and so re-aims through AimDir, letting later bolts switch to
        /// a new nearest target. They fire 0.12 s apart.
        /// </summary>
        private static IEnumerator MissileRoutine(Attack atk, Elem e, float perBolt, int count, float push)
        {
            for (int i = 0; i < count; i++)
            {
                if (P == null || P.IsDead()) yield break;
                ShootOne(atk, Dmg(e, perBolt), push);
                yield return new WaitForSeconds(0.12f);
            }
        }

        public static void Counter(Character attacker, int lvl)
        {
            // Strikes the given attacker directly for (1.3 + 0.3*lvl) times the current weapon
            // damage, pushing it horizontally away with force 30. No distance check is made. The
            // StartAttack call is for the animation only, and its result is ignored.
            var me = P;
            if (me == null || attacker == null) return;
            var weapon = me.GetCurrentWeapon();
            if (weapon == null) return;
            var dmg = weapon.GetDamage();
            dmg.Modify(1.3f + 0.3f * lvl);
            Vector3 dir = attacker.transform.position - me.transform.position; dir.y = 0f; dir.Normalize();
            var hit = NewHit(dmg, weapon.m_shared.m_skillType, dir, 30f);
            hit.m_point = attacker.GetCenterPoint();
            me.StartAttack(null, false);
            attacker.Damage(hit);
        }

        public static bool BlitzBeat(int lvl)
        {
            var t = FindTarget(30f, 35f);
            if (t == null) { RoPlayer.Center("Nenhum alvo à frente."); return false; }
            var st = RoPlayer.Stats;
            // Pierce per hit is 0.2*Dex + 0.5*Int + 4 per SteelCrow level + 20. Dex 50, Int 20 and
            // no SteelCrow give 10 + 10 + 20 = 40. The number of hits equals the skill level.
            float per = st.Dex * 0.2f + st.Int * 0.5f + SkillSystem.Level("SteelCrow") * 4f + 20f;
            Emote("point");
            Run(BlitzRoutine(t, per, lvl));
            return true;
        }

        /// <summary>
        /// Damage is applied directly with no projectile, 0.2 s apart, trained as Bows. The Unity
        /// null check also stops the loop once the target object is destroyed.
        /// </summary>
        private static IEnumerator BlitzRoutine(Character t, float per, int hits)
        {
            for (int i = 0; i < hits; i++)
            {
                if (P == null || t == null || t.IsDead()) yield break;
                ProjectileBurst(t.GetTopPoint(), "StaffIceShards");
                var dmg = new HitData.DamageTypes { m_pierce = per };
                Vector3 dir = (t.transform.position - P.transform.position).normalized;
                var hit = NewHit(dmg, Skills.SkillType.Bows, dir, 5f);
                hit.m_ranged = true;
                hit.m_point = t.GetCenterPoint();
                t.Damage(hit);
                yield return new WaitForSeconds(0.2f);
            }
        }

        // ---------- Monge: esferas espirituais ----------
        public static bool CallSpirits(int lvl)
        {
            var me = P;
            int old = SkillSystem.Spheres;
            // Adds one sphere, capped at lvl, and never lowers the count. From 3 spheres at level
            // 5 the result is 4. From 5 spheres at level 3, Min gives 3 but Max keeps 5, so
            // nothing changes and the cast fails.
            SkillSystem.Spheres = Mathf.Max(old, Mathf.Min(lvl, SkillSystem.Spheres + 1));
            if (SkillSystem.Spheres == old)
            {
                RoPlayer.Center($"Esferas no máximo ({old}).");
                return false;
            }
            Emote("flex");
            PotionGlow("MeadEitrMinor", me);
            RoPlayer.Center($"Esferas espirituais: {SkillSystem.Spheres}");
            RoPlayer.Recalculate();
            return true;
        }

        public static bool FingerOffensive(int lvl)
        {
            // Fires as many spheres as the level allows and the caster holds. Level 3 with 5
            // spheres fires 3 and leaves 2.
            int n = Mathf.Min(lvl, SkillSystem.Spheres);
            if (n <= 0) { RoPlayer.Center("Sem esferas espirituais."); return false; }
            var me = P;
            var weapon = me.GetCurrentWeapon();
            // Without a weapon the base is 10. Each bolt then carries 0.8 of it as blunt and 0.4
            // as generic damage.
            float baseDmg = weapon != null ? weapon.GetDamage().GetTotalDamage() : 10f;
            SkillSystem.Spheres -= n;
            RoPlayer.Recalculate();
            var atk = StaffAttack("StaffIceShards", "StaffFireball");
            if (atk == null) return false;
            Emote("point");
            var dmg = new HitData.DamageTypes { m_blunt = baseDmg * 0.8f, m_damage = baseDmg * 0.4f };
            Run(SphereRoutine(atk, dmg, n));
            return true;
        }

        /// <summary>
        /// One projectile per consumed sphere, 0.12 s apart, trained as Unarmed and flagged as
        /// ranged.
        /// </summary>
        private static IEnumerator SphereRoutine(Attack atk, HitData.DamageTypes dmg, int n)
        {
            for (int i = 0; i < n; i++)
            {
                if (P == null) yield break;
                Vector3 dir = AimDir();
                var hit = NewHit(dmg, Skills.SkillType.Unarmed, dir, 15f);
                hit.m_ranged = true;
                var me = P;
                float speed = atk.m_projectileVel > 1f ? atk.m_projectileVel : 30f;
                Spawn(atk.m_attackProjectile, me.m_eye.position + dir * 0.6f, dir, speed, hit, null, null);
                yield return new WaitForSeconds(0.12f);
            }
        }

        public static bool AsuraStrike(int lvl)
        {
            var me = P;
            if (SkillSystem.Spheres <= 0) { RoPlayer.Center("Requer ao menos 1 esfera espiritual."); return false; }
            float eitr = me.GetEitr();
            // Eitr counts up to 1000. Level 5 with 150 eitr gives 4 + 5 + 1.5 = 10.5.
            float mult = 4.0f + lvl + Mathf.Min(eitr, 1000f) / 100f;
            // Reuses the Strike closure with a Spirit element but no addAmount, so only the
            // multiplier applies. Spheres and eitr are spent only if the swing started.
            if (!Strike(_ => mult, true, Elem.Spirit, null, null)(lvl)) return false;
            SkillSystem.Spheres = 0;
            me.UseEitr(eitr);
            GroundSlam(me.transform.position);
            RoPlayer.Recalculate();
            return true;
        }

        // ---------- Sábio ----------
        public static bool Abracadabra(int lvl)
        {
            // Pools the Active-kind skills that have a Use delegate. Abracadabra and AsuraStrike
            // are left out, which keeps this skill from calling itself.
            var pool = new List<SkillDef>();
            foreach (var s in SkillDefs.All)
            {
                if (!s.IsActive || s.Use == null) continue;
                if (s.Id == "Abracadabra" || s.Id == "AsuraStrike") continue;
                if (s.Kind != SkillKind.Active) continue; // so skills/magias de dano/suporte
                pool.Add(s);
            }
            if (pool.Count == 0) return false;
            Emote("shrug");
            // Up to five random picks. Each rolls a level from 1 to lvl, since the int
            // Random.Range excludes its upper bound, clamped to that skill's MaxLevel. A throwing
            // skill counts as a failed pick.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                var s = pool[UnityEngine.Random.Range(0, pool.Count)];
                int rl = Mathf.Clamp(UnityEngine.Random.Range(1, lvl + 1), 1, s.MaxLevel);
                bool ok;
                try { ok = s.Use(rl); } catch (Exception) { ok = false; }
                if (ok)
                {
                    RoPlayer.Center($"Abracadabra → {s.Name} nv. {rl}!");
                    return true;
                }
            }
            RoPlayer.Center("Abracadabra falhou...");
            // Reports success even when all five picks failed.
            return true;
        }

        public static bool Sanctuary(int lvl)
        {
            // The healing zone stays at the caster's position at cast time.
            var me = P;
            Emote("kneel");
            Run(SanctuaryRoutine(me.transform.position, lvl));
            return true;
        }

        // ---------- Renascimento ----------
        public static float ResurrectWindow(int lvl) => 120f + 60f * lvl;

        /// <summary>
        /// The window lasts 120 + 60*lvl seconds, so level 1 gives 180 s, shown as 3 min. The RPC
        /// carries position, level and caster name to the routed target 0, which ZRoutedRpc treats
        /// as everybody.
        /// </summary>
        public static bool Resurrect(int lvl)
        {
            var me = P;
            Emote("kneel");
            PotionGlow("MeadHealthMajor", me);
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, ResurrectRpc, new object[] { me.transform.position, lvl, me.GetPlayerName() });
            RoPlayer.Center("Ressuscitar: aliados mortos nos últimos " + (ResurrectWindow(lvl) / 60f).ToString("0") + " min serão chamados.");
            return true;
        }

        /// <summary>
        /// Called from the Game.Start postfix, when ZRoutedRpc.instance is expected to exist.
        /// </summary>
        public static void RegisterResurrectRpc()
        {
            ZRoutedRpc.instance.Register<Vector3, int, string>(ResurrectRpc, OnResurrect);
        }

        private static void OnResurrect(long sender, Vector3 pos, int lvl, string caster)
        {
            var me = P;
            // Runs on every receiving client. Players still dead are ignored, so only those who
            // have already respawned are pulled in.
            if (me == null || me.IsDead()) return;
            if (sender == ZDOMan.GetSessionID()) return; // o caster
            // The window is computed from the caster's level, not the receiver's.
            if (Time.time - LastDeathTime > ResurrectWindow(lvl)) return;
            LastDeathTime = -9999f; // consome uma carga
            float dist = Vector3.Distance(me.transform.position, pos);
            // Beyond 30 m the receiver is teleported near the caster, with a random ±2 m
            // horizontal offset and 1 m up, unless the inventory blocks teleporting.
            if (dist > 30f)
            {
                if (!me.IsTeleportable(false)) { RoPlayer.Center(caster + " tentou te ressuscitar, mas você carrega itens que não podem ser teleportados."); return; }
                me.TeleportTo(pos + new Vector3(UnityEngine.Random.Range(-2f, 2f), 1f, UnityEngine.Random.Range(-2f, 2f)), me.transform.rotation, true);
            }
            // After a teleport the heal waits 4 s; otherwise it waits 0.2 s.
            RoPlayer.Center("<color=#ffe080>" + caster + " te ressuscitou!</color>");
            // ao sair do respawn o HP ja esta cheio; cura apos um atraso para sobrescrever
            Run(ResurrectHeal(lvl, dist > 30f ? 4f : 0.2f));
        }

        /// <summary>
        /// Heals 25% of max HP per caster level, clamped to a full heal from level 4 up.
        /// </summary>
        private static IEnumerator ResurrectHeal(int lvl, float delay)
        {
            yield return new WaitForSeconds(delay);
            var me = P;
            if (me != null && !me.IsDead())
            {
                me.Heal(me.GetMaxHealth() * Mathf.Clamp01(0.25f * lvl), true);
                PotionGlow("MeadHealthMajor", me);
            }
        }

        // ---------- restantes: visual alinhado pela base ----------
        private static void ExtraBuffFx(string id, Character target, bool caster)
        {
            // Falls back to flex with MeadStaminaMinor for ids not in BuffVisuals, so every buff
            // gets some feedback.
            string[] fx;
            if (!BuffVisuals.TryGetValue(id, out fx)) fx = new[] { "flex", "MeadStaminaMinor" };
            if (caster) Emote(fx[0]);
            PotionGlow(fx[1], target);
        }

        [HarmonyPatch(typeof(Player), "OnDeath")]
        private static class PlayerDeathPatch
        {
            /// <summary>
            /// Runs for every Player's death, but only records the local player's.
            /// </summary>
            private static void Postfix(Player __instance)
            {
                if (__instance == Player.m_localPlayer) LastDeathTime = Time.time;
            }
        }

        [HarmonyPatch(typeof(Game), "Start")]
        private static class ResurrectRpcPatch
        {
            /// <summary>
            /// Registers the resurrect handler each time a game session starts.
            /// </summary>
            private static void Postfix()
            {
                RegisterResurrectRpc();
            }
        }

        // ---- corotinas ----
        private static IEnumerator MagnumBreakRoutine(int lvl, HitData.DamageTypes baseDmg)
        {
            // After 0.35 s it draws a centre burst and 8 fireball bursts on a 2.8 m ring, then
            // hits enemies within 4 m of the caster's current position with push 60.
            yield return new WaitForSeconds(0.35f);
            var me = P;
            if (me == null) yield break;
            Vector3 center = me.transform.position;
            GroundSlam(center);
            ProjectileBurst(center + Vector3.up * 0.3f, "StaffFireball");
            for (int i = 0; i < 8; i++)
            {
                float a = i * Mathf.PI * 2f / 8f;
                Vector3 p = center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 2.8f + Vector3.up * 0.3f;
                ProjectileBurst(p, "StaffFireball");
            }
            var dmg = baseDmg;
            // Weapon damage is scaled by 1 + 0.2*lvl, then gains fire equal to 20% of its physical
            // part. At level 5 with 50 slash that gives 100 slash and 20 fire.
            dmg.Modify(1.0f + 0.2f * lvl);
            dmg.m_fire += (dmg.m_blunt + dmg.m_slash + dmg.m_pierce) * 0.2f;
            var chars = new List<Character>();
            Character.GetCharactersInRange(me.transform.position, 4f, chars);
            foreach (var c in chars)
            {
                // The filter skips the caster, players, corpses and non-enemies.
                if (c == null || c == me || c.IsPlayer() || c.IsDead()) continue;
                if (!BaseAI.IsEnemy(me, c)) continue;
                Vector3 dir = c.transform.position - me.transform.position; dir.y = 0f; dir.Normalize();
                // The trained skill comes from the weapon held when the hit lands, and is Swords
                // if none is held.
                var hit = NewHit(dmg, me.GetCurrentWeapon() != null ? me.GetCurrentWeapon().m_shared.m_skillType : Skills.SkillType.Swords, dir, 60f);
                hit.m_point = c.GetCenterPoint();
                c.Damage(hit);
            }
        }

        private static IEnumerator FireBallRoutine(Vector3 center, int lvl)
        {
            // After 0.4 s, fire (10 + BL) * (1 + 0.15*lvl) hits 4 m around the fixed centre with
            // push 30. At BL 20 and level 2 that is 39.
            yield return new WaitForSeconds(0.4f);
            if (P == null) yield break;
            ProjectileBurst(center + Vector3.up * 0.5f, "StaffFireball");
            for (int i = 0; i < 5; i++)
            {
                float a = i * Mathf.PI * 2f / 5f;
                // Five bursts on a ring of radius 2.2. The 0.3 height is scaled with it, so they
                // sit about 0.66 m up.
                ProjectileBurst(center + new Vector3(Mathf.Cos(a), 0.3f, Mathf.Sin(a)) * 2.2f, "StaffFireball");
            }
            var dmg = new HitData.DamageTypes();
            dmg.m_fire = (10f + BaseLevel * 1f) * (1f + 0.15f * lvl);
            AreaDamage(center, 4f, dmg, Skills.SkillType.ElementalMagic, 30f, false, false);
        }

        /// <summary>
        /// Each arrow re-aims and recomputes its damage from the bow and ammo, 0.12 s apart.
        /// </summary>
        private static IEnumerator BowRoutine(ItemDrop.ItemData bow, ItemDrop.ItemData ammo, float mult, int arrows, float push, Elem addElem, float addPct)
        {
            var prefab = ammo.m_shared.m_attack.m_attackProjectile;
            float speed = bow.m_shared.m_attack.m_projectileVel > 1f ? bow.m_shared.m_attack.m_projectileVel : 50f;
            for (int i = 0; i < arrows; i++)
            {
                var me = P;
                if (me == null) yield break;
                Vector3 dir = AimDir();
                var dmg = ArrowDamage(bow, ammo, mult);
                if (addPct > 0f)
                {
                    // Extra element damage is a share of the physical part only. Pierce 40 with
                    // addPct 0.25 and Fire adds 10 fire.
                    float baseTotal = dmg.m_blunt + dmg.m_slash + dmg.m_pierce;
                    dmg.Add(Dmg(addElem, baseTotal * addPct));
                }
                var hit = NewHit(dmg, Skills.SkillType.Bows, dir, push);
                hit.m_ranged = true;
                Spawn(prefab, me.m_eye.position + dir * 0.6f, dir, speed, hit, bow, ammo);
                yield return new WaitForSeconds(0.12f);
            }
        }

        private static IEnumerator SanctuaryRoutine(Vector3 center, int lvl)
        {
            // Heal per tick is 4 + 2*lvl + 0.15*BL, so level 3 at BL 40 gives 16. The radius is 5
            // m plus any SanctuaryRange from the equipped relic.
            float heal = (4f + 2.0f * lvl + RoPlayer.Data.BaseLevel * 0.15f);
            float r = 5f + (RoPlayer.Stats != null && RoPlayer.Stats.Relic != null ? RoPlayer.Stats.Relic.SanctuaryRange : 0f);
            // Ticks 4 + lvl times, one per second, so level 3 gives 7 ticks.
            for (int i = 0; i < 4 + lvl; i++)
            {
                if (P == null) yield break;
                ProjectileBurst(center + Vector3.up * 0.3f, "StaffIceShards");
                var players = new List<Player>();
                Player.GetPlayersInRange(center, r, players);
                // Every player in the radius is healed each tick, scaled by HealMult. The journal
                // logs only the HP each one was missing.
                foreach (var p in players) { float amt = heal * (RoPlayer.Stats != null ? RoPlayer.Stats.HealMult : 1f); Journal.Add("heal", (long)Mathf.Min(amt, p.GetMaxHealth() - p.GetHealth())); p.Heal(amt, true); }
                // The same base amount, not scaled by HealMult, hits Undead and Demon enemies as
                // Holy damage trained under BloodMagic. 16 becomes 16 generic plus 8 spirit.
                AreaDamage(center, r, Dmg(Elem.Spirit, heal), Skills.SkillType.BloodMagic, 5f, true, false);
                yield return new WaitForSeconds(1.0f);
            }
        }
    }
}
