/*
 * Element lookups plus the damage multiplier between an attacking and a defending element. Of maps
 * a monster prefab name to its element, OfWeapon reads the element stored under WeaponKey in an
 * item's custom data, and Factor combines the two into a multiplier. Stones and Wards map item ids
 * to one of four elements. Name, Color, Tag, StrongAgainst and WardText only turn an element into
 * display text, and anything they don't list falls to their default branch.
 */
using System;
using System.Collections.Generic;

namespace RagnarokValheim.Data
{
    /// <summary>
    /// Sistema de elementos estilo RO. Cada monstro tem um atributo fixo; armas ganham o elemento da pedra usada na forja; escudos podem
    /// receber uma Ward para reduzir dano de um elemento. O multiplicador aproxima a ideia da tabela RO sem matrizes gigantes no jogo.
    /// </summary>
    public static class Elements
    {
        /// <summary>
        /// Factor writes 1.20 and 0.85 as literals, equal to 1 + Strong and 1 − Weak, and 1.10 has
        /// no constant at all, so changing these constants does not change Factor.
        /// </summary>
        public const float Strong = 0.20f;

        public const float Weak = 0.15f;

        public const string WeaponKey = "ro_elem";

        public const string WardKey = "ro_ward";

        /// <summary>
        /// Keys are exact, case-sensitive prefab names; Of reads any unlisted prefab as Neutro.
        /// </summary>
        public static readonly Dictionary<string, Element> ByMonster = new Dictionary<string, Element>
        {
            { "Surtling", Element.Fogo }, { "Charred_Melee", Element.Fogo }, { "Charred_Archer", Element.Fogo }, { "Charred_Mage", Element.Fogo }, { "Charred_Twitcher", Element.Fogo },
            { "Asksvin", Element.Fogo }, { "Volture", Element.Fogo }, { "Morgen", Element.Fogo }, { "FallenValkyrie", Element.Fogo }, { "Fader", Element.Fogo }, { "Imp", Element.Fogo }, { "BonemawSerpent", Element.Fogo },
            { "Wolf", Element.Agua }, { "Fenring", Element.Agua }, { "Hatchling", Element.Agua }, { "Ulv", Element.Agua }, { "Dragon", Element.Agua }, { "Serpent", Element.Agua }, { "Neck", Element.Agua }, { "Leech", Element.Agua }, { "StoneGolem", Element.Agua },
            { "Greydwarf", Element.Terra }, { "Greydwarf_Elite", Element.Terra }, { "Greydwarf_Shaman", Element.Terra }, { "Greyling", Element.Terra }, { "Troll", Element.Terra }, { "gd_king", Element.Terra }, { "Boar", Element.Terra }, { "Lox", Element.Terra }, { "Bjorn", Element.Terra }, { "Tick", Element.Terra }, { "SeekerBrute", Element.Terra },
            { "Deer", Element.Vento }, { "Eikthyr", Element.Vento }, { "Deathsquito", Element.Vento }, { "Bat", Element.Vento }, { "Seeker", Element.Vento }, { "Hare", Element.Vento }, { "Gjall", Element.Vento },
            { "Blob", Element.Veneno }, { "BlobElite", Element.Veneno }, { "BlobTar", Element.Veneno }, { "Skeleton_Poison", Element.Veneno }, { "Bonemass", Element.Veneno },
            { "Draugr", Element.Sombrio }, { "Draugr_Elite", Element.Sombrio }, { "Draugr_Ranged", Element.Sombrio }, { "Skeleton", Element.Sombrio }, { "Skeleton_NoArcher", Element.Sombrio }, { "Abomination", Element.Sombrio }, { "Fenring_Cultist", Element.Sombrio }, { "GoblinKing", Element.Sombrio }, { "SeekerQueen", Element.Sombrio },
            { "Ghost", Element.Fantasma }, { "Wraith", Element.Fantasma }
        };

        /// <summary>
        /// Stones and Wards cover only Fogo, Agua, Terra and Vento; no stone or ward gives Veneno,
        /// Sagrado, Sombrio or Fantasma.
        /// </summary>
        public static readonly Dictionary<string, Element> Stones = new Dictionary<string, Element>
        {
            { "RO_Stone_Fire", Element.Fogo }, { "RO_Stone_Water", Element.Agua }, { "RO_Stone_Earth", Element.Terra }, { "RO_Stone_Wind", Element.Vento }
        };

        public static readonly Dictionary<string, Element> Wards = new Dictionary<string, Element>
        {
            { "RO_Ward_Fire", Element.Fogo }, { "RO_Ward_Water", Element.Agua }, { "RO_Ward_Earth", Element.Terra }, { "RO_Ward_Wind", Element.Vento }
        };

        /// <summary>
        /// The null check comes first because a Dictionary lookup throws on a null key; a null or
        /// unlisted name gives Neutro.
        /// </summary>
        public static Element Of(string prefab)
        {
            Element e;
            return prefab != null && ByMonster.TryGetValue(prefab, out e) ? e : Element.Neutro;
        }

