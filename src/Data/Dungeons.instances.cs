/*
 * BuildInstances appends three Instance-kind dungeons to All and is called from the Dungeons
 * static constructor after BuildTowers. Each sets CardId to the Id of the normal dungeon with the
 * same tier and biome, so the constructor's CardId default leaves it alone. Each also names a
 * Theme that matches a ClassGear family and a Rune string made of "RO_Rune_" plus a rune Id from
 * ClassGear.Runes.
 */
namespace RagnarokValheim.Data
{
    public static partial class Dungeons
    {
        static partial void BuildInstances()
        {
            // Because Kind is Instance, ByTier skips this tier-2 entry and still returns
            // blackforest, so only Get("guild") reaches it. Its MiniVariant, runic_greydwarf, is
            // also one of its VariantIds.
            Add(new DungeonDef
            {
                Id = "guild", Name = "Esconderijo da Guilda", Tier = 2, Biome = Heightmap.Biome.BlackForest, UnlockKey = "defeated_eikthyr", UnlockBoss = "Eikthyr", NextBoss = "O Ancião", Levels = "25–40",
                Waves = new[] { "Greydwarf", "Greyling", "Greydwarf_Shaman" },
                Mvp = "Troll", MvpStars = 2, MvpTitle = "Chefe da Guilda", SetId = "Ranger", Accessory = "RO_Eq_RangRing", SearchAngle = 75f,
                Kind = DungeonKind.Instance, CardId = "blackforest", Theme = "Thief",
                VariantIds = new[] { "shadow_greyling", "runic_greydwarf" }, MiniBoss = "Greydwarf_Elite", MiniTitle = "Mestre das Sombras", MiniVariant = "runic_greydwarf", BossVariant = "troll_raider", Rune = "RO_Rune_Shadow",
                Description = "Instância (3 salas). A guilda de ladrões se esconde numa fortaleza nas nuvens. Loot favorece Gatuno/Mercenário/Sicário (Essência Sombria, Runa da Sombra)."
            });
            // This entry and theater leave BossVariant null; guild is the only instance that sets
            // one.
            Add(new DungeonDef
            {
                Id = "cathedral", Name = "Catedral Profanada", Tier = 3, Biome = Heightmap.Biome.Swamp, UnlockKey = "defeated_gdking", UnlockBoss = "O Ancião", NextBoss = "Massa Óssea", Levels = "40–55",
                Waves = new[] { "Draugr", "Skeleton", "Ghost" },
                Mvp = "Abomination", MvpStars = 1, MvpTitle = "Bispo Profano", SetId = "Exorcist", Accessory = "RO_Eq_ExoRing", SearchAngle = 160f,
                Kind = DungeonKind.Instance, CardId = "swamp", Theme = "Acolyte",
                VariantIds = new[] { "draugr_knight", "fallen_priest" }, MiniBoss = "Draugr_Elite", MiniTitle = "Inquisidor Caído", MiniVariant = "fallen_priest", Rune = "RO_Rune_Faith",
                Description = "Instância (3 salas). Uma catedral tomada por mortos-vivos. Loot favorece Noviço/Sacerdote/Arcebispo (Essência Sagrada, Runa da Fé)."
            });
            // MvpStars 3 is higher than the MVP star count of any normal dungeon, which use 1 or
            // 2.
            Add(new DungeonDef
            {
                Id = "theater", Name = "Teatro Abandonado", Tier = 4, Biome = Heightmap.Biome.Mountain, UnlockKey = "defeated_bonemass", UnlockBoss = "Massa Óssea", NextBoss = "Moder", Levels = "55–70",
                Waves = new[] { "Wolf", "Fenring", "Skeleton" },
                Mvp = "Fenring_Cultist", MvpStars = 3, MvpTitle = "Diva Sombria", SetId = "Glacial", Accessory = "RO_Eq_GlaRing", SearchAngle = 250f,
                Kind = DungeonKind.Instance, CardId = "mountain", Theme = "Archer",
                VariantIds = new[] { "skeleton_bard", "fenring_alpha" }, MiniBoss = "Fenring", MiniTitle = "Maestro Uivante", MiniVariant = "fenring_alpha", Rune = "RO_Rune_Melody",
                Description = "Instância (3 salas). Um teatro esquecido onde ainda se canta. Loot favorece Arqueiro/Bardo/Trovador (Essência Melódica, Runa da Melodia)."
            });
        }
    }
}
