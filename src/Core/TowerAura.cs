/*
 * Shows each player's class aura as a coloured point light attached to that player. Once a second,
 * the local player publishes its own aura level to its ZDO under ro_aura, using 0 when the aura is
 * hidden. Every player's published value is then read, and a child light is created, replaced or
 * removed to match it. Lights belonging to players no longer listed are destroyed.
 */
using System.Collections.Generic;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core {
    public class TowerAura : MonoBehaviour {
        public const string ZdoKey = "ro_aura";
        private float _tick;
        /// <summary>
        /// Maps each player to the aura level its light was built for and to the light object. A
        /// light is rebuilt only when that level changes or the object is gone.
        /// </summary>
        private readonly Dictionary<Player, KeyValuePair<int, GameObject>> _auras = new Dictionary<Player, KeyValuePair<int, GameObject>>();

        /// <summary>
        /// Any family not listed, including an empty one, gets the red default.
        /// </summary>
        private static Color ColorOf(string fam) {
            switch (fam) {
                case "Acolyte": return new Color(1f, 0.92f, 0.6f);
                case "Archer": return new Color(0.5f, 1f, 0.6f);
                case "Thief": return new Color(0.75f, 0.35f, 1f);
                case "Mage": return new Color(0.4f, 0.6f, 1f);
                case "Merchant": return new Color(1f, 0.75f, 0.3f);
            }
            return new Color(1f, 0.4f, 0.3f);
        }

        private void Update() {
            // The countdown throttles the work to one pass per second.
            _tick -= Time.deltaTime;
            if (_tick > 0f) return;
            _tick = 1f;
            var local = Player.m_localPlayer;
            if (local == null) { // fora do jogo: limpa para não vazar
                // Without a local player, every light is destroyed and the map emptied.
                foreach (var kv in _auras) if (kv.Value.Value != null) Object.Destroy(kv.Value.Value);
                _auras.Clear();
                return;
            }
            // publica a aura do próprio jogador (lido por todos via ZDO)
            var localZdo = MonsterMods.Zdo(local);
            if (localZdo != null && RoPlayer.Ready) {
                int lvl = ClassProgress.AuraHidden() ? 0 : ClassProgress.AuraLevel();
                // The value is written only when it differs, so an unchanged level is not set
                // again every second.
                if (localZdo.GetInt(ZdoKey, 0) != lvl) localZdo.Set(ZdoKey, lvl);
            }

            var players = Player.GetAllPlayers();
            foreach (var p in players) {
                if (p == null) continue;
                var zdo = MonsterMods.Zdo(p);
                // A dead player or a missing ZDO counts as level 0, which removes that player's
                // light.
                int aura = zdo != null && !p.IsDead() ? zdo.GetInt(ZdoKey, 0) : 0;
                // On a miss, cur is the default pair, so its Value is null and the destroy below
                // is skipped.
                bool uptodate = _auras.TryGetValue(p, out var cur) && cur.Key == aura && cur.Value != null;
                if (!uptodate) {
                    if (cur.Value != null) Object.Destroy(cur.Value);
                    _auras.Remove(p);
                    if (aura > 0) {
                        // The family comes from the job stored on the same ZDO. An unknown or empty
                        // job falls through to the red default colour.
                        string fam = Synergy.FamilyOf(zdo.GetString("ro_job", ""));
                        var go = new GameObject("RO_TowerAura");
                        go.transform.SetParent(p.transform, false);
                        go.transform.localPosition = Vector3.up * 0.9f;
                        var light = go.AddComponent<Light>();
                        light.type = LightType.Point;
                        light.shadows = LightShadows.None;
                        light.color = ColorOf(fam);
                        // Both grow linearly with the level; level 3, for example, gives a range
                        // of 4.4 and an intensity of 1.65.
                        light.range = 2f + 0.8f * aura;
                        light.intensity = 0.6f + 0.35f * aura;
                        _auras[p] = new KeyValuePair<int, GameObject>(aura, go);
                    }
                }
            }
            // limpa quem saiu ou cuja aura acabou
            var gone = new List<Player>();
            // Players are collected first and removed afterwards because the dictionary cannot
            // change while it is being enumerated. A destroyed Player compares equal to null here.
            foreach (var kv in _auras) if (kv.Key == null || !players.Contains(kv.Key)) gone.Add(kv.Key);
            foreach (var p in gone) { if (_auras[p].Value != null) Object.Destroy(_auras[p].Value); _auras.Remove(p); }
        }
    }
}
