// Stand-in for the game's creatures: Character, Humanoid, Player (health, stamina, eitr, foods, attacks, equipment).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using ItemData = ItemDrop.ItemData;
using ItemType = ItemDrop.ItemData.ItemType;

public class Character : MonoBehaviour, Hoverable
{
    public enum Faction
    {
        Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss,
        MistlandsMonsters, Dverger, PlayerSpawned, TrainingDummy
    }

    static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Faction m_faction = Faction.ForestMonsters;
    public bool m_boss, m_tamed;
    public string m_defeatSetGlobalKey = "";
    public float m_health = 10f, m_walkSpeed = 1.6f, m_speed = 4f, m_runSpeed = 7f;
    public Transform m_eye;
    public EffectList m_deathEffects = new EffectList();

    protected ZNetView m_nview;
    protected ZSyncAnimation m_zanim;
    protected SEMan m_seman;
    protected BaseAI m_baseAI;
    protected HitData m_lastHit;
    protected int m_level = 1;
    protected bool m_dead, m_blocking, m_teleporting;
    protected float m_stamina, m_maxStamina, m_eitr, m_maxEitr, m_staminaUsedAt, m_eitrUsedAt;
    protected string m_emote = "";
    float m_hp = -1f, m_maxHealth = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Awake()
    {
        s_characters.Add(this);
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_baseAI = GetComponent<BaseAI>();
        m_seman = new SEMan(this);
        if (m_nview != null && m_nview.IsValid()) m_level = Mathf.Max(1, m_nview.GetZDO().GetInt("level", 1));
        SetupMaxHealth();
    }

    protected virtual void OnDestroy() => s_characters.Remove(this);

    protected virtual void Update()
    {
        m_teleporting = false;
        m_seman.Update(Time.deltaTime);
        CheckDeath();
    }

    // Max health from the base health and the level; a new character starts full.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void SetupMaxHealth()
    {
        SetMaxHealth(m_health * m_level);
        if (m_hp < 0f) m_hp = m_maxHealth;
    }

    public static List<Character> GetAllCharacters() => s_characters;
    public static void GetCharactersInRange(Vector3 point, float radius, List<Character> characters)
    {
        foreach (var c in s_characters)
            if (Vector3.Distance(c.transform.position, point) < radius) characters.Add(c);
    }

    public virtual bool IsPlayer() => false;
    public bool IsDead() => m_dead;
    public bool IsTamed() => m_tamed;
    public bool IsBoss() => m_boss;
    public Faction GetFaction() => m_faction;
    public int GetLevel() => m_level;
    public SEMan GetSEMan() => m_seman;
    public BaseAI GetBaseAI() => m_baseAI;
    public virtual bool InAttack() => false;
    public virtual bool IsBlocking() => m_blocking;
    public bool IsTeleporting() => m_teleporting;
    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
    public long GetOwner() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetOwner() : 0L;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual string GetHoverName() => Utils.Localize(m_name);
    public string GetHoverText() => GetHoverName();

    public Vector3 GetCenterPoint() => transform.position + Vector3.up * 0.9f;
    public Vector3 GetTopPoint() => transform.position + Vector3.up * 1.8f;
    public Vector3 GetLookDir() => m_eye != null ? m_eye.forward : transform.forward;

    public void SetLevel(int level)
    {
        if (level < 1) return;
        float f = GetHealthPercentage();
        m_level = level;
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("level", level);
        SetupMaxHealth();
        m_hp = f * m_maxHealth;
    }

