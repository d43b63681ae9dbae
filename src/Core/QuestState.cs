/*
 * Holds one quest's progress and round-trips it through a single '~'-separated string of five
 * fields.
 */
using System;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
    public class QuestState
    {
        public string Type;      // KILL | COLLECT | CRAFT
        public string Target;
        public int Need;
        public long Base;        // contador de item no início da aceitação
        public bool Done;

        public string Serialize()
        {
            return Type + "~" + Target + "~" + Need + "~" + Base + "~" + (Done ? 1 : 0);
        }

        /// <summary>
        /// Fewer than five fields returns null; unparsable numbers leave 0, and only "1" marks the
        /// quest done, as in "KILL~Boar~5~0~1".
        /// </summary>
        public static QuestState Parse(string s)
        {
            string[] p = s.Split('~');
            if (p.Length < 5) return null;
            QuestState q = new QuestState { Type = p[0], Target = p[1] };
            int.TryParse(p[2], out q.Need);
            long.TryParse(p[3], out q.Base);
            q.Done = p[4] == "1";
            return q;
        }
    }
}
