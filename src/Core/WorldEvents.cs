/*
 * Runs the world events: roaming MVP bosses, the blood moon, night-time base invasions, and
 * broadcast effects and messages. These are all carried over ZRoutedRpc calls, registered once
 * when the game starts. Only the server's Update loop decides when events happen. It then sends an
 * RPC to one chosen peer, whose client spawns the MVP or runs the invasion locally. That client
 * reports MVP position and state back to everyone, and each client keeps minimap pins from those
 * reports. Emitters fall back to local playback when no RPC instance exists.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using RagnarokValheim.Data;
using RagnarokValheim.Patches;
using RagnarokValheim.UI;
using UnityEngine;

namespace RagnarokValheim.Core
{
    /// <summary>
    /// Eventos de mundo: MVPs errantes, lua de sangue, invasões e visuais de habilidades
    /// (RPCs no server dedicado).
    /// </summary>
    public class WorldEvents : MonoBehaviour
    {
        /// <summary>
        /// RPC names shared by sender and receiver; each one must match a Register call in
        /// RegisterRpcs or the routed call has no handler.
        /// </summary>
        private const string MsgRpc = "RO_Msg";
        private const string FxRpc = "RO_Fx";
        private const string DiedRpc = "RO_Died";
        private const string WSpawnRpc = "RO_WMvpSpawn";
        private const string WStateRpc = "RO_WMvpState";
        private const string InvasionRpc = "RO_Invasion";
        private const string BloodMoonRpc = "RO_BloodMoon";

        /// <summary>
        /// Effect codes sent over FxRpc; PlayFxLocal maps Fire, Frost, Slam and Holy to element
        /// bursts and Warn to a red light plus text.
        /// </summary>
        public const int FxFire = 0, FxWarn = 1, FxFrost = 2, FxSlam = 3, FxHoly = 4;
        /// <summary>
        /// Changed only by SetBloodMoon, which runs when a BloodMoonRpc from the server arrives.
        /// </summary>
        public static bool BloodMoon;
        private static GameObject _bloodLight;
        public static WorldEvents Instance;
        /// <summary>
        /// A negative _nextWandering means no roll is scheduled yet; _wanderingBusyUntil blocks new
        /// spawns while a previous MVP may still be alive.
        /// </summary>
        private float _wanderingBusyUntil, _nextWandering = -1f;
        /// <summary>
        /// Last tick's night state, so night start is detected as an edge (night &amp;&amp;
        /// !_wasNight) rather than on every tick of the night.
        /// </summary>
        private bool _wasNight;
        private float _nextBloodPing;
        private float _tick;
        /// <summary>
        /// Static and set for the whole Invasion coroutine; Busy reads it, so no MVP or second
        /// invasion starts meanwhile.
        /// </summary>
        private static bool _invasionActive;

        private void Awake() { Instance = this; }

        [HarmonyPatch(typeof(Game), "Start")]
        private static class GameStartPatch
        {
            /// <summary>
            /// RegisterRpcs uses ZRoutedRpc.instance without a null check, so it is hooked after
            /// Game.Start.
            /// </summary>
            private static void Postfix() { RegisterRpcs(); }
        }

        [HarmonyPatch(typeof(Player), "OnDeath")]
        private static class DeathNotice
        {
            private static void Postfix(Player __instance)
            {
                // Only the owning client of the dying player broadcasts, so each death is
                // announced once, carrying the player name.
                if (__instance == Player.m_localPlayer && ZRoutedRpc.instance != null)
                    ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, DiedRpc, __instance.GetPlayerName());
            }
        }

        public static void RegisterRpcs()
        {
            var r = ZRoutedRpc.instance;
            // Sent to everybody, but each receiver shows the message only if its own player is
            // within radius of pos.
            r.Register<Vector3, float, string>(MsgRpc, (s, pos, radius, msg) =>
            {
                var p = Player.m_localPlayer;
                if (p != null && Vector3.Distance(p.transform.position, pos) <= radius)
                    RoPlayer.Center(msg);
            });
            r.Register<int, Vector3>(FxRpc, (s, kind, pos) => PlayFxLocal(kind, pos));
            r.Register<string>(DiedRpc, (s, name) =>
            {
                // Deaths sent by this same session are ignored, so LastAllyDeath records only
                // other players dying.
                if (s != ZDOMan.GetSessionID()) RagnarokValheim.Core.WorldDrops.LastAllyDeath = Time.time;
            });
            // FromServer guards spawn, invasion and blood moon handlers, so only the server peer's
            // calls act on them.
            r.Register(WSpawnRpc, (long s) => { if (FromServer(s) && Instance != null) Instance.TrySpawnWandering(); });
            r.Register<Vector3, string, int>(WStateRpc, OnWanderingState);
            r.Register<int>(InvasionRpc, (s, tier) => { if (FromServer(s) && Instance != null) Instance.TryStartInvasion(); });
            r.Register<bool>(BloodMoonRpc, (s, on) => { if (FromServer(s)) SetBloodMoon(on); });
        }

        private static bool FromServer(long sender)
        {
            // Compares the routed sender id with the server peer id; false when there is no RPC
            // instance.
            return ZRoutedRpc.instance != null && sender == ZRoutedRpc.instance.GetServerPeerID();
        }

        // ---------- emissores ----------
        public static void Message(Vector3 pos, float radius, string msg)
        {
            // Without networking the message is shown directly, with no radius check.
            if (ZRoutedRpc.instance == null) { RoPlayer.Center(msg); return; }
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, MsgRpc, pos, radius, msg);
        }

        public static void Fx(int kind, Vector3 pos)
        {
            if (ZRoutedRpc.instance == null) { PlayFxLocal(kind, pos); return; }
            // Broadcast to everyone; each receiver culls by its own distance in PlayFxLocal.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, FxRpc, kind, pos);
        }

        private static void PlayFxLocal(int kind, Vector3 pos)
        {
            Player p = Player.m_localPlayer;
            // Receivers farther than 120 m from the effect skip it entirely.
            if (p == null || Vector3.Distance(p.transform.position, pos) > 120f) return;
            switch (kind)
            {
                case FxFire: SkillEffects.Burst(SkillEffects.Elem.Fire, pos); break;
                case FxFrost: SkillEffects.Burst(SkillEffects.Elem.Frost, pos); break;
                case FxSlam: SkillEffects.Burst(SkillEffects.Elem.Earth, pos); break;
                case FxHoly: SkillEffects.Burst(SkillEffects.Elem.Spirit, pos); break;
                case FxWarn:
                    var g = new GameObject("RO_Warn");
                    g.transform.position = pos + Vector3.up * 0.6f;
                    var l = g.AddComponent<Light>();
                    l.type = LightType.Point; l.color = new Color(1f, 0.15f, 0.05f);
                    l.range = 7f; l.intensity = 4f;
                    // The warning light lives 2 s, longer than the 1.2 s delay before
                    // ExplodeLater's blast.
                    Destroy(g, 2f);
                    if (DamageText.instance != null)
                        DamageText.instance.ShowText(DamageText.TextType.Weak, pos + Vector3.up, "PERIGO!", false);
                    break;
            }
        }

        public static void DamagePlayers(Vector3 pos, float radius, HitData.DamageTypes perTarget,
            bool percentOfMaxHp)
        {
            var players = new List<Player>();
            // Hits every living player in range, not just the local one.
            Player.GetPlayersInRange(pos, radius, players);
            foreach (Player p in players)
            {
                if (p == null || p.IsDead()) continue;
                var hit = new HitData();
                var d = perTarget;
                // With percentOfMaxHp the damage values are scaled by each target's max health, so
                // they act as fractions: 0.1 fire on a 200 HP player becomes 20.
                if (percentOfMaxHp) d.Modify(p.GetMaxHealth());
                hit.m_damage = d;
                hit.m_point = p.GetCenterPoint();
                // Direction points away from the blast centre, so the 20 push force knocks players
                // outward.
                hit.m_dir = (p.transform.position - pos).normalized;
                hit.m_pushForce = 20f;
                p.Damage(hit);
            }
        }

        public static void Explode(Vector3 pos, float maxHp)
        {
            // Blast damage grows with the source's max HP: 500 HP gives 10 + 20 = 30, while 3000
            // HP gives 130, clamped to 120.
            float dmg = Mathf.Clamp(10f + maxHp * 0.04f, 10f, 120f);
            Fx(FxWarn, pos);
            // Runs on the plugin's instance so the delayed blast still happens via a static call.
            Plugin.Instance.StartCoroutine(ExplodeLater(pos, dmg));
        }

        private static IEnumerator ExplodeLater(Vector3 pos, float dmg)
        {
            yield return new WaitForSeconds(1.2f);
            Fx(FxFire, pos);
            var d = new HitData.DamageTypes(); d.m_fire = dmg;
            // Fire damage in a 4.5 m radius, not scaled by max HP.
            DamagePlayers(pos, 4.5f, d, false);
        }

        // ---------- lua de sangue ----------
        private static void SetBloodMoon(bool on)
        {
            // Repeated broadcasts of the same state return here, so the banner and light appear
            // only on a change.
            if (on == BloodMoon) return;
            BloodMoon = on;
            if (on)
            {
                RoPlayer.Center("<color=#ff3030>A Lua de Sangue nasceu!</color> Mais elites, +25% de EXP e +50% de chance de carta até o amanhecer.");
                // Reuses an existing light object rather than stacking a second directional light.
                if (_bloodLight == null)
                {
                    _bloodLight = new GameObject("RO_BloodMoonLight");
                    _bloodLight.transform.rotation = Quaternion.Euler(60f, 30f, 0f);
                    var l = _bloodLight.AddComponent<Light>();
                    l.type = LightType.Directional;
                    l.color = new Color(1f, 0.15f, 0.1f);
                    l.intensity = 0.35f;
                    l.shadows = LightShadows.None;
                }
            }
            else
            {
                RoPlayer.Center("<color=#ffd780>A Lua de Sangue se pôs.</color>");
                // The light is destroyed but the static reference is only reset to null by Unity's
                // destroyed-object comparison, which lets the next blood moon create a new one.
                if (_bloodLight != null) Destroy(_bloodLight);
            }
        }

        // ---------- server tick: MVP errante + lua de sangue + invasão ----------
        private void Update()
        {
            _tick -= Time.deltaTime;
            if (_tick > 0f) return;
            // Event logic runs every 2 s, not every frame.
            _tick = 2f;
            // Pin expiry runs on every client, before the server-only check below.
            UpdateWanderingPins();

            if (ZNet.instance == null || !ZNet.instance.IsServer() || ZRoutedRpc.instance == null
                || EnvMan.instance == null) { _nextWandering = -1f; return; }
            float now = Time.time;

            // MVP errante
            if (RoConfig.WanderingMvpEnabled.Value)
            {
                // Interval is at least 5 minutes, jittered by 0.6–1.4: 20 minutes gives a roll
                // between 720 and 1680 s.
                float interval = Mathf.Max(5f, RoConfig.WanderingMvpMinutes.Value) * 60f;
                if (_nextWandering < 0f) _nextWandering = now + interval * Random.Range(0.6f, 1.4f);
                // A due roll waits while an earlier MVP's duration window is still open.
                if (now >= _nextWandering && now >= _wanderingBusyUntil)
                {
                    _nextWandering = now + interval * Random.Range(0.6f, 1.4f);
                    var targets = Targets();
                    if (targets.Count > 0)
                    {
                        long uid = targets[Random.Range(0, targets.Count)].Key;
                        // The spawn is requested from one random player's client, which does the
                        // placement around its own character.
                        ZRoutedRpc.instance.InvokeRoutedRPC(uid, WSpawnRpc);
                        // The busy window starts even if that client later refuses to spawn.
                        _wanderingBusyUntil = now + RoConfig.WanderingMvpDurationMinutes.Value * 60f;
                    }
                }
            }

            // lua de sangue: uma chance por noite
            bool night = EnvMan.IsNight();
            // One roll per night, at the dusk edge, and only once the defeated_eikthyr key is set.
            if (night && !_wasNight && Progression.HasKey("defeated_eikthyr")
                && Random.value < RoConfig.BloodMoonChance.Value)
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, BloodMoonRpc, true);
            if (BloodMoon)
            {
                if (night && now >= _nextBloodPing)
                {
                    _nextBloodPing = now + 20f;
                    // Re-sends "on" every 20 s during the night so players who join mid-night also
                    // get it; repeats are ignored by SetBloodMoon.
                    ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, BloodMoonRpc, true);
                }
            }
            if (BloodMoon && !night)
            {
                // At daybreak "off" goes to everyone; this repeats each tick until the server's
                // own BloodMoon flag clears through its handler.
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, BloodMoonRpc, false);
                // A 1e7 radius around the origin goes far beyond map distances, so no player is
                // excluded by range.
                Journal.CountNear(Vector3.zero, 1e7f, "bloodmoon");
            }

            // invasão noturna
            if (night && !_wasNight && RoConfig.InvasionsEnabled.Value && Progression.HasKey("defeated_eikthyr"))
            {
                var bases = new List<Vector3>();
                foreach (var t in Targets())
                {
                    bool near = false;
                    foreach (var b in bases) if (Vector3.Distance(b, t.Value) < 100f) near = true;
                    // Players within 100 m of an already counted target share one roll, so a base
                    // with three players gets one invasion chance, not three.
                    if (!near) { bases.Add(t.Value); if (Random.value < RoConfig.InvasionChance.Value)
                        ZRoutedRpc.instance.InvokeRoutedRPC(t.Key, InvasionRpc, WorldContent.WorldTier()); }
                }
            }
            // Updated last so both the blood moon and invasion checks see the same night edge.
            _wasNight = night;
        }

        private static List<KeyValuePair<long, Vector3>> Targets()
        {
            var list = new List<KeyValuePair<long, Vector3>>();
            if (Player.m_localPlayer != null)
                list.Add(new KeyValuePair<long, Vector3>(ZDOMan.GetSessionID(), Player.m_localPlayer.transform.position));
            foreach (var peer in ZNet.instance.GetPeers())
                if (peer != null && peer.m_uid != 0 && !peer.m_characterID.IsNone())
                    list.Add(new KeyValuePair<long, Vector3>(peer.m_uid, peer.m_refPos));
            return list;
        }

        private static bool Busy(Player p)
        {
            // Null counts as busy, so callers can dereference p after this returns false.
            return p == null || p.IsDead() || p.InIntro() || p.IsTeleporting()
                || DungeonSystem.ActiveRun != null || _invasionActive;
        }

        // ---------- MVP errante (spawn calmo) ----------
        private void TrySpawnWandering()
        {
            Player p = Player.m_localPlayer;
            if (Busy(p) || WorldGenerator.instance == null) return;
            // A roaming MVP never spawns while the player stands inside a player base.
            if (EffectArea.IsPointInsideArea(p.transform.position, EffectArea.Type.PlayerBase) != null) return;
            var def = WorldContent.WanderingFor(WorldGenerator.instance.GetBiome(p.transform.position));
            if (def == null) return;
            GameObject prefab = ZNetScene.instance.GetPrefab(def.Prefab);
            if (prefab == null) return;

            Vector3 pos = Vector3.zero; bool found = false;
            float waterY = ZoneSystem.instance.m_waterLevel;
            // Up to 12 random directions at 35–55 m from the player; a point is accepted only with
            // ground at least 0.5 m above water.
            for (int i = 0; i < 12 && !found; i++)
            {
                Vector2 dir = Random.insideUnitCircle.normalized;
                Vector3 c = p.transform.position + new Vector3(dir.x, 0, dir.y) * Random.Range(35f, 55f);
                float gy;
                if (ZoneSystem.instance.GetGroundHeight(c, out gy) && gy >= waterY + 0.5f)
                { pos = new Vector3(c.x, gy + 0.5f, c.z); found = true; }
            }
            // If all attempts land in water or fail, nothing spawns and the server's busy window
            // simply runs out.
            if (!found) return;

            GameObject go = Object.Instantiate(prefab, pos, Quaternion.identity);
            Character ch = go.GetComponent<Character>();
            if (ch == null) { ZNetScene.instance.Destroy(go); return; }
            // Level is star count + 1, so a 2-star definition spawns at level 3.
            ch.SetLevel(def.Stars + 1);
            float extra = EnemyScaling.MvpExtra(pos);
            MonsterMods.Tag(ch, 5f * extra, 1.4f, 12f, def.Title, "wmvp", 1.35f);
            var zdo = MonsterMods.Zdo(ch);
            // Stores the definition's dungeon id on the ZDO under ro_mvpcard for later lookup by
            // that key.
            if (zdo != null) zdo.Set("ro_mvpcard", def.DungeonId);

            // Random.Range on ints excludes the upper bound, so the suffix is 1000–9998.
            string id = def.Title + "_" + Random.Range(1000, 9999);
            string biome = RoPanel.BiomeName(def.Biome);
            // State 0 announces the spawn; info is "id|title|biome", split by OnWanderingState.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, WStateRpc, pos, id + "|" + def.Title + "|" + biome, 0);

            StartCoroutine(TrackWandering(ch, zdo, id, def.Title));
        }

        private IEnumerator TrackWandering(Character ch, ZDO zdo, string id, string title)
        {
            float until = Time.time + RoConfig.WanderingMvpDurationMinutes.Value * 60f;
            while (true)
            {
                // Reports every 3 s, well inside the 30 s pin lifetime set in SetPin.
                yield return new WaitForSeconds(3f);
                // On death the loop exits silently (the dead object and its ZDO are already gone);
                // state 2 comes from WanderingDefeated.
                if (ch != null ? ch.IsDead() : zdo != null && !zdo.IsValid()) break;
                // Reached when the object vanished while its ZDO is still valid, or when the
                // duration expired.
                if (ch == null || Time.time > until)
                {
                    if (ch != null && !ch.IsDead()) ZNetScene.instance.Destroy(ch.gameObject);
                    else if (zdo != null && zdo.IsValid() && zdo.IsOwner()) ZDOMan.instance.DestroyZDO(zdo);
                    // State 3 is "left"; it removes pins without the defeat banner.
                    ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, WStateRpc, Vector3.zero, id + "|" + title + "|", 3);
                    break;
                }
                // State 1 moves the pin to the MVP's current position.
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, WStateRpc, ch.transform.position, id + "|" + title + "|", 1);
            }
        }

        public static void WanderingDefeated(Character c, string title)
        {
            if (ZRoutedRpc.instance == null) return;
            // Defeat is sent with an empty id, so receivers match pins by title instead.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, WStateRpc, c.transform.position, "|" + title + "|", 2);
        }

        private static void OnWanderingState(long sender, Vector3 pos, string info, int state)
        {
            string[] parts = info.Split('|');
            // Missing fields default, so a short or empty info string still yields a title
            // ("MVP").
            string id = parts.Length > 0 ? parts[0] : "", title = parts.Length > 1 ? parts[1] : "MVP",
                biome = parts.Length > 2 ? parts[2] : "";
            if (state == 0)
            {
                RoPlayer.Center($"<color=#ff6040>MVP errante: {title} surgiu em {biome}!</color>");
                if (Chat.instance != null)
                    RoPlayer.Notify($"<color=#ff6040>{title} surgiu em {biome} (marcado no mapa)</color>");
                SetPin(id, title, pos);
            }
            else if (state == 1) SetPin(id, title, pos);
            else
            {
                // Any state other than 0 or 1 clears pins; only 2 shows the defeat banner, and
                // everything else shows the "left" note.
                if (state == 2) RoPlayer.Center($"<color=#ffd700>{title} foi derrotado!</color>");
                else RoPlayer.Notify($"{title} foi embora.");
                var remove = new List<string>();
                // Matches by id or by title, so a title-only defeat message also removes the pin.
                foreach (var kv in Pins) if (kv.Key == id || kv.Value.Title == title) remove.Add(kv.Key);
                foreach (string r in remove)
                {
                    if (Minimap.instance != null && Pins[r].Pin != null) Minimap.instance.RemovePin(Pins[r].Pin);
                    Pins.Remove(r);
                }
            }
        }

        // pins são identificados pelo id do spawn (title_random)
        class WanderingPin { public Minimap.PinData Pin; public string Title; public float Until; }
        /// <summary>
        /// Keyed by the spawn id; entries expire through UpdateWanderingPins unless refreshed.
        /// </summary>
        static readonly Dictionary<string, WanderingPin> Pins = new Dictionary<string, WanderingPin>();

        private static void SetPin(string id, string title, Vector3 pos)
        {
            if (Minimap.instance == null || string.IsNullOrEmpty(id)) return;
            WanderingPin w;
            // An existing pin is removed and re-added at the new position, keeping the same entry
            // and title.
            if (Pins.TryGetValue(id, out w) && w.Pin != null)
                Minimap.instance.RemovePin(w.Pin);
            else w = new WanderingPin { Title = title };
            w.Pin = Minimap.instance.AddPin(pos, Minimap.PinType.Boss, "MVP: " + title, false, false);
            w.Until = Time.time + 30f; // atualiza a cada ~3s; some se paramos de receber
            Pins[id] = w;
        }

        private static void UpdateWanderingPins()
        {
            if (Pins.Count == 0) return;
            var remove = new List<string>();
            // Entries are collected first and removed after, since the dictionary cannot change
            // while it is enumerated.
            foreach (var kv in Pins) if (Time.time > kv.Value.Until) remove.Add(kv.Key);
            foreach (string r in remove)
            {
                if (Minimap.instance != null && Pins[r].Pin != null) Minimap.instance.RemovePin(Pins[r].Pin);
                Pins.Remove(r);
            }
        }

        // ---------- invasão noturna ----------
        public static bool InvasionActive { get { return _invasionActive; } }

        private void TryStartInvasion()
        {
            Player p = Player.m_localPlayer;
            if (Busy(p)) return;
            // Unlike the roaming MVP, an invasion requires the player to be inside a player base.
            if (EffectArea.IsPointInsideArea(p.transform.position, EffectArea.Type.PlayerBase) == null) return;
            StartCoroutine(Invasion(p.transform.position));
        }

        /// <summary>Dispara uma invasão agora (log/debug).</summary>
        public void ForceInvasion()
        {
            Player p = Player.m_localPlayer;
            // Skips the Busy and base checks but still refuses a second concurrent invasion.
            if (p != null && !_invasionActive) StartCoroutine(Invasion(p.transform.position));
        }

        /// <summary>Dispara o MVP errante agora (log/debug).</summary>
        public void ForceWandering() { TrySpawnWandering(); }

        private IEnumerator Invasion(Vector3 basePos)
        {
            _invasionActive = true;
            int tier = WorldContent.WorldTier();
            string[] pool = WorldContent.InvasionPool();
            // Announcements reach players within 80 m of the base position captured at start.
            Message(basePos, 80f, "<color=#ff6060>Invasão! Mortos-vivos atacam a base!</color>");
            var spawned = new List<Character>();
            bool lost = false;
            for (int wave = 1; wave <= 3 && !lost; wave++)
            {
                DungeonSystem.RunStatus = $"Invasão: onda {wave}/3";
                // número de zumbis escala com os jogadores na base
                int pn = EnemyScaling.PlayersNear(basePos);
                // Wave size grows with tier, nearby players and wave number; tier 4, 2 players,
                // wave 3 gives 3 + 2 + 2 + 2 = 9.
                int count = 3 + tier / 2 + 2 * (pn - 1) + (wave - 1);
                for (int i = 0; i < count; i++)
                {
                    Character c = DungeonSystem.Spawn(pool[Random.Range(0, pool.Length)], basePos,
                        wave >= 3 ? 2 : 1, 28f, 38f);
                    // Only spawned characters are tracked; a null spawn still costs its 0.3 s
                    // delay.
                    if (c != null) { MonsterMods.Tag(c, 1f, 1f, 1.2f, null, "inv", 0f); spawned.Add(c); }
                    yield return new WaitForSeconds(0.3f);
                }
                float t = 150f;
                while (t > 0f) // onda tem 150s; se sobrar zumbi, termina assim mesmo
                {
                    // Dead or destroyed invaders are pruned every second; an empty list ends the
                    // wave early as cleared.
                    spawned.RemoveAll(c => c == null || c.IsDead());
                    if (spawned.Count == 0) break;
                    Player player = Player.m_localPlayer;
                    if (player == null || player.IsDead()
                        || Vector3.Distance(player.transform.position, basePos) > 120f) { lost = true; break; }
                    t--;
                    yield return new WaitForSeconds(1f);
                }
                // t only reaches 0 after the full 150 s with invaders left, which also counts as
                // lost.
                if (t <= 0f) lost = true;
                if (!lost && wave < 3)
                {
                    Message(basePos, 80f, $"<color=#ffcc66>Onda {wave} repelida. Mais virão...</color>");
                    // A 12 s pause between waves; none after the final wave.
                    yield return new WaitForSeconds(12f);
                }
            }
            // Cleared on both outcomes so the status line does not linger.
            DungeonSystem.RunStatus = "";
            if (!lost)
            {
                Message(basePos, 80f, "<color=#ffd700>Invasão repelida! A base está segura.</color>");
                Journal.CountNear(basePos, 90f, "inv");
                Player pl = Player.m_localPlayer;
                Vector3 drop = pl != null ? pl.transform.position : basePos;
                // Rewards scale with tier: tier 4 gives 160 coins and 1 + 4/3 = 2 ore rolls, each
                // a coin flip between the two items.
                Rewards.Spawn("Coins", 40 * tier, drop);
                for (int i = 0; i < 1 + tier / 3; i++)
                    Rewards.Spawn(Random.value < 0.5f ? "RO_Oridecon" : "RO_Elunium", 1, drop);
                if (Random.value < 0.3f) Rewards.Spawn("RO_BlueGem", 1, drop);
            }
            else
            {
                Message(basePos, 80f, "Os invasores recuaram com a chegada do dia.");
                foreach (Character c in spawned)
                    if (c != null && !c.IsDead())
                    {
                        MonsterAI ai = c.GetComponent<MonsterAI>();
                        // On loss, survivors are left in the world but stop hunting players.
                        if (ai != null) ai.SetHuntPlayer(false);
                    }
            }
            // Reset only at coroutine end, so this stays true if the coroutine is interrupted.
            _invasionActive = false;
        }
    }
}