    public float GetHealth() => Mathf.Max(0f, m_hp);
    public float GetMaxHealth() => m_maxHealth;
    public float GetHealthPercentage() => GetHealth() / m_maxHealth;
    public void SetMaxHealth(float health) { m_maxHealth = Mathf.Max(0.01f, health); if (m_hp > m_maxHealth) m_hp = m_maxHealth; }
    public void SetHealth(float health) => m_hp = Mathf.Min(health, m_maxHealth);
    public void Heal(float hp, bool showText = true) { if (!m_dead && hp > 0f) m_hp = Mathf.Min(m_hp + hp, m_maxHealth); }
    public void UseHealth(float hp) { if (hp <= 0f) return; m_hp -= hp; CheckDeath(); }

    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public void AddStamina(float v) => m_stamina = Mathf.Clamp(m_stamina + v, 0f, m_maxStamina);
    public void UseStamina(float v) { m_stamina = Mathf.Max(0f, m_stamina - v); m_staminaUsedAt = Time.time; }
    public bool HaveStamina(float v = 0f) => m_stamina >= v;
    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;
    public void AddEitr(float v) => m_eitr = Mathf.Clamp(m_eitr + v, 0f, m_maxEitr);
    public virtual void UseEitr(float v) { if (v <= 0f) return; m_eitr = Mathf.Max(0f, m_eitr - v); m_eitrUsedAt = Time.time; }
    public bool HaveEitr(float v = 0f) => m_eitr >= v;

    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        if (m_teleporting) return false;
        transform.position = pos; transform.rotation = rot;
        m_teleporting = true;
        return true;
    }

    public void Stagger(Vector3 forceDirection) { if (m_zanim != null) m_zanim.SetTrigger("stagger"); }

    public bool StartEmote(string emote, bool oneshot = true)
    {
        if (InAttack()) return false;
        m_emote = emote;
        if (m_zanim != null) m_zanim.SetTrigger("emote_" + emote);
        return true;
    }
    protected void StopEmote() { if (m_emote != "" && m_zanim != null) m_zanim.SetTrigger("emote_stop"); m_emote = ""; }

    protected virtual float GetBodyArmor() => 0f;
    protected virtual float GetBlockPower() => 0f;

    // Single peer: the hit is handled here at once, as its owner does.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        RPC_Damage(ZDOMan.GetSessionID(), hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (hit == null || m_dead || m_teleporting) return;
        m_lastHit = hit;
        if (hit.m_point == Vector3.zero) hit.m_point = GetCenterPoint();
        if (IsBlocking())
        {
            float total = hit.GetTotalDamage();
            if (total > 0f) hit.ApplyModifier(Mathf.Max(0f, total - GetBlockPower()) / total);
            UseStamina(10f);
        }
        float armor = GetBodyArmor();
        if (armor > 0f) hit.ApplyArmor(armor);
        float dmg = hit.GetTotalDamage();
        // Only blocking and body armor shrink the hit here. The game also applies the target's
        // per-type damage modifiers (weaknesses, resistances and immunities) before subtracting
        // health.
        m_hp -= dmg;
        if (DamageText.instance != null)
            DamageText.instance.ShowText(dmg > 0f ? DamageText.TextType.Normal : DamageText.TextType.Immune, hit.m_point, dmg.ToString("0"), IsPlayer());
        if (m_baseAI != null) m_baseAI.Alert();
        CheckDeath();
    }

    void CheckDeath() { if (!m_dead && m_hp <= 0f && m_maxHealth > 0f) OnDeath(); }

    // Death: the death effects spawn (a ragdoll among them keeps the loot), the drops fall, the object goes.
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnDeath()
    {
        m_dead = true;
        var drop = GetComponent<CharacterDrop>();
        foreach (var go in m_deathEffects.Create(transform.position, transform.rotation))
        {
            var ragdoll = go.GetComponent<Ragdoll>();
            if (ragdoll == null) continue;
            if (drop != null) drop.SetDropsEnabled(false);
            ragdoll.Setup(drop);
        }
        if (drop != null) drop.OnDeath();
        if (m_defeatSetGlobalKey.Length > 0 && ZoneSystem.instance != null) ZoneSystem.instance.SetGlobalKey(m_defeatSetGlobalKey);
        ZNetScene.Remove(gameObject);
    }
}

