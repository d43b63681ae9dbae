/*
 * Plain data holders for class lines, item sets and monster drops; ClassLine also builds the item
 * id for each stage.
 */
using System.Collections.Generic;

namespace RagnarokValheim.Data
{
    public class ClassLine
    {
        public string Id;
        public string Family;
        public string Name;
        public bool Weapon;
        public string[] Bases;
        public string[] Names;
        public CardEffect[] GenericPerStage;
        public CardEffect[] ClassPerStage;
        /// <summary>
        /// Joins the prefix, Id and stage with no separator, so Id "Knight" at stage 2 gives
        /// "RO_Cl_Knight2".
        /// </summary>
        public string ItemId(int stage) { return "RO_Cl_" + Id + stage; }
    }

    public class SetDef
    {
        public string Id;
        public string Name;
        public string Family;
        /// <summary>
        /// Starts as an empty list, so it is not null unless it is reassigned.
        /// </summary>
        public List<string> Pieces = new List<string>();
        public CardEffect[] Bonus2;
        public CardEffect[] Bonus4;
    }

    public class MonsterDrop
    {
        public string Monster;
        public string Item;
        public float Chance;
    }
}
