/*
 * Holds static world-level tables and the lookups over them. These cover difficulty presets chosen
 * by the configured id, display text for elite affixes, one wandering MVP per biome, and invasion
 * spawn pools plus a raid tier derived from the boss-defeat keys that progression holds. Each
 * lookup scans its list in order and returns the first match, so list order decides which entry
 * wins. EnemyScaling reads the current Difficulty to multiply enemy hp and damage after biome and
 * group scaling.
 */
using System.Collections.Generic;

namespace RagnarokValheim.Data
{
    /// <summary>
    /// World-level content: difficulty presets, wandering MVP bosses and
    /// the north-wind invaders.
    /// </summary>
    public static class WorldContent
    {
        // ---- difficulty ----

        public static readonly List<DifficultyDef> Difficulties = new List<DifficultyDef>
        {
            new DifficultyDef { Id = "Normal", Name = "Normal", Hp = 1f, Dmg = 1f, Exp = 1f, Card = 1f, Elite = 1f,
                Description = "A experiência padrão do mod." },
            new DifficultyDef { Id = "Pesadelo", Name = "Pesadelo", Hp = 1.5f, Dmg = 1.3f, Exp = 1.3f, Card = 1.25f, Elite = 1.5f,
                Description = "Inimigos com +50% de HP e +30% de dano. +30% de EXP, +25% de chance de carta, mais elites." },
            new DifficultyDef { Id = "Valhalla", Name = "Valhalla", Hp = 2.2f, Dmg = 1.6f, Exp = 1.6f, Card = 1.5f, Elite = 2f,
                Description = "Inimigos com +120% de HP e +60% de dano. +60% de EXP, +50% de chance de carta, o dobro de elites." },
        };

        /// <summary>
        /// Resolves the preset again on every read from the configured id, compared
        /// case-insensitively. When the config entry is not bound the id is "Normal". An id that
        /// matches no preset falls back to the first list entry, so "valhalla" picks Valhalla while
        /// "Hard" gets Normal.
        /// </summary>
        public static DifficultyDef Difficulty
        {
            get
            {
                string id = RoConfig.Difficulty != null ? RoConfig.Difficulty.Value : "Normal";
                foreach (DifficultyDef d in Difficulties)
                    if (string.Equals(d.Id, id, System.StringComparison.OrdinalIgnoreCase)) return d;
                return Difficulties[0];
            }
        }

        /// <summary>
        /// Maps each of the four named affixes to its label, and any other value yields an empty
        /// string.
        /// </summary>
        public static string AffixName(EliteAffix a)
        {
            switch (a)
            {
                case EliteAffix.Veloz: return "Veloz";
                case EliteAffix.Blindado: return "Blindado";
                case EliteAffix.Vampirico: return "Vampírico";
                case EliteAffix.Explosivo: return "Explosivo";
                default: return "";
            }
        }

        /// <summary>
        /// Effect text for the same four affixes. The percentages are display text only, and of
        /// them only the 30% vampiric drain appears in the shown damage code.
        /// </summary>
        public static string AffixDescription(EliteAffix a)
        {
            switch (a)
            {
                case EliteAffix.Veloz: return "anda 40% mais rápido";
                case EliteAffix.Blindado: return "recebe 30% menos dano";
                case EliteAffix.Vampirico: return "recupera 30% do dano que causa";
                case EliteAffix.Explosivo: return "explode em fogo ao morrer (afaste-se!)";
                default: return "";
            }
        }

        // ---- wandering MVPs ----

        public static readonly List<WanderingMvpDef> WanderingMvps = new List<WanderingMvpDef>
        {
            new WanderingMvpDef { Biome = Heightmap.Biome.Meadows, Prefab = "Greydwarf_Elite", Title = "Brutamontes Ancestral", Stars = 2, DungeonId = "meadows" },
            new WanderingMvpDef { Biome = Heightmap.Biome.BlackForest, Prefab = "Troll", Title = "Troll Ancestral", Stars = 2, DungeonId = "blackforest" },
            new WanderingMvpDef { Biome = Heightmap.Biome.Swamp, Prefab = "Draugr_Elite", Title = "Draugr Ancestral", Stars = 3, DungeonId = "swamp" },
            new WanderingMvpDef { Biome = Heightmap.Biome.Mountain, Prefab = "Fenring", Title = "Fenrir Jovem", Stars = 3, DungeonId = "mountain" },
            new WanderingMvpDef { Biome = Heightmap.Biome.Plains, Prefab = "GoblinBrute", Title = "Chefe de Guerra Fuling", Stars = 3, DungeonId = "plains" },
            new WanderingMvpDef { Biome = Heightmap.Biome.Mistlands, Prefab = "SeekerBrute", Title = "Soldado Real da Colmeia", Stars = 2, DungeonId = "mistlands" },
            new WanderingMvpDef { Biome = Heightmap.Biome.AshLands, Prefab = "Morgen", Title = "Morgen Desperto", Stars = 2, DungeonId = "ashlands" },
        };

        /// <summary>
        /// Returns the first MVP listed for that exact biome, or null for a biome absent from the
        /// list, so callers must check for null.
        /// </summary>
        public static WanderingMvpDef WanderingFor(Heightmap.Biome b)
        {
            foreach (WanderingMvpDef d in WanderingMvps)
                if (d.Biome == b) return d;
            return null;
        }

        /// <summary>MVP card item id for a dungeon boss.</summary>
        public static string MvpCardItem(string dungeonId)
        {
            // Builds the id by plain concatenation, so "swamp" becomes RO_Card_MVP_swamp. Nothing
            // is validated, and a null id yields just the prefix.
            return "RO_Card_MVP_" + dungeonId;
        }

        // ---- invasions: "the north wind blows cold..." ----

        /// <summary>The raiders attack with forces matching the furthest
        /// boss the world has defeated.</summary>
        public static string[] InvasionPool()
        {
            // Checks run from the latest boss down, so only the furthest defeat decides the pool.
            // Once a later key is found the earlier ones are ignored.
            if (Progression.HasKey("defeated_queen")) return new[] { "Charred_Melee", "Charred_Archer", "Draugr_Elite" };
            if (Progression.HasKey("defeated_goblinking")) return new[] { "Draugr_Elite", "Seeker", "Skeleton" };
            if (Progression.HasKey("defeated_dragon")) return new[] { "Draugr_Elite", "Goblin", "Draugr_Ranged" };
            if (Progression.HasKey("defeated_bonemass")) return new[] { "Draugr", "Draugr_Elite", "Ulv" };
            if (Progression.HasKey("defeated_gdking")) return new[] { "Draugr", "Skeleton", "Ghost" };
            // Also returned when only defeated_eikthyr is set, since no check above looks at that
            // key.
            return new[] { "Skeleton", "Greydwarf", "Skeleton_NoArcher" };
        }

        /// <summary>1..7 — bigger raids as the world advances.</summary>
        public static int WorldTier()
        {
            // Counts each key independently rather than taking the furthest one, so the tier is 1
            // plus the number of set keys, from 1 to 7. A world with eikthyr and bonemass down but
            // not gdking gets tier 3.
            string[] keys = { "defeated_eikthyr", "defeated_gdking", "defeated_bonemass", "defeated_dragon", "defeated_goblinking", "defeated_queen" };
            int t = 1;
            foreach (string k in keys) if (Progression.HasKey(k)) t++;
            return t;
        }
    }
}