public class Humanoid : Character
{
    public ItemDrop m_unarmedWeapon;
    public ItemData m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_ammoItem;
    protected Inventory m_inventory;
    protected Attack m_currentAttack;
    ItemData m_currentWeapon;
    Character m_attackTarget;
    float m_attackTime, m_drawTime;
    bool m_drawing;

    public override void Awake()
    {
        m_inventory = new Inventory("Inventory", null, 8, 4);
        m_inventory.m_onChanged += () =>
        {
            foreach (var it in new[] { m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_ammoItem })
                if (it != null && !m_inventory.ContainsItem(it)) UnequipItem(it, false);
        };
        base.Awake();
    }

    protected override void Update()
    {
        base.Update();
        if (m_currentAttack == null) return;
        float dt = Time.deltaTime;
        if (m_drawing)
        {
            m_drawTime += dt;
            if (GetAttackDrawPercentage() >= 1f) { m_drawing = false; m_currentAttack.Fire(this, m_currentWeapon, m_attackTarget, 1f); }
            return;
        }
        // The swing lasts m_attackDuration at animator speed 1.
        m_attackTime += dt * (m_zanim != null ? m_zanim.GetSpeed() : 1f);
        if (m_attackTime >= m_currentAttack.m_attackDuration) m_currentAttack = null;
    }