        /// <summary>
        /// The defender is checked first, so a Neutro target takes ×1 from every attacker.
        /// Otherwise the attacker's case returns its first matching rule, and any pair not matched
        /// falls through to 1. Pairs are not symmetric: Fogo on Terra gives 1.20, but Terra on Fogo
        /// gives 0.85.
        /// </summary>
        public static float Factor(Element atk, Element def)
        {
            if (def == Element.Neutro)
            {
                return 1f;
            }
            // Sombrio and Fantasma attackers have no case here, so they always deal ×1.
            switch (atk)
            {
                // For example, a fire weapon deals ×1.20 against a Greydwarf (Terra), ×1.10
                // against a Draugr (Sombrio) and ×0.85 against a Wolf (Agua).
                case Element.Fogo:
                    if (def == Element.Terra)
                    {
                        return 1.20f;
                    }
                    if (def == Element.Sombrio)
                    {
                        return 1.10f;
                    }
                    if (def == Element.Agua || def == Element.Fogo)
                    {
                        return 0.85f;
                    }
                    break;
                case Element.Agua:
                    if (def == Element.Fogo)
                    {
                        return 1.20f;
                    }
                    if (def == Element.Vento || def == Element.Agua)
                    {
                        return 0.85f;
                    }
                    break;
                case Element.Vento:
                    if (def == Element.Agua)
                    {
                        return 1.20f;
                    }
                    if (def == Element.Terra || def == Element.Vento)
                    {
                        return 0.85f;
                    }
                    break;
                case Element.Terra:
                    if (def == Element.Vento)
                    {
                        return 1.20f;
                    }
                    if (def == Element.Fogo || def == Element.Terra)
                    {
                        return 0.85f;
                    }
                    break;
                // Veneno has no 1.20 result; its best is ×1.10 against Terra.
                case Element.Veneno:
                    if (def == Element.Terra)
                    {
                        return 1.10f;
                    }
                    if (def == Element.Veneno || def == Element.Sombrio || def == Element.Fantasma)
                    {
                        return 0.85f;
                    }
                    break;
                // Sagrado has no weak case, so it never drops below ×1.
                case Element.Sagrado:
                    if (def == Element.Sombrio)
                    {
                        return 1.20f;
                    }
                    if (def == Element.Fantasma || def == Element.Veneno)
                    {
                        return 1.10f;
                    }
                    break;
                // Neutro attacks are reduced only against Fantasma targets such as Ghost and
                // Wraith; everywhere else they deal ×1.
                case Element.Neutro:
                    if (def == Element.Fantasma)
                    {
                        return 0.85f;
                    }
                    break;
            }
            return 1f;
        }

        public static string Name(Element e)
        {
            switch (e)
            {
                case Element.Fogo:
                    return "Fogo";
                case Element.Agua:
                    return "Água";
                case Element.Terra:
                    return "Terra";
                case Element.Vento:
                    return "Vento";
                case Element.Veneno:
                    return "Veneno";
                case Element.Sagrado:
                    return "Sagrado";
                case Element.Sombrio:
                    return "Sombrio";
                case Element.Fantasma:
                    return "Fantasma";
                default:
                    return "Neutro";
            }
        }

        /// <summary>
        /// Hex colour strings for the rich-text tag built by Tag; the grey default covers Neutro.
        /// </summary>
        public static string Color(Element e)
        {
            switch (e)
            {
                case Element.Fogo:
                    return "#ff7040";
                case Element.Agua:
                    return "#70b8ff";
                case Element.Terra:
                    return "#c8a060";
                case Element.Vento:
                    return "#a0ffa0";
                case Element.Veneno:
                    return "#b070ff";
                case Element.Sagrado:
                    return "#fff0a0";
                case Element.Sombrio:
                    return "#a0a0c0";
                case Element.Fantasma:
                    return "#d0e8ff";
                default:
                    return "#cccccc";
            }
        }

        /// <summary>
        /// Wraps the name in a Unity rich-text color tag, so Fogo becomes
        /// &lt;color=#ff7040&gt;Fogo&lt;/color&gt;.
        /// </summary>
        public static string Tag(Element e) { return "<color=" + Color(e) + ">" + Name(e) + "</color>"; }

        /// <summary>
        /// A text copy of Factor's results above 1, not derived from Factor, so the two must change
        /// together. Sombrio, Fantasma and Neutro have no bonus and give a dash.
        /// </summary>
        public static string StrongAgainst(Element e)
        {
            switch (e)
            {
                case Element.Fogo:
                    return "Terra (+20%), Sombrio (+10%)";
                case Element.Agua:
                    return "Fogo (+20%)";
                case Element.Vento:
                    return "Água (+20%)";
                case Element.Terra:
                    return "Vento (+20%)";
                case Element.Veneno:
                    return "Terra (+10%)";
                case Element.Sagrado:
                    return "Sombrio (+20%), Fantasma e Veneno (+10%)";
                default:
                    return "—";
            }
        }

        /// <summary>
        /// Texts for the four elements that have ward items; any other element returns an empty
        /// string. This class only shows the percentages and applies none of them.
        /// </summary>
        public static string WardText(Element e)
        {
            switch (e)
            {
                case Element.Fogo:
                    return "−25% de dano de fogo";
                case Element.Agua:
                    return "−25% de dano de gelo";
                case Element.Vento:
                    return "−25% de dano de raio";
                case Element.Terra:
                    return "−25% de dano de veneno e −5% de dano físico";
                default:
                    return "";
            }
        }

        /// <summary>Elemento embutido num ItemData (gravado em m_customData); qualquer coisa sem marca -> neutro.</summary>
        public static Element OfWeapon(ItemDrop.ItemData item)
        {
            string v;
            // A missing item, missing custom data or missing key all read as Neutro.
            if (item == null || item.m_customData == null || !item.m_customData.TryGetValue(WeaponKey, out v))
            {
                return Element.Neutro;
            }
            // Enum.Parse is case-sensitive and throws on a name that isn't an Element member; the
            // catch returns Neutro instead of passing the failure to the caller.
            try
            {
                return (Element)Enum.Parse(typeof(Element), v);
            }
            catch
            {
                return Element.Neutro;
            }
        }
    }
}
