/*
 * Holds one player's progression, skills, hotbar, automation settings, counters, achievements and
 * quests. It converts all of this to and from a single text string stored under Key. Serialize
 * writes ';'-separated key=value entries, with lists inside a value joined by ','. Deserialize
 * splits the text the same way, ignores keys it does not know and keeps defaults for anything
 * missing. Skill, job and hotbar ids are checked against Jobs and SkillDefs on load, so unknown
 * ids are dropped or replaced.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using RagnarokValheim.Data;

namespace RagnarokValheim.Core
{
    /// <summary>
    /// Full player data, serialized in a single string ("k1=v1;k2=v2,..").
    /// </summary>
    public class RoData
    {
        public const string Key = "ro_data";

        public int BaseLevel = 1;
        public long BaseExp = 0;
        public string JobId = "Novice";
        public int JobLevel = 1;
        public long JobExp = 0;
        public int StatPoints = Progression.StartingStatPoints;
        public int SkillPoints = 0;
        public long Zeny = 0;
        public int[] Stats = { 1, 1, 1, 1, 1, 1 };
        public int[] TierPoints = null;            // null = not stored
        public Dictionary<string, int> Skills = new Dictionary<string, int>();
        /// <summary>
        /// One slot per key on every page; empty slots are null in memory and empty strings in the
        /// text.
        /// </summary>
        public string[] Hotbar = new string[SkillSystem.HotbarSize * SkillSystem.HotbarPages];
        public HashSet<string> AutoBuffs = new HashSet<string>();
        public HashSet<string> AutoHeals = new HashSet<string>();
        public int AutoHealThreshold = 50;
        public bool AutoHealAllies = true;
        public HashSet<string> Foods = new HashSet<string>();
        public Dictionary<string, long> Counters = new Dictionary<string, long>();
        public HashSet<string> Achievements = new HashSet<string>();
        public HashSet<string> CardsSeen = new HashSet<string>();
        public string Title = "";                       // title id ("" = none)
        public string QuestDay = "";
        public List<QuestState> Quests = new List<QuestState>();
        public string JobQuest = "";

        /// <summary>
        /// Looked up on every access; JobId is validated against Jobs.All on load.
        /// </summary>
        public JobDef Job => Jobs.Get(JobId);

        public string Serialize()
        {
            var sb = new StringBuilder();
            sb.Append("v=1");
            sb.Append(";bl=").Append(BaseLevel);
            sb.Append(";be=").Append(BaseExp);
            sb.Append(";job=").Append(JobId);
            sb.Append(";jl=").Append(JobLevel);
            sb.Append(";je=").Append(JobExp);
            sb.Append(";sp=").Append(StatPoints);
            sb.Append(";skp=").Append(SkillPoints);
            sb.Append(";z=").Append(Zeny);
            // Invariant culture keeps the numbers parseable whatever the player's locale.
            sb.Append(";st=").Append(string.Join(",", Array.ConvertAll(Stats, s => s.ToString(CultureInfo.InvariantCulture))));
            var skills = new List<string>();
            // Skills at level 0 or below are left out, so they read back as absent.
            foreach (var kv in Skills) if (kv.Value > 0) skills.Add(kv.Key + ":" + kv.Value);
            sb.Append(";sk=").Append(string.Join(",", skills));
            // Every slot is written even when empty so positions line up on load.
            sb.Append(";hb=").Append(string.Join(",", Array.ConvertAll(Hotbar, h => h ?? "")));
            sb.Append(";ab=").Append(string.Join(",", new List<string>(AutoBuffs)));
            sb.Append(";ah=").Append(string.Join(",", new List<string>(AutoHeals)));
            sb.Append(";aht=").Append(AutoHealThreshold);
            sb.Append(";aha=").Append(AutoHealAllies ? 1 : 0);
            sb.Append(";fd=").Append(string.Join(",", new List<string>(Foods)));
            var ct = new List<string>();
            // Counters use '*' between name and value; load splits at the last '*', so a name
            // containing '*' still round-trips.
            foreach (var kv in Counters) ct.Add(kv.Key + "*" + kv.Value);
            sb.Append(";ct=").Append(string.Join(",", ct));
            sb.Append(";ach=").Append(string.Join(",", new List<string>(Achievements)));
            sb.Append(";cs=").Append(string.Join(",", new List<string>(CardsSeen)));
            // Separators are stripped from the title so it cannot break the split on load.
            sb.Append(";ttl=").Append((Title ?? "").Replace(";", "").Replace(",", ""));
            sb.Append(";qd=").Append(QuestDay);
            var qs = new List<string>();
            foreach (var q in Quests) qs.Add(q.Serialize());
            sb.Append(";qs=").Append(string.Join(",", qs));
            sb.Append(";jq=").Append(JobQuest ?? "");
            // Written only when set, so a missing tp entry reads back as null.
            if (TierPoints != null)
                sb.Append(";tp=").Append(string.Join(",", Array.ConvertAll(TierPoints, t => t.ToString(CultureInfo.InvariantCulture))));
            return sb.ToString();
        }

        public static RoData Deserialize(string s)
        {
            var d = new RoData();
            // Null or empty input gives a fresh default player.
            if (string.IsNullOrEmpty(s)) return d;
            foreach (var pair in s.Split(';'))
            {
                int eq = pair.IndexOf('=');
                // Pieces without '=' or with an empty key are skipped.
                if (eq <= 0) continue;
                string k = pair.Substring(0, eq), v = pair.Substring(eq + 1);
                switch (k)
                {
                    // On a failed parse TryParse writes 0 over the default; BaseLevel and JobLevel
                    // are clamped back to 1 at the end, while other numbers stay 0.
                    case "bl": int.TryParse(v, out d.BaseLevel); break;
                    case "be": long.TryParse(v, out d.BaseExp); break;
                    // An unknown job id falls back to Novice.
                    case "job": d.JobId = Jobs.All.ContainsKey(v) ? v : "Novice"; break;
                    case "jl": int.TryParse(v, out d.JobLevel); break;
                    case "je": long.TryParse(v, out d.JobExp); break;
                    case "sp": int.TryParse(v, out d.StatPoints); break;
                    case "skp": int.TryParse(v, out d.SkillPoints); break;
                    case "z": long.TryParse(v, out d.Zeny); break;
                    case "st":
                        var st = v.Split(',');
                        // At most six stats are read, each floored at 1; missing or unparseable
                        // entries keep the default 1.
                        for (int i = 0; i < 6 && i < st.Length; i++) if (int.TryParse(st[i], out int sv)) d.Stats[i] = Math.Max(1, sv);
                        break;
                    case "sk":
                        // Each entry must be exactly name:level with a known skill name; anything
                        // else is skipped.
                        foreach (var sk in v.Split(',')) { var kv = sk.Split(':'); if (kv.Length == 2 && SkillDefs.Get(kv[0]) != null && int.TryParse(kv[1], out int lv)) d.Skills[kv[0]] = lv; }
                        break;
                    case "tp":
                        var tp = v.Split(',');
                        // Any tp entry allocates four slots; missing or unparseable ones become 0.
                        d.TierPoints = new int[4];
                        for (int i = 0; i < 4; i++) if (i < tp.Length) int.TryParse(tp[i], out d.TierPoints[i]);
                        break;
                    case "ah": foreach (var a in v.Split(',')) if (SkillDefs.Get(a) != null) d.AutoHeals.Add(a); break;
                    case "aht": int.TryParse(v, out d.AutoHealThreshold); break;
                    // Anything other than "0" counts as true, including an empty value.
                    case "aha": d.AutoHealAllies = v != "0"; break;
                    case "fd": foreach (var f in v.Split(',')) if (f != "") d.Foods.Add(f); break;
                    case "ct":
                        foreach (var ctp in v.Split(','))
                        {
                            // Example: "a*b*5" splits at the last '*' into name "a*b" and value 5;
                            // p > 0 rejects an empty name.
                            int p = ctp.LastIndexOf('*');
                            if (p > 0 && long.TryParse(ctp.Substring(p + 1), out long cv)) d.Counters[ctp.Substring(0, p)] = cv;
                        }
                        break;
                    case "ach": foreach (var a in v.Split(',')) if (a != "") d.Achievements.Add(a); break;
                    case "cs": foreach (var c in v.Split(',')) if (c != "") d.CardsSeen.Add(c); break;
                    case "ttl": d.Title = v; break;
                    case "qd": d.QuestDay = v; break;
                    case "qs":
                        foreach (var qtp in v.Split(','))
                        {
                            var q = QuestState.Parse(qtp);
                            // Entries that QuestState.Parse rejects with null are skipped.
                            if (q != null) d.Quests.Add(q);
                        }
                        break;
                    case "jq": d.JobQuest = v; break;
                    case "ab": foreach (var a in v.Split(',')) if (SkillDefs.Get(a) != null) d.AutoBuffs.Add(a); break;
                    case "hb":
                        var hb = v.Split(',');
                        // Unknown or empty ids become null; slots past the stored count stay null.
                        for (int i = 0; i < d.Hotbar.Length && i < hb.Length; i++) d.Hotbar[i] = SkillDefs.Get(hb[i]) != null ? hb[i] : null;
                        break;
                }
            }
            // Levels are clamped to at least 1, which also catches a failed parse that wrote 0.
            if (d.BaseLevel < 1) d.BaseLevel = 1;
            if (d.JobLevel < 1) d.JobLevel = 1;
            return d;
        }
    }
}
