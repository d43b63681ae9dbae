// Stand-in for the game's item classes: ItemDrop (+ItemData, SharedData), Attack, Projectile, Pickable, EffectList.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();
    ZNetView m_nview;

    // A clone's m_dropPrefab points at itself after Instantiate: it is set back to the registered prefab.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_itemData.m_dropPrefab == null || m_itemData.m_dropPrefab == gameObject)
        {
            var p = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject)) : null;
            if (p != null) m_itemData.m_dropPrefab = p;
        }
    }

    public void SetStack(int stack) => m_itemData.m_stack = Mathf.Clamp(stack, 1, Mathf.Max(1, m_itemData.m_shared.m_maxStackSize));

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1, m_quality = 1, m_variant, m_worldLevel;
        public float m_durability = 100f;
        public bool m_equipped, m_pickedUp;
        public long m_crafterID;
        public string m_crafterName = "";
        public Vector2i m_gridPos;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Customization, Legs, Hands,
            Trophy, TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Attach_Atgeir, Fish, TwoHandedWeaponLeft,
            AmmoNonEquipable, Trinket
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "", m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1, m_maxQuality = 1, m_value;
            public float m_weight = 1f, m_food, m_foodStamina, m_foodEitr, m_foodBurnTime, m_foodRegen;
            public float m_armor, m_armorPerLevel, m_blockPower, m_blockPowerPerLevel, m_movementModifier, m_maxDurability = 100f;
            public bool m_teleportable = true, m_useDurability;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public HitData.DamageTypes m_damages, m_damagesPerLevel;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack { m_attackAnimation = "" };
            public StatusEffect m_consumeStatusEffect, m_equipStatusEffect;
        }

        public ItemData Clone()
        {
            var c = (ItemData)MemberwiseClone();
            c.m_customData = new Dictionary<string, string>(m_customData);
            return c;
        }

        public float GetWeight() => m_shared.m_weight * m_stack;
        public bool IsWeapon() => m_shared.m_itemType is ItemType.OneHandedWeapon or ItemType.TwoHandedWeapon
            or ItemType.TwoHandedWeaponLeft or ItemType.Bow or ItemType.Torch;
        public bool IsEquipable() => IsWeapon() || m_shared.m_itemType is ItemType.Shield or ItemType.Helmet or ItemType.Chest
            or ItemType.Legs or ItemType.Shoulder or ItemType.Utility or ItemType.Ammo or ItemType.Tool or ItemType.Trinket;

        public HitData.DamageTypes GetDamage() => GetDamage(m_quality, m_worldLevel);
        /// <summary>
        /// worldLevel is ignored in this stub, unlike the game, which raises the damage with the
        /// world level.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HitData.DamageTypes GetDamage(int quality, float worldLevel)
        {
            var d = m_shared.m_damages;
            d.Add(m_shared.m_damagesPerLevel, quality - 1);
            return d;
        }
        public float GetArmor() => GetArmor(m_quality, m_worldLevel);
        /// <summary>
        /// worldLevel is ignored here as well, where the game adds armor per world level.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetArmor(int quality, float worldLevel) => m_shared.m_armor + Mathf.Max(0, quality - 1) * m_shared.m_armorPerLevel;
        public float GetBaseBlockPower() => GetBaseBlockPower(m_quality);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetBaseBlockPower(int quality) => m_shared.m_blockPower + Mathf.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel;

        public string GetTooltip(int stackOverride = -1) => GetTooltip(this, m_quality, false, m_worldLevel, stackOverride);

        /// <summary>
        /// Builds plain English labels in a fixed order, where the game's tooltip uses localization
        /// tokens and shows many more lines.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1)
        {
            var s = item.m_shared;
            var inv = CultureInfo.InvariantCulture;
            var sb = new StringBuilder(Utils.Localize(s.m_description));
            int stack = stackOverride >= 0 ? stackOverride : item.m_stack;
            sb.Append("\nWeight: ").Append((s.m_weight * stack).ToString("0.0", inv));
            if (s.m_value > 0) sb.Append("\nValue: ").Append(s.m_value * stack);
            if (s.m_maxQuality > 1) sb.Append("\nQuality: ").Append(qualityLevel);
            if (s.m_food > 0f || s.m_foodStamina > 0f || s.m_foodEitr > 0f)
                sb.Append("\nHealth: ").Append(s.m_food.ToString("0", inv)).Append("  Stamina: ").Append(s.m_foodStamina.ToString("0", inv))
                  .Append("  Eitr: ").Append(s.m_foodEitr.ToString("0", inv)).Append("\nDuration: ").Append((s.m_foodBurnTime / 60f).ToString("0", inv))
                  .Append(" min  Healing: ").Append(s.m_foodRegen.ToString("0", inv)).Append(" hp/tick");
            var d = item.GetDamage(qualityLevel, worldLevel);
            if (d.GetTotalDamage() > 0f) sb.Append("\nDamage: ").Append(d);
            float armor = item.GetArmor(qualityLevel, worldLevel);
            if (armor > 0f) sb.Append("\nArmor: ").Append(armor.ToString("0", inv));
            float block = item.GetBaseBlockPower(qualityLevel);
            if (block > 0f) sb.Append("\nBlock power: ").Append(block.ToString("0", inv));
            if (s.m_consumeStatusEffect != null) sb.Append("\n").Append(Utils.Localize(s.m_consumeStatusEffect.m_name));
            return sb.ToString().TrimStart('\n');
        }
    }
}

