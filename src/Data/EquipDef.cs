namespace RagnarokValheim.Data
{
    /// <summary>
    /// Um equipamento do catalogo. StatMult e o multiplicador dos atributos da base (padrao +15%).
    /// </summary>
    public class EquipDef
    {
        public string Id;

        public string Name;

        public string Base;

        public CardEffect[] Effects;

        public string SetId;

        public string Source;

        public int Tier;

        public string Family;

        public CardEffect[] ClassEffects;

        public string LineId;

        public int Stage;

        /// <summary>
        /// Each entry keeps this value unless it sets its own. A value of 1f leaves the base
        /// attributes unchanged.
        /// </summary>
        public float StatMult = 1.15f;
    }
}
