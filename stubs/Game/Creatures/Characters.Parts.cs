// Stand-in for the game's creature parts: HitData, Skills, SEMan and status effects, AI, drops, ragdoll, animation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

public class HitData
{
    public DamageTypes m_damage;
    public Vector3 m_point, m_dir;
    public float m_pushForce, m_staggerMultiplier = 1f;
    public Skills.SkillType m_skill;
    public bool m_ranged;
    public ZDOID m_attacker = ZDOID.None;

    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier; m_fire *= multiplier;
            m_frost *= multiplier; m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier;
        }
        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier; m_blunt += other.m_blunt * multiplier; m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier; m_fire += other.m_fire * multiplier; m_frost += other.m_frost * multiplier;
            m_lightning += other.m_lightning * multiplier; m_poison += other.m_poison * multiplier; m_spirit += other.m_spirit * multiplier;
        }
        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var f in typeof(DamageTypes).GetFields())
                if (f.GetValue(this) is float v && v != 0f) parts.Add(f.Name.Substring(2) + " " + v.ToString("0.#", CultureInfo.InvariantCulture));
            return string.Join(", ", parts);
        }
    }

    public void SetAttacker(Character attacker) => m_attacker = attacker != null ? attacker.GetZDOID() : ZDOID.None;
    public Character GetAttacker()
    {
        if (m_attacker.IsNone() || ZNetScene.instance == null) return null;
        var go = ZNetScene.instance.FindInstance(m_attacker);
        return go != null ? go.GetComponent<Character>() : null;
    }
    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public void ApplyModifier(float multiplier) => m_damage.Modify(multiplier);

    // Stand-in armor rule: the physical part shrinks by 50 / (50 + armor).
    internal void ApplyArmor(float armor)
    {
        float f = 50f / (50f + armor);
        m_damage.m_blunt *= f; m_damage.m_slash *= f; m_damage.m_pierce *= f;
    }
}

public class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic, Unarmed, Pickaxes,
        WoodCutting, Crossbows, Jump, Sneak, Run, Swim, Fishing, Ride, All = 999
    }

    public Dictionary<SkillType, float> m_skillLevels = new Dictionary<SkillType, float>();
    public float GetSkillLevel(SkillType skillType) => m_skillLevels.TryGetValue(skillType, out var v) ? v : 0f;
}

/// <summary>The status effects running on one character.</summary>
public class SEMan
{
    readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    readonly Character m_character;