/// <summary>Inventory grid slot.</summary>
public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

/// <summary>One attack of a weapon: costs, animation, projectile and effects.</summary>
[Serializable]
public class Attack
{
    public string m_attackAnimation = "attack";
    public float m_attackStamina = 10f, m_attackEitr, m_damageMultiplier = 1f, m_attackRange = 2.5f, m_attackDuration = 0.8f;
    public float m_projectileVel = 30f, m_projectileVelMin = 2f, m_drawDurationMin = 1f;
    public bool m_bowDraw;
    public GameObject m_attackProjectile;
    public EffectList m_hitTerrainEffect = new EffectList(), m_triggerEffect = new EffectList(), m_startEffect = new EffectList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float GetAttackEitr(Character character, ItemDrop.ItemData weapon)
        => weapon != null && weapon.m_shared.m_attack != null ? weapon.m_shared.m_attack.m_attackEitr : 0f;

    /// <summary>The strike itself: a projectile when the attack (or the bow's ammo) has one, else a melee hit.</summary>
    internal void Fire(Humanoid owner, ItemDrop.ItemData weapon, Character target, float draw)
    {
        m_startEffect.Create(owner.transform.position, owner.transform.rotation, owner.transform);
        var hit = new HitData { m_damage = weapon.GetDamage(), m_skill = weapon.m_shared.m_skillType, m_dir = owner.GetLookDir() };
        hit.m_damage.Modify(m_damageMultiplier);
        hit.SetAttacker(owner);
        GameObject proj = m_attackProjectile;
        ItemDrop.ItemData ammo = null;
        if (m_bowDraw)
        {
            ammo = owner.GetAmmoItem();
            if (ammo == null) return;
            proj = ammo.m_shared.m_attack.m_attackProjectile;
            hit.m_damage.Add(ammo.GetDamage());
            owner.GetInventory().RemoveItem(ammo, 1);
        }
        if (proj != null)
        {
            hit.m_ranged = true;
            Vector3 from = owner.m_eye != null ? owner.m_eye.position : owner.GetCenterPoint();
            Vector3 dir = target != null ? (target.GetCenterPoint() - from).normalized : owner.GetLookDir();
            var go = UnityEngine.Object.Instantiate(proj, from + dir * 0.6f, Quaternion.LookRotation(dir));
            var p = go.GetComponent<Projectile>();
            if (p != null) p.Setup(owner, dir * Mathf.Lerp(m_projectileVelMin, m_projectileVel, draw), 0f, hit, weapon, ammo);
            return;
        }
        if (target == null)
        {
            float best = m_attackRange + 1f;
            foreach (var c in Character.GetAllCharacters())
            {
                var to = c.transform.position - owner.transform.position;
                if (c == owner || c.IsDead() || !BaseAI.IsEnemy(owner, c) || to.magnitude >= best || Vector3.Dot(to, owner.GetLookDir()) < 0f) continue;
                best = to.magnitude; target = c;
            }
            if (target == null) { m_triggerEffect.Create(owner.transform.position + owner.GetLookDir() * m_attackRange, Quaternion.identity); return; }
        }
        hit.m_point = target.GetCenterPoint();
        hit.m_dir = (target.transform.position - owner.transform.position).normalized;
        target.Damage(hit);
        var ev = owner.GetComponentInChildren<CharacterAnimEvent>();
        if (ev != null) ev.Pause(0.05f);
    }
}

