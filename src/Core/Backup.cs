using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace RagnarokValheim.Core
{
    /// <summary>
    /// Até <b>15</b> cópias de segurança do progresso por personagem, numa pasta fora do jogo.
    /// Um backup é feito ao entrar no mundo e cópias recentes podem ser
    /// restauradas pelo painel — para reverter uma atualização ou uma evolução errada.
    /// </summary>
    public static class Backup
    {
        private static Player _savedFor;

        public static string Folder
        {
            get { return Path.GetFullPath(Path.Combine(BepInEx.Paths.BepInExRootPath, Path.Combine("..", "RagnarokValheim_Backups"))); }
        }

        private static string Safe(string s)
        {
            // Makes the player name usable in the file name and in the search pattern.
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s;
        }

        /// <summary>Grava o save atual do personagem. Retorna o caminho ou null.</summary>
        public static string Save(string reason)
        {
            Player p = Player.m_localPlayer;
            if (p == null || !RoPlayer.Ready) return null;
            RoPlayer.Save();
            Directory.CreateDirectory(Folder);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("# RagnarokValheim 0.14.0 — " + p.GetPlayerName() + " — " + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + " (" + reason + ")");
            foreach (var kv in p.m_customData)
            {
                if (!kv.Key.StartsWith("ro_")) continue;
                // Each entry is one line with a tab between key and value, so newlines inside a
                // value are flattened to spaces.
                sb.AppendLine(kv.Key + "\t" + kv.Value.Replace("\n", " "));
            }

            string path = Path.Combine(Folder, Safe(p.GetPlayerName()) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));

            // mantém só os 15 mais recentes deste personagem
            List<string> files = new List<string>(Directory.GetFiles(Folder, Safe(p.GetPlayerName()) + "_????????_??????.txt"));
            // The yyyyMMdd_HHmmss stamp makes name order chronological, so the oldest files come
            // first; with 17 files, the first two are deleted.
            files.Sort();
            for (int i = 0; i < files.Count - 15; i++) { try { File.Delete(files[i]); } catch (Exception) { } }
            return path;
        }

        public static List<string> List()
        {
            Player p = Player.m_localPlayer;
            List<string> files = new List<string>();
            if (p == null || !Directory.Exists(Folder)) return files;
            files.AddRange(Directory.GetFiles(Folder, Safe(p.GetPlayerName()) + "_????????_??????.txt"));
            files.Sort();
            files.Reverse();
            return files;
        }

        public static string Restore(int index)
        {
            Player p = Player.m_localPlayer;
            List<string> files = List();
            if (p == null || index < 0 || index >= files.Count) return "Backup não encontrado.";
            // The chosen file is read first, as the save below may prune it.
            string path = files[index];
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            // garante um backup do estado atual antes de sobrescrever
            Save("antes de restaurar");
            // The backup is the whole snapshot: progress keys it doesn't hold are dropped.
            foreach (string key in new List<string>(p.m_customData.Keys)) if (key.StartsWith("ro_")) p.m_customData.Remove(key);
            int n = 0;
            foreach (string line in lines)
            {
                if (line.StartsWith("#")) continue;
                int tab = line.IndexOf('\t');
                // Skips lines with no tab or an empty key; the value is everything after the first
                // tab.
                if (tab <= 0) continue;
                p.m_customData[line.Substring(0, tab)] = line.Substring(tab + 1);
                n++;
            }
            RoPlayer.Reload();
            return "Restaurado: " + Path.GetFileName(path) + " (" + n + " dados).";
        }

        /// <summary>Backup automático ao entrar no mundo.</summary>
        public static void Tick(Player p)
        {
            // Runs once per Player object, so it fires again only when a new player instance
            // enters a world.
            if (p == null || p == _savedFor || !RoPlayer.Ready) return;
            _savedFor = p;
            // aviso único por versão
            string seen;
            if (!p.m_customData.TryGetValue("ro_seenver", out seen) || seen != Plugin.Version)
                RoPlayer.Center("<color=#ffd780>RagnarokValheim 0.14.0: veja as novidades no painel Ragnarok (K).</color>");
            try { Save("automático ao entrar"); }
            catch (Exception e) { Plugin.Log.LogWarning("Backup: " + e.Message); }
        }
    }
}