    public SEMan(Character character) => m_character = character;

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        var se = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return se != null ? AddStatusEffect(se, resetTime, itemLevel, skillLevel) : null;
    }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        var have = GetStatusEffect(statusEffect.NameHash());
        if (have != null)
        {
            if (resetTime) { have.m_ttl = statusEffect.m_ttl; have.ResetTime(); }
            return have;
        }
        var se = UnityEngine.Object.Instantiate(statusEffect);
        se.name = statusEffect.name;
        m_statusEffects.Add(se);
        se.Setup(m_character);
        return se;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        var se = GetStatusEffect(nameHash);
        if (se == null) return false;
        m_statusEffects.Remove(se);
        se.Stop();
        return true;
    }

    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;
    public bool HaveStatusEffectCategory(string cat) => m_statusEffects.Exists(s => s.m_category == cat);
    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(s => s.NameHash() == nameHash);
    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public void Update(float dt)
    {
        foreach (var se in m_statusEffects.ToArray()) se.UpdateStatusEffect(dt);
        m_statusEffects.RemoveAll(se => { if (!se.IsDone()) return false; se.Stop(); return true; });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyHealthRegen(ref float regenMultiplier) { foreach (var se in m_statusEffects) se.ModifyHealthRegen(ref regenMultiplier); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyStaminaRegen(ref float staminaMultiplier) { foreach (var se in m_statusEffects) se.ModifyStaminaRegen(ref staminaMultiplier); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyEitrRegen(ref float eitrMultiplier) { foreach (var se in m_statusEffects) se.ModifyEitrRegen(ref eitrMultiplier); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse, bool minZero = true)
    {
        foreach (var se in m_statusEffects) se.ModifyAttackStaminaUsage(baseStaminaUse, ref staminaUse);
        if (minZero && staminaUse < 0f) staminaUse = 0f;
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "", m_tooltip = "", m_category = "";
    public Sprite m_icon;
    public float m_ttl;
    public EffectList m_startEffects = new EffectList();
    protected Character m_character;
    protected float m_time;

    public int NameHash() => name.GetStableHashCode();
    public virtual void Setup(Character character)
    {
        m_character = character;
        m_startEffects.Create(character.transform.position, character.transform.rotation, character.transform);
    }
    public virtual void UpdateStatusEffect(float dt) => m_time += dt;
    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;
    public void ResetTime() => m_time = 0f;
    public float GetRemaningTime() => m_ttl - m_time;
    public virtual void Stop() { }
    public virtual void ModifyHealthRegen(ref float regenMultiplier) { }
    public virtual void ModifyStaminaRegen(ref float staminaRegen) { }
    public virtual void ModifyEitrRegen(ref float eitrRegen) { }
    public virtual void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
}

public class SE_Stats : StatusEffect
{
    public float m_healthUpFront, m_staminaUpFront, m_eitrUpFront, m_attackStaminaModifier;
    public float m_healthRegenMultiplier = 1f, m_staminaRegenMultiplier = 1f, m_eitrRegenMultiplier = 1f;

    public override void Setup(Character character)
    {
        base.Setup(character);
        if (m_healthUpFront > 0f) character.Heal(m_healthUpFront);
        if (m_staminaUpFront > 0f) character.AddStamina(m_staminaUpFront);
        if (m_eitrUpFront > 0f) character.AddEitr(m_eitrUpFront);
    }
    public override void ModifyHealthRegen(ref float regenMultiplier) => regenMultiplier *= m_healthRegenMultiplier;
    public override void ModifyStaminaRegen(ref float staminaRegen) => staminaRegen *= m_staminaRegenMultiplier;
    public override void ModifyEitrRegen(ref float eitrRegen) => eitrRegen *= m_eitrRegenMultiplier;
    public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) => staminaUse += baseStaminaUse * m_attackStaminaModifier;
}

public class BaseAI : MonoBehaviour
{
    public float m_viewRange = 30f;
    protected Character m_character;
    protected bool m_alerted, m_huntPlayer;

    void Awake() => m_character = GetComponent<Character>();

    // Players and tamed creatures are one side, the wild creatures the other.
    public static bool IsEnemy(Character a, Character b)
    {
        if (a == null || b == null || a == b) return false;
        bool sideA = a.IsTamed() || a.GetFaction() == Character.Faction.Players;
        bool sideB = b.IsTamed() || b.GetFaction() == Character.Faction.Players;
        return sideA != sideB;
    }
    public void Alert() => m_alerted = true;
    public bool IsAlerted() => m_alerted;
    public void SetHuntPlayer(bool hunt) => m_huntPlayer = hunt;
    public bool HuntPlayer() => m_huntPlayer;
}

/// <summary>Once alerted (or hunting), the creature runs to the nearest enemy player.</summary>
public class MonsterAI : BaseAI
{
    void Update()
    {
        if ((!m_alerted && !m_huntPlayer) || m_character == null || m_character.IsDead()) return;
        Player target = null;
        float best = m_huntPlayer ? float.MaxValue : m_viewRange;
        foreach (var p in Player.GetAllPlayers())
        {
            float d = Vector3.Distance(p.transform.position, transform.position);
            if (!p.IsDead() && d < best && IsEnemy(m_character, p)) { best = d; target = p; }
        }
        if (target == null || best <= 2f) return;
        var dir = target.transform.position - transform.position; dir.y = 0f;
        if (dir.sqrMagnitude < 0.0001f) return;
        transform.rotation = Quaternion.LookRotation(dir);
        // The creature slides its transform straight toward the target, stopping 2 units short,
        // with no pathfinding, collision or movement animation. The game's monster AI moves
        // through its pathfinding and character movement instead.
        transform.position += dir.normalized * Mathf.Min(best - 2f, m_character.m_runSpeed * Time.deltaTime);
    }
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();
    Character m_character;
    bool m_dropsEnabled = true;

    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1, m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_levelMultiplier = true;
    }

    void Awake() => m_character = GetComponent<Character>();

    public void SetDropsEnabled(bool enabled) => m_dropsEnabled = enabled;

    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        var list = new List<KeyValuePair<GameObject, int>>();
        int level = m_character != null ? m_character.GetLevel() : 1;
        foreach (var d in m_drops)
        {
            if (d.m_prefab == null || UnityEngine.Random.value > d.m_chance) continue;
            int n = UnityEngine.Random.Range(d.m_amountMin, d.m_amountMax + 1) * (d.m_levelMultiplier ? level : 1);
            if (n > 0) list.Add(new KeyValuePair<GameObject, int>(d.m_prefab, n));
        }
        return list;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath()
    {
        if (!m_dropsEnabled) return;
        DropItems(GenerateDropList(), m_character != null ? m_character.GetCenterPoint() : transform.position, 0.5f);
    }

    public static void DropItems(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos, float dropArea)
    {
        foreach (var kv in drops)
            for (int left = kv.Value; left > 0;)
            {
                var go = Instantiate(kv.Key, centerPos + UnityEngine.Random.insideUnitSphere * dropArea, Quaternion.identity);
                var d = go.GetComponent<ItemDrop>();
                if (d == null) break;
                d.SetStack(left);
                left -= d.m_itemData.m_stack;
            }
    }
}

/// <summary>A body left by a death: it keeps the loot and drops it when it fades.</summary>
public class Ragdoll : MonoBehaviour
{
    public float m_ttl = 3f;
    List<KeyValuePair<GameObject, int>> m_loot;
    float m_time;

    public void Setup(CharacterDrop characterDrop) { if (characterDrop != null) SaveLootList(characterDrop); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void SaveLootList(CharacterDrop characterDrop) => m_loot = characterDrop.GenerateDropList();

    void Update()
    {
        m_time += Time.deltaTime;
        if (m_time < m_ttl) return;
        if (m_loot != null) CharacterDrop.DropItems(m_loot, transform.position + Vector3.up * 0.75f, 0.5f);
        m_loot = null;
        ZNetScene.Remove(gameObject);
    }
}

/// <summary>Animation events of a character's model; a hit pauses the animator for a moment.</summary>
public class CharacterAnimEvent : MonoBehaviour
{
    Animator m_animator;
    float m_pauseTimer;

    void Awake() => m_animator = GetComponent<Animator>();
    void Update() => CustomFixedUpdate(Time.deltaTime);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        if (m_pauseTimer <= 0f) return;
        m_pauseTimer -= fixedDeltaTime;
        if (m_pauseTimer <= 0f && m_animator != null) m_animator.speed = 1f;
    }

    public void Pause(float pauseTime)
    {
        m_pauseTimer = pauseTime;
        if (m_animator != null) m_animator.speed = 0.0001f;
    }
}

public class ZSyncAnimation : MonoBehaviour
{
    public Animator m_animator;
    void Awake() => m_animator = GetComponentInChildren<Animator>();
    public void SetSpeed(float speed) { if (m_animator != null) m_animator.speed = speed; }
    public float GetSpeed() => m_animator != null ? m_animator.speed : 1f;
    /// <summary>
    /// The trigger goes straight to the local Animator and is not shared with other peers. The
    /// game's ZSyncAnimation also syncs animator triggers over the network.
    /// </summary>
    public void SetTrigger(string name) { if (m_animator != null) m_animator.SetTrigger(name); }
}

public class VisEquipment : MonoBehaviour
{
    public Transform m_rightHand, m_leftHand;
}