/// <summary>Flies each frame along its velocity and strikes the first enemy it passes, then despawns.</summary>
public class Projectile : MonoBehaviour
{
    public EffectList m_hitEffects = new EffectList();
    public float m_ttl = 4f;
    Character m_owner;
    Vector3 m_vel;
    HitData m_damage;
    float m_age;

    /// <summary>
    /// hitNoise, item and ammo are ignored in this stub, while the game's projectile keeps the item
    /// and ammo and uses the noise.
    /// </summary>
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner; m_vel = velocity; m_damage = hitData ?? new HitData();
    }

    /// <summary>
    /// Hits are found by distance rather than by physics. Each frame, any non-ally whose centre
    /// lies within 1 m of the segment travelled that frame is struck, where the game's projectile
    /// casts against colliders.
    /// </summary>
    void Update()
    {
        if (m_damage == null) return;
        m_age += Time.deltaTime;
        Vector3 a = transform.position, b = a + m_vel * Time.deltaTime, ab = b - a;
        transform.position = b;
        foreach (var c in Character.GetAllCharacters())
        {
            if (c == m_owner || c.IsDead() || (m_owner != null && !BaseAI.IsEnemy(m_owner, c))) continue;
            Vector3 p = c.GetCenterPoint();
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            if (Vector3.Distance(p, a + ab * t) > 1f) continue;
            m_damage.m_point = p; m_damage.m_dir = m_vel.normalized;
            c.Damage(m_damage);
            m_hitEffects.Create(p, transform.rotation);
            m_damage = null;
            ZNetScene.Remove(gameObject);
            return;
        }
        if (m_age > m_ttl) { m_damage = null; ZNetScene.Remove(gameObject); }
    }
}

/// <summary>A harvestable: Interact → RPC_Pick → Drop of its item.</summary>
public class Pickable : MonoBehaviour, Hoverable, Interactable
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public bool m_picked;
    ZNetView m_nview;

    void Awake() => m_nview = GetComponent<ZNetView>();

    public string GetHoverName() => m_itemPrefab != null ? Utils.Localize(m_itemPrefab.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_name ?? m_itemPrefab.name) : name;
    public string GetHoverText() => m_picked ? "" : GetHoverName() + "\n[E] Pick";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (m_picked || repeat || m_nview == null || !m_nview.IsValid()) return false;
        RPC_Pick(ZDOMan.GetSessionID(), 0);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Pick(long sender, int bonus)
    {
        if (m_picked) return;
        if (m_itemPrefab != null) Drop(m_itemPrefab, 0, m_amount + bonus);
        m_picked = true;
        m_nview.GetZDO().Set("picked", true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Drop(GameObject prefab, int offset, int stack)
    {
        var go = Instantiate(prefab, transform.position + Vector3.up * 0.2f + Vector3.right * (0.3f * offset), Quaternion.identity);
        var d = go.GetComponent<ItemDrop>();
        if (d != null) d.SetStack(stack);
    }
}

/// <summary>Effects spawned together (vfx, sfx, ragdolls).</summary>
[Serializable]
public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }

    /// <summary>
    /// variant is ignored, so every enabled effect spawns, where the game skips effects whose own
    /// variant does not match.
    /// </summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        var list = new List<GameObject>();
        foreach (var e in m_effectPrefabs)
        {
            if (e == null || !e.m_enabled || e.m_prefab == null) continue;
            var go = UnityEngine.Object.Instantiate(e.m_prefab, basePos, baseRot);
            go.transform.localScale *= scale;
            if (baseParent != null) go.transform.SetParent(baseParent, true);
            list.Add(go);
        }
        return list.ToArray();
    }
}
