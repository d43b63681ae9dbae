using System;
using Jotunn.Managers;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
    /// <summary>
    /// Done is evaluated to test completion. The rewards are Zeny and an item.
    /// </summary>
    public class AchievementDef
    {
        public string Id, Name, Desc, Title;
        public Func<bool> Done;
        public long Zeny;
        public string ItemReward;
        public int ItemAmount;
    }
}
