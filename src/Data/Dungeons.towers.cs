/*
 * BuildTowers appends four special dungeons to All, one each of the Tower, Sewer, Ice and Raid
 * kinds, before the instances are added. Each sets CardId explicitly to a normal dungeon Id.
 * ByTier never returns them because their Kind is not Normal.
 */
namespace RagnarokValheim.Data
{
    public static partial class Dungeons
    {
        static partial void BuildTowers()
        {
            // Tier 1 with a null UnlockKey, like meadows, so it needs no boss kill; its waves,
            // MVP, set and accessory match meadows. Levels and NextBoss are free text, not
            // numbers.
            Add(new DungeonDef
            {
                Id = "tower", Name = "Torre sem Fim", Tier = 1, Biome = Heightmap.Biome.Meadows, UnlockKey = null, UnlockBoss = "—", NextBoss = "—", Levels = "todos",
                Waves = new[] { "Greyling", "Neck", "Greydwarf" },
                Mvp = "Greydwarf_Elite", MvpStars = 2, SetId = "Adventurer", Accessory = "RO_Eq_AdvRing", SearchAngle = 180f,
                Kind = DungeonKind.Tower, CardId = "meadows",
                Description = "Andares sem fim, cada um mais difícil: os monstros avançam pelos biomas a cada 10 andares. Checkpoint a cada 5 andares (vale para o grupo) e um chefe a cada 10. Sem recarga."
            });
            // Waves has four entries here and two in raid, so the number of wave monsters per
            // dungeon is not fixed at three.
            Add(new DungeonDef
            {
                Id = "sewer", Name = "Esgotos Afogados", Tier = 3, Biome = Heightmap.Biome.Swamp, UnlockKey = "defeated_gdking", UnlockBoss = "O Ancião", NextBoss = "Massa Óssea", Levels = "40–50",
                Waves = new[] { "Draugr", "Blob", "Leech", "Skeleton_Poison" },
                Mvp = "Draugr_Elite", MvpStars = 2, MvpTitle = "Rei Afogado", SetId = "Exorcist", Accessory = "RO_Eq_ExoRing", SearchAngle = 20f,
                Kind = DungeonKind.Sewer, CardId = "swamp",
                Description = "Um labirinto de pedra surge ao iniciar. O chão envenena (resistência a veneno ajuda). Derrote todas as sentinelas espalhadas para o Rei Afogado aparecer no fundo do labirinto."
            });
            // Shares tier 4, the Mountain biome and the defeated_bonemass key with mountain and
            // theater, but each of the three has its own SearchAngle: 154, 250 and 330.
            Add(new DungeonDef
            {
                Id = "glacial", Name = "Abismo Glacial", Tier = 4, Biome = Heightmap.Biome.Mountain, UnlockKey = "defeated_bonemass", UnlockBoss = "Massa Óssea", NextBoss = "Moder", Levels = "55–65",
                Waves = new[] { "Wolf", "Ulv", "Fenring", "Hatchling" },
                Mvp = "Fenring_Cultist", MvpStars = 2, MvpTitle = "Cultista do Inverno", SetId = "Glacial", Accessory = "RO_Eq_GlaRing", SearchAngle = 330f,
                Kind = DungeonKind.Ice, CardId = "mountain",
                Description = "Frio constante: longe da fogueira do portal, todos levam dano de gelo (resistência a gelo e o hidromel de gelo ajudam). Lute perto do fogo ou aguente o frio."
            });
            // The three-player requirement appears only in the Levels and Description text; no
            // DungeonDef field holds a player count.
            Add(new DungeonDef
            {
                Id = "raid", Name = "Salão do Lorde Fuling", Tier = 5, Biome = Heightmap.Biome.Plains, UnlockKey = "defeated_dragon", UnlockBoss = "Moder", NextBoss = "Yagluth", Levels = "75–90 (3 jogadores)",
                Waves = new[] { "Goblin", "GoblinShaman" },
                Mvp = "GoblinBrute", MvpStars = 3, MvpTitle = "Lorde Fuling", SetId = "Raider", Accessory = "RO_Eq_RaidRing", SearchAngle = 120f,
                Kind = DungeonKind.Raid, CardId = "plains",
                Description = "Raide para 3 jogadores com fases: aos 70% de HP o Lorde ergue um escudo e chama xamãs (derrote-os para quebrar o escudo); aos 40% fica furioso e faz chover fogo em áreas marcadas (saia da luz vermelha). Alguém segura o chefe, alguém cura, alguém causa dano."
            });
        }
    }
}
