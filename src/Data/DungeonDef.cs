namespace RagnarokValheim.Data
{
    public class DungeonDef
    {
        public DungeonKind Kind;

        /// <summary>
        /// When this is left null, the Dungeons static constructor sets it to Id.
        /// </summary>
        public string CardId;

        public string MvpTitle;

        public string Theme;

        public string[] VariantIds;

        public string MiniBoss;

        public string MiniTitle;

        public string MiniVariant;

        public string BossVariant;

        public string Rune;

        public string Id;

        public string Name;

        /// <summary>
        /// ByTier matches this field only on Normal entries.
        /// </summary>
        public int Tier;

        /// <summary>Biome do mundo onde o portal nasce.</summary>
        public Heightmap.Biome Biome;

        /// <summary>Chave de progressão que libera a masmorra (null = livre).</summary>
        public string UnlockKey;

        /// <summary>
        /// Display text only; "—" marks an entry with no unlocking boss.
        /// </summary>
        public string UnlockBoss;

        public string NextBoss;

        /// <summary>Faixa de nível da área (texto).</summary>
        public string Levels;

        public string[] Waves;

        /// <summary>MVP: monstro único com estrelas (MvpStars).</summary>
        public string Mvp;

        public int MvpStars;

        public string SetId;

        public string Accessory;

        public float SearchAngle;

        public string Description;
    }
}
