/*
 * Handles short crowd-control states caused by skill hits. OnHit only looks at the last skill used
 * within 1.5 s: it may add a relic slow for volley skills, then rolls that skill's chance from the
 * fixed table. Apply sends a routed RPC carrying the target's ZDO id, and OnState, registered at
 * game start, records the expiry locally and starts or extends a StateBrain on the target.
 * StateBrain lowers movement speeds on the owning peer, staggers frozen or stunned targets and
 * adds a coloured light. Once the latest expiry passes it restores the speeds and removes itself.
 */
using System.Collections.Generic;
using HarmonyLib;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
    // Short CCs: freeze (no movement/attack), stun, blind (low vision),
    // curse (weakened). Server decides, applies for both sides.
    public static class States
    {
        /// <summary>
        /// One name shared by the registration in GameStartPatch and the call in Apply.
        /// </summary>
        private const string Rpc = "RO_State";
        public const string Freeze = "freeze", Stun = "stun", Blind = "blind", Curse = "curse", Slow = "slow";
        // skill -> triggers (state, chance, seconds)
        private class Entry { public string State; public float Chance, Seconds; public Entry(string s, float c, float sec) { State = s; Chance = c; Seconds = sec; } }
        /// <summary>
        /// Each skill id maps to one state, a chance from 0 to 1 and a duration in seconds; for
        /// example, Bash stuns 20% of the time for 1.5 s.
        /// </summary>
        private static readonly Dictionary<string, Entry> Map = new Dictionary<string, Entry>
        {
            { "FrostDiver", new Entry(Freeze, .7f, 3f) }, { "StormGust", new Entry(Freeze, .3f, 3f) },
            { "JackFrost", new Entry(Freeze, .4f, 3f) }, { "DiamondDust", new Entry(Freeze, .4f, 3f) },
            { "LowStrike", new Entry(Stun, .3f, 1.5f) }, { "CounterSlash", new Entry(Stun, .5f, 2f) },
            { "MagnumBreak", new Entry(Stun, .2f, 1.5f) }, { "Bash", new Entry(Stun, .2f, 1.5f) },
            { "SandAttack", new Entry(Blind, .8f, 8f) },
        };

        // Relic: volley skills also slow on hit (3 s).
        public static void OnHit(Character target)
        {
            // Bosses are skipped entirely here, so Apply's boss halving only affects other
            // callers.
            if (target == null || target.IsBoss() || Time.time - SkillSystem.LastSkillTime > 1.5f) return;
            var rs = RoPlayer.Stats;
            if (rs != null && rs.Relic != null && rs.Relic.VolleySlow &&
                Relics.VolleySkills.Contains(SkillSystem.LastSkillId) && !Has(target, Slow))
                Apply(target, Slow, 3f);
            if (!Map.TryGetValue(SkillSystem.LastSkillId, out var m)) return;
            // A state that is still running is not re-rolled or extended from this path, and a
            // roll above the chance misses.
            if (Has(target, m.State) || Random.value > m.Chance) return;
            Apply(target, m.State, m.Seconds);
        }

        /// <summary>
        /// Expiry times per target and state, filled on each peer that receives the RPC; Has reads
        /// only this local table.
        /// </summary>
        private static readonly Dictionary<string, float> Active = new Dictionary<string, float>();
        /// <summary>
        /// Keys combine the Unity instance id and the state, e.g. "12345|freeze", so several states
        /// can be tracked per target.
        /// </summary>
        private static string K(Character c, string s) => c.GetInstanceID() + "|" + s;
        public static bool Has(Character c, string s) =>
            c != null && Active.TryGetValue(K(c, s), out float u) && u > Time.time;

        public static void Apply(Character c, string state, float seconds)
        {
            var zdo = MonsterMods.Zdo(c);
            if (zdo == null || ZRoutedRpc.instance == null) return;
            // For example, FrostDiver's 3 s freeze on a titled monster lasts 1.5 s.
            if (c.IsBoss() || MonsterMods.Title(c) != "") seconds *= 0.5f; // half duration on bosses and titled monsters
            ZRoutedRpc.instance.InvokeRoutedRPC(0, Rpc, zdo.m_uid, state, seconds);
        }

        [HarmonyPatch(typeof(Game), "Start")]
        private static class GameStartPatch
        {
            private static void Postfix()
            {
                // Registering in the Game.Start postfix makes the handler exist before any Apply
                // can send.
                ZRoutedRpc.instance.Register<ZDOID, string, float>(Rpc, OnState);
            }
        }

        private static void OnState(long sender, ZDOID id, string state, float seconds)
        {
            if (ZNetScene.instance == null) return;
            var go = ZNetScene.instance.FindInstance(id);
            var c = go != null ? go.GetComponent<Character>() : null;
            if (c == null) return;
            // The local expiry is overwritten with the new duration, while StateBrain separately
            // keeps the later of the old and new end times.
            Active[K(c, state)] = Time.time + seconds;
            // An existing brain is reused, so a second state extends the same timer instead of
            // adding another component.
            var brain = c.GetComponent<StateBrain>() ?? c.gameObject.AddComponent<StateBrain>();
            brain.Begin(state, seconds);
            if (DamageText.instance != null)
                DamageText.instance.ShowText(DamageText.TextType.Weak, c.GetTopPoint() + Vector3.up * 0.4f,
                    Name(state) + "!", false);
        }

        /// <summary>
        /// Display labels for floating text; an unknown id is shown unchanged.
        /// </summary>
        public static string Name(string s)
        {
            switch (s)
            {
                case Freeze: return "Congelado";
                case Stun: return "Atordoado";
                case Blind: return "Cego";
                case Curse: return "Amaldiçoado";
                case Slow: return "Lento";
                default: return s;
            }
        }
    }

    // Per-target timer + effect runner for states. Movement states scale speed
    // until the state runs out.
    public class StateBrain : MonoBehaviour
    {
        private Character _c;
        /// <summary>
        /// -1 marks base speeds as not yet captured; they are captured once, so stacked states
        /// scale from the original values rather than already reduced ones.
        /// </summary>
        private float _base = -1f, _baseRun = -1f, _baseWalk = -1f;
        private float _until;
        /// <summary>
        /// Only the latest state is kept, and it alone picks the speed factor and light colour.
        /// </summary>
        private string _state;
        private GameObject _light;

        public void Begin(string state, float seconds)
        {
            if (_c == null) _c = GetComponent<Character>();
            if (_c == null) return;
            if (_base < 0f) { _base = _c.m_speed; _baseRun = _c.m_runSpeed; _baseWalk = _c.m_walkSpeed; }
            _state = state;
            // Max keeps the longer end: a 3 s freeze at t=10 followed by a 1.5 s stun at t=11
            // still ends at 13.
            _until = Mathf.Max(_until, Time.time + seconds);
            Apply(0);
        }

        private void Apply(float f)
        {
            var zdo = MonsterMods.Zdo(_c);
            // Speed changes and stagger only run on the peer that owns the character's ZDO.
            if (zdo != null && zdo.IsOwner())
            {
                // Freeze and stun stop movement, curse keeps 70%, slow 50%, and blind leaves speed
                // alone; for example, a run speed of 7 under slow becomes 3.5.
                float m = (_state == States.Freeze || _state == States.Stun) ? 0f :
                          _state == States.Curse ? 0.7f : _state == States.Slow ? 0.5f : 1f;
                _c.m_speed = _base * m; _c.m_runSpeed = _baseRun * m; _c.m_walkSpeed = _baseWalk * m;
                // A failing stagger is swallowed, so the light below is still set up.
                try
                {
                if (_state == States.Stun || _state == States.Freeze)
                    _c.Stagger(-_c.transform.forward);
                }
                catch (System.Exception) { }
            }
            if (_light == null)
            {
                _light = new GameObject("RO_StateLight");
                _light.transform.SetParent(transform, false);
                _light.transform.localPosition = Vector3.up * 1.2f;
                var lt = _light.AddComponent<Light>();
                lt.type = LightType.Point; lt.range = 4f; lt.intensity = 2f; lt.shadows = LightShadows.None;
            }
            var l = _light.GetComponent<Light>();
            // Curse and any unlisted state fall through to purple.
            l.color = _state == States.Freeze ? new Color(0.5f, 0.8f, 1f) :
                      _state == States.Stun ? new Color(1f, 1f, 0.4f) :
                      _state == States.Blind ? new Color(0.4f, 0.4f, 0.4f) : // blind = reduced vision
                      _state == States.Slow ? new Color(0.4f, 1f, 0.6f) : new Color(0.6f, 0.2f, 0.8f);
        }

        private void Update()
        {
            if (_c == null) return;
            // Restore base speed only once every CC is over (a new hit
            // may have re-applied during the old state).
            if (Time.time >= _until)
            {
                // Speeds are restored on every peer holding a brain, using whatever base that peer
                // captured, then the light and the component go.
                if (_base >= 0f) { _c.m_speed = _base; _c.m_runSpeed = _baseRun; _c.m_walkSpeed = _baseWalk; }
                if (_light != null) Destroy(_light);
                Destroy(this);
                return;
            }
        }
    }
}
