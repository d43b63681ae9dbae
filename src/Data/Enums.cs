namespace RagnarokValheim.Data
{
    /// <summary>
    /// Tipo de um bônus de carta, equipamento ou habilidade (aplicado em RoStats.Apply). Os nomes
    /// ficam salvos nos dados dos itens ("ro_ench"): não renomear.
    /// </summary>
    public enum Fx
    {
        Str, Agi, Vit, Int, Dex, Luk, AllStats, MaxHpPct, MaxSpPct, MaxHpFlat, MaxSpFlat, StaminaFlat,
        DamagePct, MeleePct, RangedPct, MagicPct, VsFactionPct, ResistFactionPct, CritPct, FleePct,
        AddFirePct, AddFrostPct, AddPoisonPct, AddLightningPct, AddSpiritPct, ResistFirePct, ResistFrostPct,
        ResistPoisonPct, ResistLightningPct, HpRegenPct, SpRegenPct, MoveSpeedPct, CarryWeight, ExpPct,
        ZenyPct, StaminaCostPct, SpCostPct, DamageReductionPct, WeaponPct, BlockPct, CooldownPct, PotionPct,
        RefinePct, DiscountPct, OverchargePct, DoubleAttackPct, TripleAttackPct, CritDamagePct, SnatchPct,
        AttackSpeedPct, DrawSpeedPct, HealPct, SongDurationPct, SkillDamagePct, MarkedDamagePct,
    }

    /// <summary>
    /// Elemento estilo RO de monstros e armas. Neutro é 0 (sem Ward equipada); None e Neutral são
    /// outros nomes do Neutro. Os nomes ficam salvos nos itens ("ro_elem", "ro_ward").
    /// </summary>
    public enum Element
    {
        Neutro = 0, Fogo, Agua, Terra, Vento, Veneno, Sagrado, Sombrio, Fantasma,
        None = Neutro, Neutral = Neutro,
    }

    /// <summary>Encaixe de uma carta; a ordem é a das seções da wiki.</summary>
    public enum CardSlot { Weapon, Shield, Armor, Helmet, Garment, Shoes, Accessory }

    public enum SkillKind { Active, Passive, Buff }

    /// <summary>
    /// Afixo de monstro Elite, salvo como int no ZDO ("ro_elite"): 0 normal, 1-4 Elite.
    /// Magic é outro nome do Blindado (recebe 30% menos dano).
    /// </summary>
    public enum EliteAffix { None = 0, Veloz = 1, Blindado = 2, Vampirico = 3, Explosivo = 4, Magic = Blindado }
}
