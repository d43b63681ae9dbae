/*
 * Turns boss progress into guidance text built from seven fixed stages. Current returns the first
 * stage whose boss key Progression does not yet hold. Objective and Detailed then look up that
 * tier's dungeon and report whether it can start; Detailed adds the player's level and cap, a
 * compass direction to a known dungeon position, and the set it rewards.
 */
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
    /// <summary>Guia de progressão: "quem resolve o próximo desafio" (chefes e masmorras).</summary>
    public static class Guide
    {
        /// <summary>
        /// Tier selects the dungeon through Dungeons.ByTier, and BossKey is the progression key
        /// that marks the boss as defeated.
        /// </summary>
        public class Stage
        {
            public int Tier;
            public string Biome, Boss, BossKey, Levels, Classes;
        }

        /// <summary>
        /// The order matters because Current returns the first unresolved entry; the "/7" in
        /// Detailed matches the seven entries here.
        /// </summary>
        public static readonly Stage[] Stages =
        {
            new Stage { Tier = 1, Biome = "Campos", Boss = "Eikthyr", BossKey = "defeated_eikthyr", Levels = "1–20", Classes = "Aprendiz: chegue ao nível de classe 10 e aprenda Habilidades Básicas 9" },
            new Stage { Tier = 2, Biome = "Floresta Negra", Boss = "O Ancião", BossKey = "defeated_gdking", Levels = "20–35", Classes = "Escolha a 1ª classe (liberada por Eikthyr)" },
            new Stage { Tier = 3, Biome = "Pântano", Boss = "Massa Óssea", BossKey = "defeated_bonemass", Levels = "35–50", Classes = "Suba a 1ª classe até o nível 40+" },
            new Stage { Tier = 4, Biome = "Montanha", Boss = "Moder", BossKey = "defeated_dragon", Levels = "50–65", Classes = "Escolha a 2ª classe (liberada pela Massa Óssea)" },
            new Stage { Tier = 5, Biome = "Planícies", Boss = "Yagluth", BossKey = "defeated_goblinking", Levels = "65–80", Classes = "Suba a 2ª classe até o nível 45+" },
            new Stage { Tier = 6, Biome = "Brumas", Boss = "A Rainha", BossKey = "defeated_queen", Levels = "80–110", Classes = "Base 90 + classe 45: escolha a 3ª classe (liberada por Yagluth)" },
            new Stage { Tier = 7, Biome = "Terras de Cinzas", Boss = "Fader", BossKey = "defeated_fader", Levels = "110–150", Classes = "Complete a 3ª classe" },
        };

        /// <summary>Próxima etapa ainda não resolvida (chefe não derrotado).</summary>
        public static Stage Current()
        {
            foreach (Stage s in Stages)
                if (!Progression.HasKey(s.BossKey)) return s;
            // Null means every boss key is present; both text builders check for this before they
            // touch the dungeon.
            return null;
        }

        /// <summary>
        /// Uses only the horizontal distance and measures the angle clockwise from +z, taken as
        /// north, toward +x as east. Example: an offset of (1000, 0, 1000) gives 45°, index 1, and
        /// about 1414 m, so "1.4 km a nordeste"; 350° rounds to index 8, which wraps to 0, north.
        /// </summary>
        public static string Direction(Vector3 from, Vector3 to)
        {
            Vector3 d = to - from;
            d.y = 0f;
            float dist = d.magnitude;
            float angle = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            if (angle < 0f) angle += 360f;
            string[] dirs = { "norte", "nordeste", "leste", "sudeste", "sul", "sudoeste", "oeste", "noroeste" };
            string dir = dirs[Mathf.RoundToInt(angle / 45f) % 8];
            return (dist >= 1000f ? (dist / 1000f).ToString("0.0") + " km" : dist.ToString("0") + " m") + " a " + dir;
        }

        public static string Objective()
        {
            Stage s = Current();
            if (s == null) return "Todos os chefes derrotados! Complete conjuntos e cartas.";
            DungeonDef dg = Dungeons.ByTier(s.Tier);
            // A null from CanStart means available; otherwise the unlock key separates a dungeon
            // on cooldown from one that is still locked.
            string st = DungeonSystem.CanStart(dg) == null ? "disponível" : (Progression.HasKey(dg.UnlockKey) ? "em recarga" : "bloqueada");
            return "Objetivo: derrotar " + s.Boss + " (" + s.Biome + ", nível " + s.Levels + ")."
                + " Masmorra: " + dg.Name + " (" + st + ").";
        }

        public static string Detailed()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            Stage s = Current();
            Player p = Player.m_localPlayer;
            RoData d = RoPlayer.Data;
            if (s == null)
            {
                sb.Append("<b>Todos os chefes foram derrotados!</b>\n");
                sb.Append("Continue farmando masmorras para completar os conjuntos, cartas MVP e refinos +10.");
                return sb.ToString();
            }
            DungeonDef dg = Dungeons.ByTier(s.Tier);
            sb.Append("<b>Etapa ").Append(s.Tier).Append("/7 — ").Append(s.Biome).Append("</b>\n");
            sb.Append("• Próximo chefe: <color=#ff9070>").Append(s.Boss).Append("</color>\n");
            sb.Append("• Nível recomendado: ").Append(s.Levels)
                .Append(" (você: base ").Append(d.BaseLevel).Append(", teto ").Append(Progression.BaseCap()).Append(")\n");
            sb.Append("• Classe: ").Append(s.Classes).Append("\n");
            sb.Append("• Masmorra: <color=#ffcc66>").Append(dg.Name).Append("</color> — ");
            // Any non-null reason from CanStart is shown verbatim in red.
            string ds = DungeonSystem.CanStart(dg);
            sb.Append(ds == null ? "<color=#90ff90>disponível</color>" : "<color=#ff9a80>" + ds + "</color>");
            // Direction is added only when the dungeon's position is known and a local player
            // exists.
            if (DungeonSystem.Instance != null && DungeonSystem.Instance.HasPosition(dg) && p != null)
                sb.Append(" (").Append(Direction(p.transform.position, DungeonSystem.Instance.PositionOf(dg))).Append(", marcada no mapa)");
            sb.Append("\n• Recompensa: ").Append(Equipment.Sets[dg.SetId].Name).Append(" — prepara para ").Append(dg.NextBoss).Append("\n");
            sb.Append("• Também: refine a arma (Refinador) e colete cartas dos monstros do bioma (Altar de Cartas).");
            return sb.ToString();
        }
    }
}