    public Inventory GetInventory() => m_inventory;
    public ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon()) return m_rightItem;
        if (m_leftItem != null && m_leftItem.IsWeapon()) return m_leftItem;
        return m_unarmedWeapon != null ? m_unarmedWeapon.m_itemData : null;
    }
    public ItemData GetAmmoItem()
        => m_ammoItem ?? m_inventory.GetAllItems().Find(i => i.m_shared.m_itemType == ItemType.Ammo);
    public bool IsDrawingBow() => m_drawing;
    public override bool InAttack() => m_currentAttack != null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackDrawPercentage()
        => m_drawing && m_currentAttack != null ? Mathf.Clamp01(m_drawTime / Mathf.Max(0.01f, m_currentAttack.m_drawDurationMin)) : 0f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsTeleportable() => m_inventory.IsTeleportable();

    protected override float GetBodyArmor()
    {
        float a = 0f;
        foreach (var it in m_inventory.GetEquippedItems()) a += it.GetArmor();
        return a;
    }
    protected override float GetBlockPower()
    {
        var b = m_leftItem != null && m_leftItem.m_shared.m_itemType == ItemType.Shield ? m_leftItem : GetCurrentWeapon();
        return b != null ? b.GetBaseBlockPower() : 0f;
    }

    // Costs (stamina through SEMan, eitr through Attack) are paid, then the swing hits or the bow starts drawing.
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (InAttack() || m_dead) return false;
        var weapon = GetCurrentWeapon();
        if (weapon == null) return false;
        var atk = secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (atk == null || string.IsNullOrEmpty(atk.m_attackAnimation)) return false;
        float stamina = atk.m_attackStamina;
        m_seman.ModifyAttackStaminaUsage(atk.m_attackStamina, ref stamina);
        float eitr = Attack.GetAttackEitr(this, weapon);
        if (!HaveStamina(stamina) || (eitr > 0f && !HaveEitr(eitr))) return false;
        UseStamina(stamina);
        if (eitr > 0f) UseEitr(eitr);
        StopEmote();
        m_currentAttack = atk; m_currentWeapon = weapon; m_attackTarget = target; m_attackTime = 0f; m_drawTime = 0f;
        if (m_zanim != null) m_zanim.SetTrigger(atk.m_attackAnimation);
        if (atk.m_bowDraw) m_drawing = true;
        else atk.Fire(this, weapon, target, 1f);
        return true;
    }

    ref ItemData Slot(ItemData.ItemType t)
    {
        switch (t)
        {
            case ItemType.Helmet: return ref m_helmetItem;
            case ItemType.Chest: return ref m_chestItem;
            case ItemType.Legs: return ref m_legItem;
            case ItemType.Shoulder: return ref m_shoulderItem;
            case ItemType.Utility: case ItemType.Trinket: return ref m_utilityItem;
            case ItemType.Ammo: return ref m_ammoItem;
            case ItemType.Shield: case ItemType.Bow: case ItemType.TwoHandedWeaponLeft: return ref m_leftItem;
            default: return ref m_rightItem;
        }
    }

    public bool EquipItem(ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !item.IsEquipable() || !m_inventory.ContainsItem(item)) return false;
        if (item.m_equipped) return true;
        var t = item.m_shared.m_itemType;
        bool twoLeft = t == ItemType.Bow || t == ItemType.TwoHandedWeaponLeft;
        if (t == ItemType.TwoHandedWeapon || twoLeft) { UnequipItem(m_rightItem, false); UnequipItem(m_leftItem, false); }
        else if (t == ItemType.Shield && m_rightItem != null && m_rightItem.m_shared.m_itemType == ItemType.TwoHandedWeapon) UnequipItem(m_rightItem, false);
        else if (t is ItemType.OneHandedWeapon or ItemType.Torch or ItemType.Tool
            && m_leftItem != null && m_leftItem.m_shared.m_itemType != ItemType.Shield) UnequipItem(m_leftItem, false);
        ref var slot = ref Slot(t);
        UnequipItem(slot, false);
        slot = item;
        item.m_equipped = true;
        if (triggerEquipEffects && item.m_shared.m_equipStatusEffect != null) m_seman.AddStatusEffect(item.m_shared.m_equipStatusEffect);
        return true;
    }

    public void UnequipItem(ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        ref var slot = ref Slot(item.m_shared.m_itemType);
        if (slot == item) slot = null;
        item.m_equipped = false;
        if (item.m_shared.m_equipStatusEffect != null) m_seman.RemoveStatusEffect(item.m_shared.m_equipStatusEffect.NameHash(), true);
    }

    public void UseItem(Inventory inventory, ItemData item, bool fromInventoryGui)
    {
        inventory ??= m_inventory;
        if (item == null || !inventory.ContainsItem(item)) return;
        if (item.IsEquipable()) { if (item.m_equipped) UnequipItem(item); else EquipItem(item); }
        else if (item.m_shared.m_itemType == ItemType.Consumable) ConsumeItem(inventory, item);
    }

    public virtual bool ConsumeItem(Inventory inventory, ItemData item, bool checkWorldLevel = false) => false;

    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        var drop = go != null ? go.GetComponent<ItemDrop>() : null;
        if (drop == null || m_dead) return false;
        int n = drop.m_itemData.m_stack;
        if (!m_inventory.AddItem(drop.m_itemData.Clone())) return false;
        ShowPickupMessage(drop.m_itemData, n);
        ZNetScene.Remove(go);
        return true;
    }

    public void ShowPickupMessage(ItemData item, int amount)
        => Utils.Message(MessageHud.MessageType.TopLeft, "Added " + Utils.Localize(item.m_shared.m_name) + " x" + amount);
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    static readonly List<Player> s_players = new List<Player>();

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public string m_playerName = "";
    public float m_baseHP = 25f, m_baseStamina = 50f, m_maxCarryWeight = 300f, m_staminaRegen = 6f, m_eitrRegen = 2f;
    public bool m_autoRun;
    public EffectList m_skillLevelupEffects = new EffectList();
    Skills m_skills;
    List<Food> m_foods = new List<Food>();
    public bool m_intro;
    float m_deathTime;

    public class Food
    {
        public string m_name;
        public ItemData m_item;
        public float m_time, m_health, m_stamina, m_eitr;
    }

    public override void Awake()
    {
        s_players.Add(this);
        m_skills = GetComponent<Skills>();
        m_health = m_baseHP;
        base.Awake();
        m_maxStamina = m_stamina = m_baseStamina;
    }

    protected override void OnDestroy() { base.OnDestroy(); s_players.Remove(this); }

    public static List<Player> GetAllPlayers() => s_players;
    public static void GetPlayersInRange(Vector3 point, float range, List<Player> players)
    {
        foreach (var p in s_players)
            if (Vector3.Distance(p.transform.position, point) < range) players.Add(p);
    }

    public void SetLocalPlayer() => m_localPlayer = this;
    public string GetPlayerName() => m_playerName;
    public override string GetHoverName() => m_playerName;
    public override bool IsPlayer() => true;
    public Skills GetSkills() => m_skills;
    public bool InPlaceMode() => m_rightItem != null && m_rightItem.m_shared.m_itemType == ItemType.Tool;
    public bool InIntro() => m_intro;
    public Vector3 GetHeadPoint() => m_eye != null ? m_eye.position : GetTopPoint();
    public bool IsEncumbered() => m_inventory.GetTotalWeight() > GetMaxCarryWeight();

    public bool IsTeleportable(bool showMessage)
    {
        bool ok = IsTeleportable();
        if (!ok && showMessage) Utils.Message(MessageHud.MessageType.Center, "You carry items that cannot be teleported");
        return ok;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UseEitr(float v) => base.UseEitr(v);

    // Regeneration, food timers and the local player's keys, once a frame.
    protected override void Update()
    {
        base.Update();
        if (m_dead) { if (Time.time - m_deathTime > 10f) Respawn(); return; }
        float dt = Time.deltaTime;
        UpdateFood(dt);
        float hpMult = 1f, stMult = 1f, eMult = 1f;
        m_seman.ModifyHealthRegen(ref hpMult);
        m_seman.ModifyStaminaRegen(ref stMult);
        m_seman.ModifyEitrRegen(ref eMult);
        float regen = 1f;
        foreach (var f in m_foods) regen += f.m_item.m_shared.m_foodRegen;
        Heal(regen * hpMult * dt / 10f, false);
        if (Time.time - m_staminaUsedAt > 1f) AddStamina(m_staminaRegen * stMult * dt);
        if (Time.time - m_eitrUsedAt > 1f) AddEitr(m_eitrRegen * eMult * dt);
        if (this == m_localPlayer) UpdateInput(dt);
    }

    void UpdateFood(float dt)
    {
        foreach (var f in m_foods) f.m_time -= dt;
        m_foods.RemoveAll(f => f.m_time <= 0f);
        GetTotalFoodValue(out float hp, out float stamina, out float eitr);
        SetMaxHealth(hp);
        m_maxStamina = stamina; m_stamina = Mathf.Min(m_stamina, stamina);
        m_maxEitr = eitr; m_eitr = Mathf.Min(m_eitr, eitr);
    }

    void UpdateInput(float dt)
    {
        for (int i = 0; i < 8; i++) if (Input.GetKeyDown(KeyCode.Alpha1 + i)) UseHotbarItem(i + 1);
        if (Input.GetMouseButtonDown(0)) StartAttack(null, false);
        if (Input.GetMouseButtonDown(2)) StartAttack(null, true);
        m_blocking = Input.GetMouseButton(1);
        // Movement only happens with m_autoRun set: the transform is moved directly along the
        // flattened look direction, with no physics body. In the game the player is moved through
        // its character controller and input.
        if (!m_autoRun) return;
        bool heavy = IsEncumbered(), run = !heavy && Input.GetKey(KeyCode.LeftShift) && HaveStamina(1f);
        float speed = heavy ? m_walkSpeed : run ? m_runSpeed * GetRunSpeedFactor() : m_speed * GetJogSpeedFactor();
        if (run) UseStamina(10f * dt);
        var dir = GetLookDir(); dir.y = 0f;
        transform.position += dir.normalized * speed * dt;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseHotbarItem(int index)
    {
        var item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null) UseItem(null, item, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP; stamina = m_baseStamina; eitr = 0f;
        foreach (var f in m_foods) { hp += f.m_health; stamina += f.m_stamina; eitr += f.m_eitr; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMaxCarryWeight() => m_maxCarryWeight;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetJogSpeedFactor() => 1f + MovementModifier();
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetRunSpeedFactor() => (1f + MovementModifier()) * (1f + (m_skills != null ? m_skills.GetSkillLevel(Skills.SkillType.Run) : 0f) / 400f);
    float MovementModifier()
    {
        float m = 0f;
        foreach (var it in m_inventory.GetEquippedItems()) m += it.m_shared.m_movementModifier;
        return m;
    }

    public List<Food> GetFoods() => m_foods;
    public void ClearFood() => m_foods.Clear();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanEat(ItemData item, bool showMessages)
    {
        foreach (var f in m_foods)
            if (f.m_item.m_shared.m_name == item.m_shared.m_name)
            {
                if (showMessages) Utils.Message(MessageHud.MessageType.Center, "You can't eat more " + Utils.Localize(item.m_shared.m_name));
                return false;
            }
        if (m_foods.Count < 3) return true;
        if (showMessages) Utils.Message(MessageHud.MessageType.Center, "You are too full");
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EatFood(ItemData item)
    {
        if (!CanEat(item, false)) return false;
        var s = item.m_shared;
        m_foods.Add(new Food
        {
            m_name = item.m_dropPrefab != null ? item.m_dropPrefab.name : s.m_name, m_item = item.Clone(),
            m_time = s.m_foodBurnTime, m_health = s.m_food, m_stamina = s.m_foodStamina, m_eitr = s.m_foodEitr
        });
        UpdateFood(0f);
        return true;
    }

    // Food is eaten (CanEat, EatFood), a potion's status effect starts; one item is used up.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool ConsumeItem(Inventory inventory, ItemData item, bool checkWorldLevel = false)
    {
        if (item == null || inventory == null || !inventory.ContainsItem(item)) return false;
        var s = item.m_shared;
        bool food = s.m_food > 0f || s.m_foodStamina > 0f || s.m_foodEitr > 0f;
        if (food && !CanEat(item, true)) return false;
        var se = s.m_consumeStatusEffect;
        if (se != null && se.m_category != "" && m_seman.HaveStatusEffectCategory(se.m_category))
        {
            Utils.Message(MessageHud.MessageType.Center, "You can't consume this yet");
            return false;
        }
        if (food && !EatFood(item)) return false;
        if (se != null) m_seman.AddStatusEffect(se, true);
        inventory.RemoveItem(item, 1);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnDeath()
    {
        // Nothing is dropped and the inventory stays with the player. In the game, a player's
        // death leaves a tombstone that holds the carried items.
        m_dead = true;
        m_deathTime = Time.time;
        m_foods.Clear();
        m_currentAttack = null;
        Utils.Message(MessageHud.MessageType.Center, "You died");
    }

    // Ten seconds after death the player rises again at its spawn point (the bed if set, else the world centre), restored.
    void Respawn()
    {
        var profile = Game.instance != null ? Game.instance.GetPlayerProfile() : null;
        var pos = profile != null && profile.HaveCustomSpawnPoint() ? profile.GetCustomSpawnPoint() : Vector3.zero;
        if ((profile == null || !profile.HaveCustomSpawnPoint()) && ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(pos, out float gy)) pos.y = gy;
        m_dead = false;
        TeleportTo(pos, transform.rotation, true);
        UpdateFood(0f);
        SetHealth(GetMaxHealth()); m_stamina = m_maxStamina; m_eitr = m_maxEitr;
        Utils.Message(MessageHud.MessageType.Center, "You wake up at your spawn point");
    }
}
