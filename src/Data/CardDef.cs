/*
 * Defines a monster card's data: its item name, its slot, its tier, whether it is an MVP card, and
 * its effects. Each effect has a value and an optional faction or weapon skill.
 */
namespace RagnarokValheim.Data
{
    public class CardEffect
    {
        public Fx Type;
        public float Value;
        public Character.Faction Faction;
        public Skills.SkillType Weapon;

        /// <summary>
        /// Faction and Weapon stay at their default values here. The other constructors each set at
        /// most one of them.
        /// </summary>
        public CardEffect(Fx type, float value)
        {
            Type = type;
            Value = value;
        }

        public CardEffect(Fx type, float value, Character.Faction faction)
        {
            Type = type;
            Value = value;
            Faction = faction;
        }

        public CardEffect(Fx type, float value, Skills.SkillType weapon)
        {
            Type = type;
            Value = value;
            Weapon = weapon;
        }
    }

    /// <summary>Carta de monstro.</summary>
    public class CardDef
    {
        public string Monster;
        /// <summary>
        /// Derived from the monster name on each read, so Boar yields RO_Card_Boar.
        /// </summary>
        public string ItemName => "RO_Card_" + Monster;
        public string Display;
        public string Trophy;
        public CardSlot Slot;
        public int Tier;
        public bool Mvp;
        public CardEffect[] Effects;
        public string Source;
    }
}
