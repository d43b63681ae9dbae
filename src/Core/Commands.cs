/*
 * Registers the mod's console commands with Jotunn's CommandManager, each one wrapped in the
 * nested Cmd class. Cmd refuses to run anything until RoPlayer.Ready is true, and it turns any
 * exception into an error line followed by the command's usage text. Command bodies read their
 * arguments through Num, which pulls the first integer out of an argument and otherwise falls back
 * to a default. Output goes through Print, which writes only when the in-game console exists. The
 * commands exist only after Register has been called.
 */
using System;
using System.Collections.Generic;
using RagnarokValheim.Data;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace RagnarokValheim.Core {
    public static class Commands {
        public static void Register() {
            // Prints two lines. The first shows progress toward the next base and job level using
            // Progression's thresholds. The second shows the current caps and combat stats. Crit
            // and dodge are fractions, so 0.05 shows as 5.0%, and dodge is the sum of Flee and
            // PerfectDodge.
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_status", "Mostra seus dados RO", args => {
                var d = RoPlayer.Data;
                var s = RoPlayer.Stats;
                Print($"Classe {d.Job.Name} | Base {d.BaseLevel} ({d.BaseExp}/{Progression.BaseExpToNext(d.BaseLevel)}) | Classe {d.JobLevel} ({d.JobExp}/{Progression.JobExpToNext(d.Job.Tier, d.JobLevel)}) | Zeny {d.Zeny} | Pontos de atributo {d.StatPoints} | Pontos de habilidade {SkillSystem.FreePoints()}");
                Print($"Tetos atuais: base {Progression.BaseCap()}, classe {Progression.JobCap(d.Job.Tier)} | +HP {s.BonusHp:0} +SP {s.BonusSp:0} | Corpo a corpo x{s.MeleeMult:0.00} Distância x{s.RangedMult:0.00} Magia x{s.MagicMult:0.00} | Crítico {s.CritChance * 100:0.0}% Esquiva {(s.Flee + s.PerfectDodge) * 100:0.0}%");
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_addexp", "ro_addexp <base> [classe]   ex.: ro_addexp 5000", args => {
                long b = Num(args, 0, 1000);
                // Job exp defaults to the base amount scaled by the configured ratio and truncated
                // by the cast. For example, "ro_addexp 5000" with a ratio of 0.5 gives 2500 job
                // exp. With no arguments, base exp is 1000.
                long c = Num(args, 1, (long)(b * RoConfig.JobExpRatio.Value));
                var d = RoPlayer.Data;
                // Levels are captured before GainExp so the message can show them as before →
                // after.
                int oldBase = d.BaseLevel, oldJob = d.JobLevel;
                RoPlayer.GainExp(b, c, false);
                Print($"Base {oldBase} → {d.BaseLevel}, classe {oldJob} → {d.JobLevel}.");
                // ao chegar no teto, mostra o teto atual e o que falta para liberar mais
                if (d.BaseLevel >= Progression.BaseCap() || d.JobLevel >= Progression.JobCap(d.Job.Tier)) {
                    // Next may return null when no milestone is left, and then the unlock hint is
                    // dropped.
                    Milestone next = Progression.Next();
                    Print($"Teto atual: base {Progression.BaseCap()}, classe {Progression.JobCap(d.Job.Tier)}" +
                          (next != null ? ". Derrote " + next.BossName + " (ou use ro_boss) para liberar mais." : "."));
                }
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_setlevel", "ro_setlevel <base> [classe]   ex.: ro_setlevel 60 30", args => {
                var d = RoPlayer.Data;
                if (args.Length == 0) { Print("Uso: ro_setlevel <base> [classe]   ex.: ro_setlevel 60 30"); return; }
                // Base level is clamped to 1..MaxBaseLevel. Job level changes only when given, and its
                // cap comes from the current job tier.
                d.BaseLevel = Mathf.Clamp((int)Num(args, 0, 1), 1, Progression.MaxBaseLevel);
                if (args.Length > 1) d.JobLevel = Mathf.Clamp((int)Num(args, 1, 1), 1, Progression.MaxJobLevelByTier[d.Job.Tier]);
                // Both exp counters restart at zero, so the player sits at the start of the level
                // that was set.
                d.BaseExp = 0;
                d.JobExp = 0;
                // The order is: tier points, then stats, then skills. The message reads StatPoints
                // and FreePoints only after all three, so it reports the rebuilt pools.
                SkillSystem.SetTierPointsAsIfMaxed();
                RoPlayer.ResetStats(true);
                SkillSystem.ResetSkills();
                Print($"Agora: base {d.BaseLevel}, classe {d.JobLevel}, {d.StatPoints} pontos de atributo e {SkillSystem.FreePoints()} de habilidade (atributos e habilidades foram redefinidos).");
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_boss", "ro_boss <0-7>: marca chefes como derrotados neste mundo (1=Eikthyr ... 7=Fader)", args => {
                // The index is clamped into the Milestones array. The loop starts at 1, so
                // "ro_boss 0" sets no key but still prints milestone 0's cap, and "ro_boss 3" sets
                // the keys of milestones 1, 2 and 3. Keys are only ever added here, so a lower
                // number does not unmark bosses already set.
                int idx = Mathf.Clamp((int)Num(args, 0, 1), 0, Progression.Milestones.Length - 1);
                for (int i = 1; i <= idx; i++) ZoneSystem.instance.SetGlobalKey(Progression.Milestones[i].GlobalKey);
                Print($"Chefes marcados até {Progression.Milestones[idx].BossName}. Teto de base: {Progression.Milestones[idx].BaseCap}.");
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_setjob", "ro_setjob <id>   ex.: ro_setjob Swordman", args => {
                // FindJob matches either the id or the display name, ignoring case. A missing or
                // unknown job prints the keys of Jobs.All instead.
                var job = args.Length > 0 ? FindJob(args[0]) : null;
                if (job == null) {
                    Print("Classes: " + string.Join(", ", new List<string>(Jobs.All.Keys).ToArray()));
                    return;
                }
                RoPlayer.ChangeJob(job, true);
                Print($"Classe alterada para {job.Name}.");
            }));
            // The default is 10000. Num accepts a leading minus, so a negative amount reaches
            // AddZeny as typed.
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_addzeny", "ro_addzeny <n>", args => RoPlayer.AddZeny(Num(args, 0, 10000), false)));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_card", "ro_card <prefab do monstro>   ex.: ro_card Greydwarf", args => {
                CardDef card = null;
                // Every key is compared case-insensitively rather than looked up directly. If
                // several keys matched, the last one found would win.
                if (args.Length > 0) foreach (var kv in Cards.ByMonster) if (string.Equals(kv.Key, args[0].Trim(), StringComparison.OrdinalIgnoreCase)) card = kv.Value;
                if (card == null) { Print("Monstros com carta: " + string.Join(", ", new List<string>(Cards.ByMonster.Keys).ToArray())); return; }
                Player.m_localPlayer.GetInventory().AddItem(card.ItemName, 1, 1, 0, 0, "", false, false);
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_refine", "ro_refine <0-10>: define o refino da arma equipada", args => {
                var w = Player.m_localPlayer.GetCurrentWeapon();
                // With no weapon equipped, the command does nothing and prints nothing.
                if (w == null) return;
                EquipData.SetRefine(w, Mathf.Clamp((int)Num(args, 0, 0), 0, EquipData.MaxRefine));
                // Recalculate runs after SetRefine so derived stats pick up the new refine level.
                RoPlayer.Recalculate();
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_wiki", "Gera a wiki do mod (página HTML) e mostra onde foi salva", args => Print("Wiki salva em: " + WikiExport.Export())));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_dg", "Lista as masmorras: local, distância e status", args => {
                var p = Player.m_localPlayer;
                foreach (DungeonDef d in Dungeons.All) {
                    // A direction is computed only when DungeonSystem exists and has a position
                    // for this dungeon; otherwise "sem local" is shown.
                    string dir = DungeonSystem.Instance != null && DungeonSystem.Instance.HasPosition(d)
                        ? Guide.Direction(p.transform.position, DungeonSystem.Instance.PositionOf(d)) : "sem local";
                    // CanStart returns null when the dungeon can start, or a reason string that is
                    // printed in place of "disponível".
                    string blocked = DungeonSystem.CanStart(d);
                    Print(d.Id + " — " + d.Name + ": " + dir + " | " + (blocked ?? "disponível"));
                }
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_dgtp", "ro_dgtp <id>: teleporta até o portal da masmorra (teste). Ids: meadows, blackforest, swamp, mountain, plains, mistlands, ashlands, tower, sewer, glacial, raid, guild, cathedral, theater", args => {
                // The id is trimmed and lower-cased before the lookup.
                var d = args.Length > 0 ? Dungeons.Get(args[0].Trim().ToLower()) : null;
                if (d == null || DungeonSystem.Instance == null || !DungeonSystem.Instance.HasPosition(d)) { Print("Masmorra desconhecida ou sem local."); return; }
                // The offset of 6 m on x and z and 2 m up places the player beside the portal
                // position rather than exactly on it.
                Vector3 dest = DungeonSystem.Instance.PositionOf(d) + new Vector3(6f, 2f, 6f);
                Player.m_localPlayer.TeleportTo(dest, Player.m_localPlayer.transform.rotation, true);
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_dgreset", "Zera a recarga de todas as masmorras para você", args => {
                foreach (DungeonDef d in Dungeons.All) {
                    // Removes both per-dungeon entries stored under the ro_dg_ and ro_rf_ prefixes
                    // in the local player's custom data. Entries that are absent are skipped by
                    // Remove.
                    Player.m_localPlayer.m_customData.Remove("ro_dg_" + d.Id);
                    Player.m_localPlayer.m_customData.Remove("ro_rf_" + d.Id);
                }
                Print("Recargas zeradas.");
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_elite", "ro_elite [1-4]: cria um Greydwarf elite (1 Veloz, 2 Blindado, 3 Vampírico, 4 Explosivo) para teste", args => {
                var p = Player.m_localPlayer;
                var c = DungeonSystem.Spawn("Greydwarf", p.transform.position, 1, 6f, 8f);
                // If Spawn returns null, no elite is made. The affix number defaults to 1 and is
                // clamped to 1..4 before the cast to EliteAffix.
                if (c != null) MonsterMods.MakeElite(c, (EliteAffix)Mathf.Clamp((int)Num(args, 0, 1), 1, 4));
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_backup", "Salva um backup do seu progresso RO (pasta RagnarokValheim_Backups do perfil)", args => {
                string path = Backup.Save("manual");
                // A null path from Save is reported as "enter the world first".
                Print(path != null ? "Backup salvo: " + path : "Entre no mundo primeiro.");
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_restore", "ro_restore [n]: restaura um backup (sem número lista; 0 = o mais recente)", args => {
                var backups = Backup.List();
                if (args.Length == 0) {
                    // The printed index is the number ro_restore takes as its argument.
                    for (int i = 0; i < backups.Count; i++) Print(i + ": " + System.IO.Path.GetFileName(backups[i]));
                    if (backups.Count == 0) Print("Nenhum backup ainda.");
                    return;
                }
                // Restore returns the message to show, whether it succeeded or not.
                Print(Backup.Restore((int)Num(args, 0, 0)));
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_medir", "Liga/desliga a medição de dano, cura e tempo para matar (um resumo por minuto)", args => {
                Measure.Toggle();
                Print("Medição " + (Measure.On ? "ligada. Arquivo: " + Measure.FilePath : "desligada."));
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_ess", "ro_ess [qtd]: ganha Essências de todas as famílias, Núcleos de MVP e 1 de cada runa (teste)", args => {
                int n = (int)Num(args, 0, 10);
                foreach (string fam in ClassGear.Families) Core.WorldDrops.Give(Player.m_localPlayer, ClassGear.Essence(fam), n);
                // Cores use integer division with a floor of one, so 10 gives 2 and 3 gives 1.
                // Runes are always given one of each, whatever n is.
                Core.WorldDrops.Give(Player.m_localPlayer, "RO_MvpCore", Math.Max(1, n / 5));
                foreach (RuneDef r in ClassGear.Runes) Core.WorldDrops.Give(Player.m_localPlayer, r.ItemName, 1);
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_variant", "ro_variant <id>: cria um monstro variante perto (sem id lista)", args => {
                // With no id, the command lists each variant's id and title instead of spawning
                // one.
                if (args.Length == 0) { foreach (VariantDef v in Variants.All) Print(v.Id + " — " + v.Title); return; }
                var def = Variants.Get(args[0]);
                if (def == null) { Print("Variante desconhecida."); return; }
                // The variant spawns as its Base prefab near the player and is converted by
                // Variants.Make only if Spawn succeeded.
                var c = DungeonSystem.Spawn(def.Base, Player.m_localPlayer.transform.position, 1, 6f, 8f);
                if (c != null) Variants.Make(c, def);
            }));
            // Both event commands do nothing when WorldEvents.Instance is null.
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_wmvp", "Faz um MVP errante aparecer perto de você (teste)", args => { if (WorldEvents.Instance != null) WorldEvents.Instance.ForceWandering(); }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_invasion", "Começa uma invasão onde você está (teste)", args => { if (WorldEvents.Instance != null) WorldEvents.Instance.ForceInvasion(); }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_equip", "ro_equip <id>: ganha um equipamento especial (sem id lista todos)", args => {
                EquipDef def = null;
                // TryGetValue leaves def null on a miss, which falls into the listing branch
                // below.
                if (args.Length > 0) Equipment.ById.TryGetValue(args[0].Trim(), out def);
                if (def == null) { Print("Equipamentos: " + string.Join(", ", new List<string>(Equipment.ById.Keys).ToArray())); return; }
                Player.m_localPlayer.GetInventory().AddItem(def.Id, 1, 1, 0, 0, "", false, false);
            }));
            CommandManager.Instance.AddConsoleCommand(new Cmd("ro_reset", "Apaga todo o progresso RO deste personagem", args => {
                RoPlayer.Wipe();
                Print("Progresso RO apagado: você voltou a ser Aprendiz nível 1.");
            }));
        }

        /// <summary>
        /// Returns fallback when the argument is absent. Otherwise it returns the first run of
        /// digits, with an optional leading minus: "lvl60x" gives 60, "-5" gives -5, and "abc"
        /// gives fallback. A digit run too long for a long fails TryParse and also gives fallback.
        /// </summary>
        private static long Num(string[] args, int index, long fallback) {
            if (args == null || index >= args.Length) return fallback;
            // o primeiro número que aparecer no argumento
            var m = System.Text.RegularExpressions.Regex.Match(args[index], "-?\\d+");
            return m.Success && long.TryParse(m.Value, out long v) ? v : fallback;
        }

        /// <summary>
        /// Returns the first job in Jobs.Ordered whose id or name equals the trimmed text, ignoring
        /// case, or null when none matches.
        /// </summary>
        private static JobDef FindJob(string text) {
            text = text.Trim();
            foreach (JobDef j in Jobs.Ordered) if (string.Equals(j.Id, text, StringComparison.OrdinalIgnoreCase) || string.Equals(j.Name, text, StringComparison.OrdinalIgnoreCase)) return j;
            return null;
        }

        private static void Print(string s) { if (Console.instance != null) Console.instance.Print(s); }

        /// <summary>
        /// Adapts a name, help text and lambda into a Jotunn ConsoleCommand.
        /// </summary>
        private class Cmd : ConsoleCommand {
            private readonly string _name, _help;
            private readonly Action<string[]> _run;
            public Cmd(string name, string help, Action<string[]> run) { _name = name; _help = help; _run = run; }
            public override string Name => _name;
            public override string Help => _help;
            public override void Run(string[] args) {
                // This check covers every command, including the ones that only list data.
                if (!RoPlayer.Ready) { Print("Entre em um mundo primeiro."); return; }
                // Failures from parsing or from missing game objects become a printed error with
                // the usage text, instead of escaping to the console.
                try { _run(args); } catch (Exception e) { Print("Erro: " + e.Message + " — uso: " + _help); }
            }
        }
    }
}
