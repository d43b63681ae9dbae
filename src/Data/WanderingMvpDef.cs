namespace RagnarokValheim.Data
{
    /// <summary>
    /// Unique enemies that roam a biome: a strong, buffed version of its
    /// regular mob with its own name and its own MVP card.
    /// </summary>
    public class WanderingMvpDef
    {
        /// <summary>
        /// The lookup returns the first entry for a biome, so a second MVP for the same biome is
        /// never picked.
        /// </summary>
        public Heightmap.Biome Biome;
        public string Prefab;
        public string Title;        // mob name shown above the boss bar
        public string DungeonId;    // dungeon whose boss gives the MVP card
        public int Stars;           // 1..4 rank
    }
}
