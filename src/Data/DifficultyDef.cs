namespace RagnarokValheim.Data
{
    /// <summary>
    /// Difficulty scalers multiply the world scaling — the player-group
    /// scaling from EnemyScaling applies on top, so difficulty and group
    /// size compound.
    /// </summary>
    public class DifficultyDef
    {
        public string Id;
        public string Name;
        /// <summary>
        /// This multiplies enemy HP after biome and group scaling; Dmg does the same for enemy
        /// hits.
        /// </summary>
        public float Hp;
        public float Dmg;
        public float Exp;        // enemy EXP multiplier
        public float Card;       // card drop chance
        public float Elite;      // how many enemies become elite
        public string Description;
    }
}
