/*
 * Builds the registry of dungeon definitions once, in the static constructor. The seven normal
 * dungeons are added here, BuildTowers and BuildInstances then append their entries through the
 * same Add, and finally each entry still lacking a CardId gets its own Id. All therefore keeps
 * insertion order with the normal dungeons first. ByTier and Get are linear scans over that list.
 */
using System.Collections.Generic;

namespace RagnarokValheim.Data
{
    /// <summary>
    /// Kind is left unset on the normal dungeons, so they take this enum's default value, Normal,
    /// its first member. Moving Normal from first place would change their kind.
    /// </summary>
    public enum DungeonKind
    {
        Normal,
        Tower,
        Sewer,
        Ice,
        Raid,
        Instance
    }

    public static partial class Dungeons
    {
        public static readonly List<DungeonDef> All = new List<DungeonDef>();

        static Dungeons()
        {
            // The normal entries form a chain: each UnlockKey is the defeat key for the previous
            // entry's NextBoss, so swamp needs defeated_gdking after O Ancião. Meadows has no key
            // and is open from the start.
            Add(new DungeonDef
            {
                Id = "meadows", Name = "Covil dos Javalis", Tier = 1, Biome = Heightmap.Biome.Meadows, UnlockKey = null, UnlockBoss = "—", NextBoss = "Eikthyr", Levels = "10–20",
                Waves = new[] { "Greyling", "Neck", "Greydwarf" },
                Mvp = "Greydwarf_Elite", MvpStars = 2, SetId = "Adventurer", Accessory = "RO_Eq_AdvRing", SearchAngle = 0f,
                Description = "Primeira masmorra. Um Greydwarf Bruto desgarrado lidera bandos dos Campos. Equipa o Aventureiro para o Eikthyr."
            });
            Add(new DungeonDef
            {
                Id = "blackforest", Name = "Cripta dos Anciões", Tier = 2, Biome = Heightmap.Biome.BlackForest, UnlockKey = "defeated_eikthyr", UnlockBoss = "Eikthyr", NextBoss = "O Ancião", Levels = "25–35",
                Waves = new[] { "Greydwarf", "Greydwarf_Shaman", "Skeleton" },
                Mvp = "Troll", MvpStars = 2, SetId = "Ranger", Accessory = "RO_Eq_RangRing", SearchAngle = 51f,
                Description = "Ruínas na Floresta Negra tomadas por Greydwarfs e esqueletos, guardadas por um Troll ancestral."
            });
            Add(new DungeonDef
            {
                Id = "swamp", Name = "Pântano Amaldiçoado", Tier = 3, Biome = Heightmap.Biome.Swamp, UnlockKey = "defeated_gdking", UnlockBoss = "O Ancião", NextBoss = "Massa Óssea", Levels = "40–50",
                Waves = new[] { "Draugr", "Blob", "Draugr_Ranged" },
                Mvp = "Abomination", MvpStars = 1, SetId = "Exorcist", Accessory = "RO_Eq_ExoRing", SearchAngle = 103f,
                Description = "Mortos-vivos emergem da lama sem parar. Uma Abominação desperta no fim. O conjunto do Exorcista protege contra a Massa Óssea."
            });
            Add(new DungeonDef
            {
                Id = "mountain", Name = "Caverna Congelada", Tier = 4, Biome = Heightmap.Biome.Mountain, UnlockKey = "defeated_bonemass", UnlockBoss = "Massa Óssea", NextBoss = "Moder", Levels = "55–65",
                Waves = new[] { "Wolf", "Fenring", "Hatchling" },
                Mvp = "StoneGolem", MvpStars = 1, SetId = "Glacial", Accessory = "RO_Eq_GlaRing", SearchAngle = 154f,
                Description = "Matilhas e dracos defendem o pico. Um Golem de Pedra desperta da rocha. Resistência a gelo para enfrentar Moder."
            });
            Add(new DungeonDef
            {
                Id = "plains", Name = "Acampamento Fuling", Tier = 5, Biome = Heightmap.Biome.Plains, UnlockKey = "defeated_dragon", UnlockBoss = "Moder", NextBoss = "Yagluth", Levels = "70–80",
                Waves = new[] { "Goblin", "GoblinShaman", "Deathsquito" },
                Mvp = "GoblinBrute", MvpStars = 2, SetId = "Raider", Accessory = "RO_Eq_RaidRing", SearchAngle = 206f,
                Description = "Um acampamento fuling em guerra. Derrote o Berserker chefe e saqueie seus equipamentos."
            });
            Add(new DungeonDef
            {
                Id = "mistlands", Name = "Colmeia dos Buscadores", Tier = 6, Biome = Heightmap.Biome.Mistlands, UnlockKey = "defeated_goblinking", UnlockBoss = "Yagluth", NextBoss = "A Rainha", Levels = "95–110",
                Waves = new[] { "Seeker", "Tick", "SeekerBrute" },
                Mvp = "Gjall", MvpStars = 1, SetId = "Arcanist", Accessory = "RO_Eq_ArcRing", SearchAngle = 257f,
                Description = "Uma colmeia na névoa. As ondas de Buscadores chamam um Gjall. O conjunto do Arcanista é o melhor para conjuradores."
            });
            Add(new DungeonDef
            {
                Id = "ashlands", Name = "Fortaleza Carbonizada", Tier = 7, Biome = Heightmap.Biome.AshLands, UnlockKey = "defeated_queen", UnlockBoss = "A Rainha", NextBoss = "Fader", Levels = "120–140",
                Waves = new[] { "Charred_Melee", "Charred_Archer", "Charred_Mage" },
                Mvp = "FallenValkyrie", MvpStars = 1, SetId = "Valkyrie", Accessory = "RO_Eq_ValRing", SearchAngle = 309f,
                Description = "O exército carbonizado guarda a fortaleza, e uma Valquíria Caída comanda a defesa. O equipamento final antes de Fader."
            });
            // Both partial methods are implemented in the partial class, so towers are appended
            // before instances and both run before the CardId defaults below.
            BuildTowers();
            BuildInstances();
            // Runs after every Add so entries from both builders get the default. Entries that set
            // CardId themselves, such as the tower pointing at meadows, keep their value.
            foreach (DungeonDef d in All)
            {
                if (d.CardId == null)
                {
                    d.CardId = d.Id;
                }
            }
        }

        static partial void BuildTowers();

        static partial void BuildInstances();

        /// <summary>
        /// Appends without checking the Id; if two entries shared an Id, Get would return the
        /// earlier one.
        /// </summary>
        private static void Add(DungeonDef d)
        {
            All.Add(d);
        }

        /// <summary>
        /// Returns the first Normal-kind entry of that tier, skipping towers and instances that
        /// share tiers 1–5. An unmatched tier such as 0 or 8 returns All[0], which is meadows
        /// because the normal dungeons are added first.
        /// </summary>
        public static DungeonDef ByTier(int tier)
        {
            foreach (DungeonDef d in All)
            {
                if (d.Tier == tier && d.Kind == DungeonKind.Normal)
                {
                    return d;
                }
            }
            return All[0];
        }

        /// <summary>
        /// Exact, case-sensitive Id match that returns null when nothing matches, unlike ByTier,
        /// which always returns an entry.
        /// </summary>
        public static DungeonDef Get(string id)
        {
            foreach (DungeonDef d in All)
            {
                if (d.Id == id)
                {
                    return d;
                }
            }
            return null;
        }
    }
}
