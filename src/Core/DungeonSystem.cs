/*
 * Places dungeon gates in the generated world, pins them on the minimap and runs each dungeon
 * encounter as a coroutine on the local client, using routed RPCs to share run starts, records,
 * mazes and sky instances with nearby players. Update runs once a second: it computes gate spots
 * once per world, spawns or removes local gate copies by distance, refreshes pins and keeps the
 * player inside an instance or the hall. TryStart checks CanStart, sets the static ActiveRun,
 * broadcasts the cooldown RPC and starts one Run* coroutine inside Guarded, which resets the run
 * state when it ends or throws. Each Run* shares a one-element failed flag with WaitClear, WaitMvp
 * or WaitRoom, then calls GiveRewards and SendRecord, whose handler keeps unlock levels and
 * records in the local player's custom data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
    public class DungeonSystem : MonoBehaviour
    {
        /// <summary>
        /// Routed RPC names. Each is registered in a Game.Start postfix and invoked with target 0L,
        /// which broadcasts to every peer, so the sender's own handler runs as well.
        /// </summary>
        public const string CooldownRpc = "RO_DungeonStart";
        public const string RecordRpc = "RO_DgRecord";
        public const string MazeRpc = "RO_Maze";
        /// <summary>
        /// Highest unlockable dungeon level; OnRecord never stores a higher unlock and Unlocked
        /// clamps to it. RunTower also uses it as the first floor that can drop a class piece.
        /// </summary>
        public const int MaxLevel = 20;
        private const string InstanceRpc = "RO_Instance";
        /// <summary>
        /// Height in metres above the ground at the gate where RunInstance builds its three rooms.
        /// </summary>
        public const float InstanceHeight = 320f;
        /// <summary>
        /// RoomSize is the side of each square instance floor. RoomGap is the distance between room
        /// centres, so two neighbouring rooms leave a 34 − 22 = 12 m stretch that the bridge spans.
        /// </summary>
        private const float RoomSize = 22f;
        private const float RoomGap = 34f;
        /// <summary>
        /// Custom-data key holding the "x|y|z" point that GoReturn teleports back to; written by
        /// SaveReturn and removed when used.
        /// </summary>
        public const string ReturnKey = "ro_return";
        /// <summary>
        /// Set in Awake; the static helpers reach the per-world gate positions through it and treat
        /// null as "no positions".
        /// </summary>
        public static DungeonSystem Instance;

        /// <summary>
        /// Gate position per dungeon Id, filled by ComputePositions; a dungeon with no suitable
        /// spot has no entry and gets no gate, pin or hall portal.
        /// </summary>
        private readonly Dictionary<string, Vector3> _positions = new Dictionary<string, Vector3>();
        /// <summary>
        /// Live local gate objects keyed by dungeon Id for the main gate and by RiftKey for the
        /// rift gate, so both can exist and be removed separately.
        /// </summary>
        private readonly Dictionary<string, GameObject> _gates = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, Minimap.PinData> _pins = new Dictionary<string, Minimap.PinData>();
        /// <summary>
        /// Pin text last used for each dungeon, so UpdatePins replaces a pin only when its label
        /// changes.
        /// </summary>
        private readonly Dictionary<string, string> _pinNames = new Dictionary<string, string>();
        /// <summary>
        /// Cleared by ClearWorldState, so leaving to the menu and loading another world recomputes
        /// positions for the new seed.
        /// </summary>
        private bool _positionsReady;
        /// <summary>
        /// Counts down each frame; the body of Update runs only when it reaches zero, that is about
        /// once a second.
        /// </summary>
        private float _timer;

        /// <summary>
        /// Non-null while a run coroutine is going; CanStart refuses a second run while it is set,
        /// and Guarded clears it when the run ends.
        /// </summary>
        public static DungeonDef ActiveRun;
        /// <summary>
        /// Status line rewritten about once a second by the waiting loops and emptied by Guarded.
        /// </summary>
        public static string RunStatus = "";
        /// <summary>
        /// Level picked with CycleLevel per dungeon Id. It is static and not saved, so it resets
        /// when the game restarts and SelectedLevel then falls back to the highest unlocked level.
        /// </summary>
        private static readonly Dictionary<string, int> Selected = new Dictionary<string, int>();
        /// <summary>
        /// Per-Id cooldown minutes parsed from the config string; _cdSrc keeps the string last
        /// parsed so the table is rebuilt only when the config value changes.
        /// </summary>
        private static readonly Dictionary<string, float> CdTable = new Dictionary<string, float>();
        private static string _cdSrc;
        /// <summary>
        /// Seconds counted by Lost and InstanceLost while the local player is away but others
        /// remain; reset to zero whenever the local player is back in range and at the start of
        /// each run.
        /// </summary>
        private static float _graceUsed;
        /// <summary>
        /// Origin and forward direction of the current instance, written by BuildInstance and read
        /// by RoomCenter, so both must be set before any room position is used.
        /// </summary>
        private static Vector3 _instOrigin;
        private static Vector3 _instFwd;
        /// <summary>
        /// True from BuildInstance until ClearInstance; the "2" instance RPC and CloseLater do
        /// nothing unless it is set.
        /// </summary>
        private static bool _inInstance;
        private static Material _stoneMat;
        /// <summary>
        /// Index 0–2 of the instance room the run has reached; InstanceSafety and WaitRoom teleport
        /// fallen players and monsters back to this room.
        /// </summary>
        private static int _currentRoom;
        /// <summary>
        /// Objects owned by the instance and by the hall; ClearInstance and ClearHall destroy
        /// everything in their list, so each new piece must be added to the matching list.
        /// </summary>
        private static readonly List<GameObject> InstanceParts = new List<GameObject>();
        private static readonly List<GameObject> HallParts = new List<GameObject>();

        private void Awake() { Instance = this; }

        /// <summary>
        /// Registers the start, record and maze RPC handlers every time Game.Start runs, so they
        /// exist again after returning to the menu and loading a world.
        /// </summary>
        [HarmonyPatch(typeof(Game), "Start")]
        private static class GameStartPatch
        {
            private static void Postfix() { RegisterRpc(); }
        }

        private void Update()
        {
            // Throttles the checks below to one pass per second, which also sets the pace for the
            // distance and pin checks.
            _timer -= Time.deltaTime;
            if (_timer > 0f) return;
            _timer = 1f;

            Player local = Player.m_localPlayer;
            // Any missing world singleton means the world is not ready, so nothing below runs this
            // tick.
            bool loading = local == null || WorldGenerator.instance == null || ZoneSystem.instance == null
                           || ZNetScene.instance == null;
            if (loading)
            {
                // Only the absence of the local player wipes gates, pins and positions; a missing
                // generator or scene with a player present just waits.
                if (local == null) ClearWorldState();
                return;
            }
            // Gate spots depend only on the world generator, so they are searched once and kept
            // until ClearWorldState.
            if (!_positionsReady) ComputePositions();
            UpdateGates(local);
            UpdatePins();
            InstanceSafety(local);
        }

        /// <summary>
        /// Removes everything tied to the current world: local gate objects, minimap pins, computed
        /// positions and any maze, and marks positions as needing a new search.
        /// </summary>
        private void ClearWorldState()
        {
            foreach (GameObject g in _gates.Values) if (g != null) Destroy(g);
            _gates.Clear();
            if (Minimap.instance != null) foreach (Minimap.PinData pin in _pins.Values) if (pin != null) Minimap.instance.RemovePin(pin);
            _pins.Clear();
            _pinNames.Clear();
            _positions.Clear();
            _positionsReady = false;
            Maze.Clear();
        }

        /// <summary>
        /// Returns Vector3.zero for a dungeon without a spot, so callers such as GateTravelPoint
        /// then work from the world origin.
        /// </summary>
        public Vector3 PositionOf(DungeonDef d)
        {
            Vector3 v;
            return _positions.TryGetValue(d.Id, out v) ? v : Vector3.zero;
        }

        public bool HasPosition(DungeonDef d) { return _positions.ContainsKey(d.Id); }

        /// <summary>
        /// Tries each dungeon twice: first strictly (at least 3 m above water, height differences
        /// up to 3 m, 120 m from other gates), then relaxed (water level lowered by 2 m, 6 m slope,
        /// 60 m spacing). Dungeons earlier in Dungeons.All claim spots first, and later ones must
        /// keep their spacing from them, so reordering that list moves gates.
        /// </summary>
        private void ComputePositions()
        {
            _positions.Clear();
            float water = ZoneSystem.instance.m_waterLevel;
            foreach (DungeonDef d in Dungeons.All)
            {
                Vector3 pos;
                if (FindSpot(d, water, out pos, 3f, 120f)) { _positions[d.Id] = pos; continue; }
                if (FindSpot(d, water - 2f, out pos, 6f, 60f)) { _positions[d.Id] = pos; continue; }
                // A dungeon still without a spot is only logged; it simply has no entry in
                // _positions.
                Plugin.Log.LogWarning("Masmorra sem local no mapa: " + d.Name);
            }
            _positionsReady = true;
            Plugin.Log.LogInfo("Masmorras posicionadas: " + _positions.Count + "/" + Dungeons.All.Count);
        }

        /// <summary>
        /// Searches rings around the world origin, from 250 m for tier 1 or 400 m for other tiers,
        /// out to 10 km in 150 m steps, and returns the first point that passes the biome, height,
        /// flatness and spacing tests.
        /// </summary>
        private bool FindSpot(DungeonDef d, float water, out Vector3 result, float slope, float spacing)
        {
            WorldGenerator wg = WorldGenerator.instance;
            float minR = d.Tier == 1 ? 250f : 400f;
            for (float r = minR; r < 10000f; r += 150f)
            {
                // About one sample per 150 m of ring, at least 8. For r = 250: 2π·250/150 ≈ 10.5,
                // so 11 samples; for r = 400 it gives 17.
                int samples = Mathf.Max(8, Mathf.CeilToInt(2f * Mathf.PI * r / 150f));
                for (int i = 0; i < samples; i++)
                {
                    // Gives the offsets 0, −1, +1, −2, +2, … so samples fan out on both sides of
                    // SearchAngle and the point closest to the preferred bearing wins on each
                    // ring.
                    int dir = (i % 2 == 0 ? 1 : -1) * ((i + 1) / 2);
                    float a = (d.SearchAngle + dir * 360f / samples) * Mathf.Deg2Rad;
                    float x = Mathf.Cos(a) * r, z = Mathf.Sin(a) * r;
                    // The centre must lie in the dungeon's biome.
                    if (wg.GetBiome(new Vector3(x, 0f, z)) != d.Biome) continue;
                    float y = wg.GetHeight(x, z);
                    // The ground must be at least 3 m above the water value passed in; the relaxed
                    // pass lowers that value by 2 m, so it only needs 1 m above the real water
                    // level.
                    if (y < water + 3f) continue;
                    // Samples the ground 6 m away on four sides; if any of them differs from the
                    // centre by more than the slope limit, the point is too steep for a gate and
                    // its arena.
                    float yx = wg.GetHeight(x + 6f, z), yxm = wg.GetHeight(x - 6f, z);
                    float yz = wg.GetHeight(x, z + 6f), yzm = wg.GetHeight(x, z - 6f);
                    if (Mathf.Abs(yx - y) > slope || Mathf.Abs(yxm - y) > slope || Mathf.Abs(yz - y) > slope || Mathf.Abs(yzm - y) > slope) continue;
                    // Points 25 m east and west must share the biome, which keeps gates off biome
                    // borders along the x axis.
                    if (wg.GetBiome(new Vector3(x + 25f, 0f, z)) != d.Biome || wg.GetBiome(new Vector3(x - 25f, 0f, z)) != d.Biome) continue;
                    bool tooClose = false;
                    // Horizontal distance to every gate already placed must reach the spacing
                    // limit.
                    foreach (KeyValuePair<string, Vector3> kv in _positions)
                        if (Vector2.Distance(new Vector2(kv.Value.x, kv.Value.z), new Vector2(x, z)) < spacing) { tooClose = true; break; }
                    if (tooClose) continue;
                    // Keeps the generator height; UpdateGate asks the loaded zone for the real
                    // ground height when it builds the gate.
                    result = new Vector3(x, y, z);
                    return true;
                }
            }
            result = Vector3.zero;
            return false;
        }

        private static string RiftKey(DungeonDef d) { return "rift_" + d.Id; }

        /// <summary>
        /// The rift gate stands 14 m to the gate's right, turned by the same yaw as the main gate.
        /// </summary>
        private static Vector3 RiftOffset(DungeonDef d) { return Quaternion.Euler(0f, d.SearchAngle, 0f) * Vector3.right * 14f; }

        /// <summary>
        /// Each placed dungeon gets its main gate; only Normal dungeons also get the rift gate next
        /// to it.
        /// </summary>
        private void UpdateGates(Player p)
        {
            foreach (DungeonDef d in Dungeons.All)
            {
                Vector3 pos;
                if (!_positions.TryGetValue(d.Id, out pos)) continue;
                UpdateGate(p, d, d.Id, pos, false);
                if (d.Kind == RagnarokValheim.Data.DungeonKind.Normal) UpdateGate(p, d, RiftKey(d), pos + RiftOffset(d), true);
            }
        }

        /// <summary>
        /// Spawns a local gate copy within 150 m (horizontal) and destroys it beyond 250 m. The gap
        /// between the two distances keeps a player near the edge from seeing the gate flicker.
        /// </summary>
        private void UpdateGate(Player p, DungeonDef d, string key, Vector3 pos, bool rift)
        {
            float dist = Vector2.Distance(new Vector2(p.transform.position.x, p.transform.position.z), new Vector2(pos.x, pos.z));
            GameObject existing;
            _gates.TryGetValue(key, out existing);

            // Only main gates count for discovery; the flag is written once into custom data, then
            // Discovered, the hall and travel use it.
            if (dist < 150f && !rift && !p.m_customData.ContainsKey("ro_dgseen_" + d.Id))
            { p.m_customData["ro_dgseen_" + d.Id] = "1"; RoPlayer.Notify("<color=#ffcc66>Portal descoberto: " + d.Name + " (já dá para viajar até ele pela Kafra)</color>"); }
            // Waits until the zone is loaded so ground height is real; if the query still fails,
            // the generator height from FindSpot is used.
            if (dist < 150f && existing == null && ZoneSystem.instance.IsZoneLoaded(pos))
            {
                float y; if (!ZoneSystem.instance.GetGroundHeight(pos, out y)) y = pos.y;
                _gates[key] = CreateGate(d, new Vector3(pos.x, y, pos.z), rift);
            }
            else if (dist > 250f && existing != null)
            {
                Destroy(existing);
                _gates.Remove(key);
            }
        }

        /// <summary>
        /// Builds a local copy of a prefab. The ZNetView init flag is raised so no networked object
        /// is made, and the finally clause lowers it again even if Instantiate throws, otherwise
        /// later instantiations would skip network init too. Returns null when the prefab is
        /// unknown, which callers use to try the next prefab.
        /// </summary>
        public static GameObject LocalCopy(string prefabName, Vector3 pos, Quaternion rot)
        {
            GameObject src = ZNetScene.instance.GetPrefab(prefabName);
            if (src == null) return null;
            GameObject go;
            ZNetView.m_forceDisableInit = true;
            try { go = UnityEngine.Object.Instantiate(src, pos, rot); }
            finally { ZNetView.m_forceDisableInit = false; }
            // Strips network, building, damage, teleport, interaction and fire behaviour, and all
            // rigidbodies, so the copy is only scenery that nothing can use. DestroyImmediate
            // removes them at once rather than at the end of the frame.
            foreach (MonoBehaviour m in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (m == null) continue;
                if (m is ZNetView || m is Piece || m is WearNTear || m is TeleportWorld ||
                    m is Interactable || m is Hoverable || m is Fireplace)
                    DestroyImmediate(m);
            }
            foreach (Rigidbody rb in go.GetComponentsInChildren<Rigidbody>(true)) DestroyImmediate(rb);
            return go;
        }

        /// <summary>
        /// Rift gates prefer the wooden portal and normal gates the stone one, each falling back to
        /// the other; if neither prefab exists, a 3×1×3 cylinder raised 1 m stands in.
        /// </summary>
        private static GameObject CreateGate(DungeonDef d, Vector3 pos, bool rift)
        {
            Quaternion rot = Quaternion.Euler(0f, d.SearchAngle, 0f);
            GameObject go = null;
            foreach (string prefab in rift ? new[] { "portal_wood", "portal_stone" } : new[] { "portal_stone", "portal_wood" })
            { go = LocalCopy(prefab, pos, rot); if (go != null) break; }
            if (go == null)
            {
                go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                go.transform.position = pos + Vector3.up;
                go.transform.localScale = new Vector3(3f, 1f, 3f);
            }
            go.name = "RO_DungeonGate_" + d.Id + (rift ? "_rift" : "");
            // Rift gates glow purple and Ice, Tower and Raid gates orange, gold and red;
            // Color.clear marks every other kind, which gets no light.
            Color tint = rift ? new Color(0.7f, 0.3f, 1f)
                : d.Kind == RagnarokValheim.Data.DungeonKind.Ice ? new Color(1f, 0.6f, 0.2f)
                : d.Kind == RagnarokValheim.Data.DungeonKind.Tower ? new Color(1f, 0.85f, 0.4f)
                : d.Kind == RagnarokValheim.Data.DungeonKind.Raid ? new Color(1f, 0.2f, 0.1f)
                : Color.clear;
            if (tint != Color.clear)
            {
                GameObject lightGo = new GameObject("RO_GateLight");
                lightGo.transform.SetParent(go.transform, false);
                lightGo.transform.localPosition = Vector3.up * 2.5f;
                Light light = lightGo.AddComponent<Light>();
                light.type = LightType.Point; light.color = tint;
                light.range = d.Kind == RagnarokValheim.Data.DungeonKind.Ice ? 9f : 7f;
                light.intensity = 2.5f; light.shadows = LightShadows.None;
            }
            // Ice main gates get a fire pit 3.5 m in front, the same offset FirePos returns, so
            // the Hazard frost check treats this spot as the warm area. The fire children are
            // switched on by hand because LocalCopy removed the Fireplace component.
            if (d.Kind == RagnarokValheim.Data.DungeonKind.Ice && !rift)
            {
                GameObject fire = LocalCopy("fire_pit", pos + rot * new Vector3(0f, 0f, 3.5f), rot);
                if (fire != null)
                {
                    fire.transform.SetParent(go.transform, true);
                    foreach (Transform t in fire.GetComponentsInChildren<Transform>(true))
                        if (t.name == "_enabled" || t.name == "_enabled_high") t.gameObject.SetActive(true);
                }
            }
            // Only main gates get the ring of torches and pillars; rift gates stand alone.
            if (!rift) BuildArena(d, go.transform, pos);
            // The marker component carries the dungeon definition and the rift flag on the gate
            // object.
            RoDungeonGate marker = go.AddComponent<RoDungeonGate>();
            marker.Def = d; marker.Rift = rift;
            return go;
        }

        /// <summary>
        /// Places 8 pieces on a 16 m circle around the gate, 45° apart and starting 22.5° past the
        /// gate's yaw. Even slots get a biome-specific light from the fuel list (first prefab that
        /// exists); odd slots get the first existing pillar prefab. Slots whose prefabs are all
        /// missing stay empty.
        /// </summary>
        private static void BuildArena(DungeonDef d, Transform parent, Vector3 center)
        {
            string[] fuels;
            switch (d.Biome)
            {
                case Heightmap.Biome.Swamp: fuels = new[] { "piece_groundtorch_green", "piece_groundtorch" }; break;
                case Heightmap.Biome.Mountain: fuels = new[] { "piece_groundtorch_blue", "piece_groundtorch" }; break;
                case Heightmap.Biome.Plains: fuels = new[] { "piece_brazierfloor01", "piece_groundtorch" }; break;
                case Heightmap.Biome.AshLands: fuels = new[] { "piece_brazierfloor02", "piece_brazierfloor01", "piece_groundtorch" }; break;
                case Heightmap.Biome.Mistlands: fuels = new[] { "piece_groundtorch_mist", "piece_groundtorch" }; break;
                default: fuels = new[] { "piece_groundtorch_wood", "piece_groundtorch" }; break;
            }
            for (int i = 0; i < 8; i++)
            {
                float a = (d.SearchAngle + 22.5f + i * 45f) * Mathf.Deg2Rad;
                Vector3 pos = center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 16f;
                float gy; if (ZoneSystem.instance.GetGroundHeight(pos, out gy)) pos.y = gy;
                GameObject piece = null;
                if (i % 2 == 0) { foreach (string fuel in fuels) { piece = LocalCopy(fuel, pos, Quaternion.identity); if (piece != null) break; } }
                else foreach (string pilar in new[] { "stone_pillar", "wood_pole2", "woodiron_pole" })
                { piece = LocalCopy(pilar, pos, Quaternion.identity); if (piece != null) break; }
                if (piece == null) continue;
                // Torches have no collision so players can walk through them; pillars keep theirs.
                foreach (Collider col in piece.GetComponentsInChildren<Collider>(true)) col.enabled = i % 2 != 0;
                piece.transform.SetParent(parent, true);
                if (i % 2 == 0)
                {
                    // Switches on every child whose name begins with "_enabled", which shows the
                    // flame of a torch that has no Fireplace component left.
                    foreach (Transform t in piece.GetComponentsInChildren<Transform>(true))
                        if (t.name.StartsWith("_enabled")) t.gameObject.SetActive(true);
                    GameObject lightGo = new GameObject("light");
                    lightGo.transform.SetParent(piece.transform, false);
                    lightGo.transform.localPosition = Vector3.up * 1.6f;
                    Light light = lightGo.AddComponent<Light>();
                    light.type = LightType.Point; light.range = 6f; light.intensity = 1.4f; light.shadows = LightShadows.None;
                    // Swamp light is green, Mountain blue, all other biomes warm orange.
                    light.color = d.Biome == Heightmap.Biome.Swamp ? new Color(0.5f, 1f, 0.4f)
                        : d.Biome == Heightmap.Biome.Mountain ? new Color(0.5f, 0.75f, 1f) : new Color(1f, 0.65f, 0.3f);
                }
            }
        }

        /// <summary>
        /// Must match the fire pit offset in CreateGate (3.5 m forward along the gate yaw), since
        /// the Ice hazard measures distance from this point.
        /// </summary>
        private static Vector3 FirePos(DungeonDef d, Vector3 gate)
        {
            return gate + Quaternion.Euler(0f, d.SearchAngle, 0f) * new Vector3(0f, 0f, 3.5f);
        }

        /// <summary>
        /// Adds a boss pin for each placed dungeon and replaces it when its label changes, so lock,
        /// cooldown and checkpoint text stays current to within a second.
        /// </summary>
        private void UpdatePins()
        {
            if (Minimap.instance == null) return;
            foreach (DungeonDef d in Dungeons.All)
            {
                Vector3 pos;
                if (!_positions.TryGetValue(d.Id, out pos)) continue;
                string name = PinName(d);
                string existing;
                // Skips dungeons whose pin exists with the same text; a new text or a lost pin
                // falls through to removal and re-adding.
                if (_pinNames.TryGetValue(d.Id, out existing) && existing == name && _pins.ContainsKey(d.Id)) continue;
                Minimap.PinData old;
                if (_pins.TryGetValue(d.Id, out old) && old != null) Minimap.instance.RemovePin(old);
                _pins[d.Id] = Minimap.instance.AddPin(pos, Minimap.PinType.Boss, name, false, false, 0L, default(Splatform.PlatformUserID));
                _pinNames[d.Id] = name;
            }
        }

        /// <summary>
        /// Tower pins show the checkpoint floor. Other pins show the recommended level, the
        /// unlocked level and a status: locked until the unlock key is owned, then "recarga" while
        /// a cooldown runs, otherwise available. Normal dungeons also mention the rift.
        /// </summary>
        private static string PinName(DungeonDef d)
        {
            if (d.Kind == RagnarokValheim.Data.DungeonKind.Tower)
                return d.Name + " — checkpoint andar " + TowerCheckpoint();
            string status = !Progression.HasKey(d.UnlockKey) ? "bloqueada: derrote " + d.UnlockBoss
                : CooldownLeft(d) > 0 ? "recarga" : "disponível";
            return d.Name + " (Nv " + ClassProgress.RecommendedLevel(d, 0) + "+, +" + Unlocked(d) + ")"
                + (d.Kind == RagnarokValheim.Data.DungeonKind.Normal ? " + Fenda do Tempo" : "") + " — " + status;
        }

        /// <summary>
        /// Separate keys give the main dungeon and its rift independent cooldowns.
        /// </summary>
        private static string CdKey(DungeonDef d, bool rift) { return (rift ? "ro_rf_" : "ro_dg_") + d.Id; }

        /// <summary>
        /// Uses network world time when ZNet exists, so stored cooldown ends stay comparable across
        /// sessions; Time.time is only a fallback without ZNet.
        /// </summary>
        public static double Now() { return ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : Time.time; }

        /// <summary>
        /// Reads a value from the local player's custom data, returning the default when there is
        /// no player or no such key.
        /// </summary>
        private static string Custom(string key, string def)
        {
            Player p = Player.m_localPlayer;
            string v; return p != null && p.m_customData.TryGetValue(key, out v) ? v : def;
        }

        private static void SetCustom(string key, string value) { Player p = Player.m_localPlayer; if (p != null) p.m_customData[key] = value; }

        /// <summary>
        /// Missing or non-numeric values read as 0, so an unset unlock level or checkpoint counts
        /// as zero.
        /// </summary>
        private static int CustomInt(string key) { int v; return int.TryParse(Custom(key, "0"), out v) ? v : 0; }

        public static double CooldownLeft(DungeonDef d) { return CooldownLeft(d, false); }

        /// <summary>
        /// Tower dungeons never report a cooldown. Otherwise the stored value is an absolute world
        /// time; the remaining seconds are that time minus Now, never below 0. Example: stored
        /// 1500, now 1200, gives 300 s, shown as "5:00". A missing or bad value means no cooldown.
        /// </summary>
        public static double CooldownLeft(DungeonDef d, bool rift)
        {
            if (d.Kind == RagnarokValheim.Data.DungeonKind.Tower) return 0;
            double until;
            return double.TryParse(Custom(CdKey(d, rift), ""), NumberStyles.Float, CultureInfo.InvariantCulture, out until) ? Math.Max(0, until - Now()) : 0;
        }

        /// <summary>
        /// Truncates to whole minutes and seconds: 125.7 s gives "2:05".
        /// </summary>
        public static string FormatTime(double s) { return ((int)(s / 60)) + ":" + ((int)(s % 60)).ToString("00"); }

        /// <summary>
        /// The config string is a comma list of "key=minutes"; parts without exactly one '=' or
        /// with a bad number are skipped, keys are trimmed and lowercased, negative values become
        /// 0. Example "abc=30, rift=10" maps abc to 30 and every rift to 10. Lookups use d.Id as
        /// is, so an entry applies only when it equals the lowercased key.
        /// </summary>
        public static float CooldownMinutes(DungeonDef d, bool rift)
        {
            if (d.Kind == RagnarokValheim.Data.DungeonKind.Tower && !rift) return 0f;
            string src = RoConfig.DungeonCooldowns.Value;
            if (src != _cdSrc)
            {
                _cdSrc = src;
                CdTable.Clear();
                foreach (string part in src.Split(','))
                {
                    string[] kv = part.Split('=');
                    float v;
                    if (kv.Length == 2 && float.TryParse(kv[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                        CdTable[kv[0].Trim().ToLowerInvariant()] = Mathf.Max(0f, v);
                }
            }
            float m;
            if (CdTable.TryGetValue(rift ? "rift" : d.Id, out m)) return m;
            // Without a table entry, Raid uses the raid cooldown and every other kind uses the
            // general dungeon cooldown.
            return d.Kind == RagnarokValheim.Data.DungeonKind.Raid ? RoConfig.RaidCooldownMinutes.Value : RoConfig.DungeonCooldownMinutes.Value;
        }

        /// <summary>
        /// Stores the absolute time when the cooldown ends; a zero-minute cooldown writes nothing,
        /// so that dungeon is always ready. Tower main runs are skipped.
        /// </summary>
        private static void SetCooldown(DungeonDef d, bool rift)
        {
            if (d.Kind == RagnarokValheim.Data.DungeonKind.Tower && !rift) return;
            float minutes = CooldownMinutes(d, rift);
            if (minutes <= 0f) return;
            // Example: Now 1000 s and 30 minutes give 1000 + 1800 = 2800.
            double until = Now() + minutes * 60.0;
            SetCustom(CdKey(d, rift), until.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Highest level cleared plus one, as written by OnRecord, clamped to 0..MaxLevel.
        /// </summary>
        public static int Unlocked(DungeonDef d) { return Mathf.Clamp(CustomInt("ro_dglv_" + d.Id), 0, MaxLevel); }

        /// <summary>
        /// With nothing chosen this session the highest unlocked level is used; an earlier choice
        /// is clamped in case the unlock has changed.
        /// </summary>
        public static int SelectedLevel(DungeonDef d)
        {
            int sel; int max = Unlocked(d);
            return Selected.TryGetValue(d.Id, out sel) ? Mathf.Clamp(sel, 0, max) : max;
        }

        /// <summary>
        /// Steps the choice down by one and wraps from 0 to the maximum. With 3 unlocked: 3 → 2 → 1
        /// → 0 → 3.
        /// </summary>
        public static void CycleLevel(DungeonDef d)
        {
            int max = Unlocked(d); int cur = SelectedLevel(d) - 1;
            if (cur < 0) cur = max;
            Selected[d.Id] = cur;
        }

        /// <summary>
        /// Dungeon records are "level|seconds|names"; rift records put the time first as
        /// "seconds|medal|names".
        /// </summary>
        public static string Record(DungeonDef d) { return Custom("ro_dgrec_" + d.Id, ""); }

        public static string RiftRecord(DungeonDef d) { return Custom("ro_rfrec_" + d.Id, ""); }

        public static int TowerCheckpoint() { return CustomInt("ro_twcp"); }

        public static int TowerBest() { return CustomInt("ro_twbest"); }

        public static string TowerRecord() { return Custom("ro_twrec", ""); }

        public static int TowerResume() { return CustomInt("ro_twresume"); }

        /// <summary>
        /// Parses the top-five tower list stored as "level^names" entries joined by '#'. Entries
        /// with no text before '^' or a non-numeric level are dropped, so an empty string gives an
        /// empty list.
        /// </summary>
        public static List<KeyValuePair<int, string>> TowerTop()
        {
            var l = new List<KeyValuePair<int, string>>();
            foreach (string pt in Custom("ro_twtop", "").Split('#'))
            {
                int i = pt.IndexOf('^'), lv;
                if (i > 0 && int.TryParse(pt.Substring(0, i), out lv)) l.Add(new KeyValuePair<int, string>(lv, pt.Substring(i + 1)));
            }
            return l;
        }

        /// <summary>
        /// Tower records are "floor|names" and only have their separator swapped. A dungeon record
        /// with three fields renders as "+level em m:ss — names"; shorter strings are returned
        /// unchanged.
        /// </summary>
        public static string DescribeRecord(DungeonDef d)
        {
            if (d.Kind == RagnarokValheim.Data.DungeonKind.Tower)
            {
                string tr = TowerRecord();
                return tr == "" ? "sem recorde" : "andar " + tr.Replace("|", " — ");
            }
            string rec = Record(d);
            if (rec == "") return "sem recorde";
            string[] p = rec.Split('|');
            if (p.Length < 3) return rec;
            return "+" + p[0] + " em " + FormatTime(double.Parse(p[1], CultureInfo.InvariantCulture)) + " — " + p[2];
        }

        /// <summary>
        /// Rift records keep the time in the first field and the medal in the second, so the fields
        /// are read in a different order than for dungeon records.
        /// </summary>
        public static string DescribeRiftRecord(DungeonDef d)
        {
            string rec = RiftRecord(d);
            if (rec == "") return "sem recorde";
            string[] p = rec.Split('|');
            if (p.Length < 3) return rec;
            return p[1] + " em " + FormatTime(double.Parse(p[0], CultureInfo.InvariantCulture)) + " — " + p[2];
        }

        public static void RegisterRpc()
        {
            // Payload is the dungeon Id with an optional "rift:" prefix, plus the gate position.
            ZRoutedRpc.instance.Register<string, Vector3>(CooldownRpc, (sender, id, pos) =>
            {
                // Strips the five-character "rift:" prefix to find the dungeon; an unknown Id is
                // ignored.
                bool rift = id.StartsWith("rift:");
                DungeonDef d = Dungeons.Get(rift ? id.Substring(5) : id);
                Player p = Player.m_localPlayer;
                if (d == null || p == null) return;
                // Only players within 40 m of the gate get the cooldown and the start banner, so
                // everyone starting together is locked out together and distant players are
                // unaffected.
                if (Vector3.Distance(p.transform.position, pos) > 40f) return;
                SetCooldown(d, rift);
                RoPlayer.Center("<color=#ffcc66>" + (rift ? "Fenda do Tempo: " : "") + d.Name + " começou!</color>");
            });
            ZRoutedRpc.instance.Register<Vector3, string>(RecordRpc, OnRecord);
            // Payload is "mode|angle|seed". Mode "0" removes the maze; any other mode builds a
            // Maze at the sent origin with the sent angle and seed. Fewer than three fields are
            // ignored.
            ZRoutedRpc.instance.Register<Vector3, string>(MazeRpc, (sender, origin, data) =>
            {
                string[] p = data.Split('|');
                if (p.Length < 3) return;
                if (p[0] == "0") { Maze.Clear(); return; }
                float angle = float.Parse(p[1], CultureInfo.InvariantCulture);
                int seed = int.Parse(p[2]);
                new Maze(origin, angle, seed).Build();
            });
        }

        /// <summary>
        /// Applies a run result sent by SendRecord to the local player's saved progress, but only
        /// for players within 90 m of the reported position. Fields are
        /// kind|id|level|seconds|names|medal; kinds are "dg" (dungeon or raid), "rf" (rift), "tw"
        /// (tower floor cleared) and "twst" (boss floor started).
        /// </summary>
        private static void OnRecord(long sender, Vector3 pos, string data)
        {
            Player p = Player.m_localPlayer;
            if (p == null || Vector3.Distance(p.transform.position, pos) > 90f) return;
            string[] f = data.Split('|');
            if (f.Length < 6) return;
            string kind = f[0], id = f[1], medal = f[5], names = f[4];
            int level = int.Parse(f[2]);
            float secs = float.Parse(f[3], CultureInfo.InvariantCulture);
            string t = secs.ToString("0", CultureInfo.InvariantCulture);

            if (kind == "twst") { ClassProgress.OnTowerFloorStart(level); }
            else if (kind == "tw") { ClassProgress.OnTowerFloorClear(level); }
            // Journal counters: each dungeon clear counts per Id and in the shared "dg" total,
            // rifts also add to the total, a gold rift counts separately, and a raid clear is
            // recognised by the Id "raid".
            if (kind == "dg") Journal.Add("dg:" + id, 1);
            if (kind == "dg" || kind == "rf") Journal.Add("dg", 1);
            if (kind == "rf" && medal == "Ouro") Journal.Add("riftgold", 1);
            if (kind == "dg" && id == "raid") Journal.Add("raid", 1);
            if (kind == "dg")
            {
                // Unlocks the next level after the one cleared: clearing +3 with 2 stored writes
                // 4. Clearing +20 writes min(20, 21) = 20, and a lower clear never lowers the
                // stored value.
                if (level + 1 > CustomInt("ro_dglv_" + id)) SetCustom("ro_dglv_" + id, Mathf.Min(MaxLevel, level + 1).ToString());
                string[] rec = Custom("ro_dgrec_" + id, "").Split('|');
                // A missing record leaves bestLv at −1 and bestT at the maximum, so any first
                // clear is a record. A higher level always wins; the same level needs a shorter
                // time.
                int bestLv = -1; float bestT = float.MaxValue;
                if (rec.Length >= 3) { int.TryParse(rec[0], out bestLv); float.TryParse(rec[1], NumberStyles.Float, CultureInfo.InvariantCulture, out bestT); }
                if (level > bestLv || (level == bestLv && secs < bestT))
                {
                    SetCustom("ro_dgrec_" + id, level + "|" + t + "|" + names);
                    RoPlayer.Notify("<color=#ffd700>Novo recorde do grupo: +" + level + " em " + FormatTime(secs) + "</color>");
                }
            }
            else if (kind == "rf")
            {
                // Rift records compare only time, whatever the medal.
                string[] rec = Custom("ro_rfrec_" + id, "").Split('|');
                float bestT = float.MaxValue;
                if (rec.Length >= 3) float.TryParse(rec[0], NumberStyles.Float, CultureInfo.InvariantCulture, out bestT);
                if (secs < bestT)
                {
                    SetCustom("ro_rfrec_" + id, t + "|" + medal + "|" + names);
                    RoPlayer.Notify("<color=#d0a0ff>Novo recorde da Fenda: " + FormatTime(secs) + " (" + medal + ")</color>");
                }
            }
            else if (kind == "tw")
            {
                // Checkpoints are multiples of 5 and only move up: clearing floor 17 gives 15, and
                // later clearing 13 keeps 15.
                int cp = level / 5 * 5;
                if (cp > CustomInt("ro_twcp")) { SetCustom("ro_twcp", cp.ToString()); RoPlayer.Notify("<color=#ffd700>Checkpoint da torre: andar " + cp + "</color>"); }
                if (level > CustomInt("ro_twbest")) { SetCustom("ro_twbest", level.ToString()); SetCustom("ro_twrec", level + "|" + names); }
                // Keeps one top-list entry per exact names string, raising its floor if this clear
                // is higher, then sorts by floor descending and keeps at most five entries.
                var top = TowerTop();
                bool dupe = false;
                for (int n = 0; n < top.Count; n++)
                    if (top[n].Value == names) { dupe = true; if (level > top[n].Key) top[n] = new KeyValuePair<int, string>(level, names); }
                if (!dupe) top.Add(new KeyValuePair<int, string>(level, names));
                top.Sort((a, b) => b.Key.CompareTo(a.Key));
                if (top.Count > 5) top.RemoveRange(5, top.Count - 5);
                var parts = new List<string>();
                foreach (KeyValuePair<int, string> e in top) parts.Add(e.Key + "^" + e.Value);
                SetCustom("ro_twtop", string.Join("#", parts.ToArray()));
            }
        }

        /// <summary>
        /// Sends the result to all peers with the time to one decimal; '|' in the group names
        /// becomes '/' so the receiver still splits into exactly six fields.
        /// </summary>
        private static void SendRecord(Vector3 pos, string kind, string id, int level, float secs, string names, string medal)
        {
            string data = kind + "|" + id + "|" + level + "|" + secs.ToString("0.0", CultureInfo.InvariantCulture) + "|" + names.Replace("|", "/") + "|" + medal;
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, RecordRpc, pos, data);
        }

        /// <summary>
        /// Names of players within 80 m of the position, joined by commas; falls back to the local
        /// player's name when the search finds none.
        /// </summary>
        private static string GroupNames(Vector3 pos)
        {
            List<Player> near = new List<Player>(); Player.GetPlayersInRange(pos, 80f, near);
            List<string> names = new List<string>();
            foreach (Player pl in near) if (pl != null) names.Add(pl.GetPlayerName());
            if (names.Count == 0 && Player.m_localPlayer != null) names.Add(Player.m_localPlayer.GetPlayerName());
            return string.Join(", ", names.ToArray());
        }

        /// <summary>
        /// Returns the first reason a run cannot start, checked in this order: missing unlock key,
        /// running cooldown, a run already active, an active invasion. Null means the run may
        /// start.
        /// </summary>
        public static string CanStart(DungeonDef d, bool rift)
        {
            if (!Progression.HasKey(d.UnlockKey)) return "Bloqueada: derrote " + d.UnlockBoss + ".";
            double left = CooldownLeft(d, rift);
            if (left > 0) return "Disponível em " + FormatTime(left) + ".";
            if (ActiveRun != null) return "Você já está em uma masmorra (" + ActiveRun.Name + ").";
            if (WorldEvents.InvasionActive) return "Defenda a base da invasão primeiro.";
            return null;
        }

        public static string CanStart(DungeonDef d) { return CanStart(d, false); }

        /// <summary>
        /// TryStart passes level 0 to the under-level warning for rifts and every kind except
        /// Normal. ActiveRun is set before the cooldown broadcast so a second click during the run
        /// is refused by CanStart. The rift flag is tested first, so a rift always runs RunRift
        /// whatever the dungeon's kind.
        /// </summary>
        public static bool TryStart(DungeonDef d, Vector3 gatePos, bool rift)
        {
            string reason = CanStart(d, rift);
            if (reason != null) { RoPlayer.Center(reason); return false; }
            ClassProgress.WarnIfUnderLevel(d, rift || d.Kind != RagnarokValheim.Data.DungeonKind.Normal ? 0 : SelectedLevel(d));
            ActiveRun = d;
            _graceUsed = 0f;
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, CooldownRpc, (rift ? "rift:" : "") + d.Id, gatePos);
            System.Collections.IEnumerator run;
            if (rift) run = RunRift(d, gatePos);
            else if (d.Kind == RagnarokValheim.Data.DungeonKind.Tower) run = RunTower(d, gatePos);
            else if (d.Kind == RagnarokValheim.Data.DungeonKind.Raid) run = RunRaid(d, gatePos);
            else if (d.Kind == RagnarokValheim.Data.DungeonKind.Sewer) run = RunSewer(d, gatePos, SelectedLevel(d));
            else if (d.Kind == RagnarokValheim.Data.DungeonKind.Instance) run = RunInstance(d, gatePos);
            else run = RunWaves(d, gatePos, SelectedLevel(d));
            // Runs on the plugin's behaviour, not on this component, so the run keeps going even
            // when this object is not the one starting it.
            Plugin.Instance.StartCoroutine(Guarded(run));
            return true;
        }

        /// <summary>
        /// Follows a spawned monster by its Character and also by its ZDO id, so it can still be
        /// counted and located after the Character object unloads or another client takes it over.
        /// Last holds the last known position.
        /// </summary>
        private class Tracked
        {
            public Character C; public ZDOID Id; public Vector3 Last;
            /// <summary>
            /// With a loaded Character, alive means not dead; otherwise the monster counts as alive
            /// while its ZDO still exists.
            /// </summary>
            public bool Alive { get { if (C != null) return !C.IsDead(); return !Id.IsNone() && ZDOMan.instance != null && ZDOMan.instance.GetZDO(Id) != null; } }
            /// <summary>
            /// Refreshes Last from the Character or, when unloaded, from the ZDO, and returns it;
            /// when neither is available the last known value is returned.
            /// </summary>
            public Vector3 Position { get { if (C != null) { Last = C.transform.position; return Last; } var z = ZDOMan.instance != null ? ZDOMan.instance.GetZDO(Id) : null;
                if (z != null) Last = z.GetPosition(); return Last; } }
        }

        /// <summary>
        /// Returns null for a failed spawn; the waiting loops drop null entries.
        /// </summary>
        private static Tracked Track(Character c)
        {
            if (c == null) return null;
            ZDO z = MonsterMods.Zdo(c);
            return new Tracked() { C = c, Id = z != null ? z.m_uid : ZDOID.None, Last = c.transform.position };
        }

        /// <summary>
        /// Picks a random direction and a distance between rMin and rMax, so monsters appear on a
        /// ring around the centre rather than on top of it. Missing prefabs are logged and give
        /// null.
        /// </summary>
        public static Character Spawn(string prefabName, Vector3 center, int level, float rMin, float rMax)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
            if (prefab == null) { Plugin.Log.LogWarning("Monstro não encontrado: " + prefabName); return null; }
            Vector2 off = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(rMin, rMax);
            Vector3 pos = center + new Vector3(off.x, 0f, off.y);
            return SpawnAt(prefab, pos, center, level);
        }

        /// <summary>
        /// Puts the monster 0.5 m above the ground if the ground is known, turns it towards lookAt,
        /// caps its level at 5 and makes it hunt players at once. Level 1 or lower leaves the
        /// prefab's own level.
        /// </summary>
        private static Character SpawnAt(GameObject prefab, Vector3 pos, Vector3 lookAt, int level)
        {
            float gy; if (ZoneSystem.instance.GetGroundHeight(pos, out gy)) pos.y = gy + 0.5f;
            Vector3 look = lookAt - pos; look.y = 0f;
            GameObject go = UnityEngine.Object.Instantiate(prefab, pos, look.sqrMagnitude > 0.01f ? Quaternion.LookRotation(look) : Quaternion.identity);
            Character c = go.GetComponent<Character>();
            if (c != null && level > 1) c.SetLevel(Mathf.Min(level, 5));
            MonsterAI ai = go.GetComponent<MonsterAI>();
            if (ai != null) { ai.SetHuntPlayer(true); ai.Alert(); }
            return c;
        }

        /// <summary>
        /// Text shown to players for the affixes that ApplyAffixes adds; the thresholds 5, 8, 11,
        /// 14 and 17 must stay the same in both methods.
        /// </summary>
        public static List<string> LevelAffixes(int lv)
        {
            var list = new List<string>();
            if (lv >= 5) list.Add("Furiosos (+15% de dano)");
            if (lv >= 8) list.Add("Ágeis (+25% de velocidade)");
            if (lv >= 11) list.Add("Elites (25% viram elite)");
            if (lv >= 14) list.Add("Blindados (−15% de dano recebido)");
            if (lv >= 17) list.Add("Vampíricos (25% sugam vida)");
            return list;
        }

        /// <summary>
        /// Below level 5 nothing changes. From 5: damage ×1.15; from 8: all speeds ×1.25; from 11:
        /// a 25% chance of a random elite affix with value 1–4; from 14: damage taken ×0.85; from
        /// 17: a non-elite monster has a 25% chance to become vampiric. The elite flag stops a
        /// monster from rolling elite twice.
        /// </summary>
        private static void ApplyAffixes(Character c, int lv)
        {
            if (c == null || lv < 5) return;
            MonsterMods.MultiplyDamage(c, 1.15f);
            if (lv >= 8) { c.m_runSpeed *= 1.25f; c.m_speed *= 1.25f; c.m_walkSpeed *= 1.25f; }
            bool elite = MonsterMods.Affix(c) != RagnarokValheim.Data.EliteAffix.None;
            if (lv >= 11 && !elite && UnityEngine.Random.value < 0.25f)
            { MonsterMods.MakeElite(c, (RagnarokValheim.Data.EliteAffix)UnityEngine.Random.Range(1, 5)); elite = true; }
            if (lv >= 14) MonsterMods.SetTaken(c, 0.85f);
            if (lv >= 17 && !elite && UnityEngine.Random.value < 0.25f) MonsterMods.MakeElite(c, RagnarokValheim.Data.EliteAffix.Vampirico);
        }

        /// <summary>
        /// Linear per-level multipliers: level 10 gives HP 2.5, damage 1.7 and experience 2.0.
        /// </summary>
        private static float LevelHp(int lv) { return 1f + 0.15f * lv; }

        private static float LevelDmg(int lv) { return 1f + 0.07f * lv; }

        private static float LevelExp(int lv) { return 1f + 0.1f * lv; }

        /// <summary>
        /// Called once a second by the wait loops. The local player alive within 80 m of the gate
        /// resets the grace time. If no living player is in range at all, the run fails at once. If
        /// only others remain, each call adds a second, the first warns, and the run fails after
        /// more than 60 calls.
        /// </summary>
        private static bool Lost(Vector3 gate)
        {
            Player local = Player.m_localPlayer;
            bool localHere = local != null && !local.IsDead() && Vector3.Distance(local.transform.position, gate) <= 80f;
            if (localHere) { _graceUsed = 0f; return false; }
            List<Player> near = new List<Player>();
            Player.GetPlayersInRange(gate, 80f, near);
            near.RemoveAll(pl => pl == null || pl.IsDead());
            if (near.Count == 0 && local != null) return true;
            _graceUsed += 1f;
            if (_graceUsed == 1f) RoPlayer.Center("<color=#ff9a80>Volte ao portal em até 60 s ou a masmorra falha.</color>");
            return _graceUsed > 60f;
        }

        /// <summary>
        /// Teleports back the monsters this client owns that are more than 40 m from the gate
        /// horizontally or more than 15 m below it, to a random point 8–12 m from the gate, stops
        /// their motion and sets them hunting again. Monsters owned by other clients are left
        /// alone.
        /// </summary>
        private static void PullBack(List<Tracked> alive, Vector3 gate)
        {
            foreach (Tracked t in alive)
            {
                if (t == null || t.C == null || t.C.IsDead()) continue;
                ZDO z = MonsterMods.Zdo(t.C);
                if (z == null || !z.IsOwner()) continue;
                Vector3 tp = t.C.transform.position;
                if (Vector2.Distance(new Vector2(tp.x, tp.z), new Vector2(gate.x, gate.z)) <= 40f && tp.y > gate.y - 15f) continue;
                Vector2 off = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(8f, 12f);
                Vector3 back = gate + new Vector3(off.x, 0f, off.y);
                float gy; if (ZoneSystem.instance.GetGroundHeight(back, out gy)) back.y = gy + 0.5f;
                t.C.transform.position = back;
                Rigidbody rb = t.C.GetComponent<Rigidbody>();
                if (rb != null) rb.linearVelocity = Vector3.zero;
                MonsterAI ai = t.C.GetComponent<MonsterAI>();
                if (ai != null) { ai.SetHuntPlayer(true); ai.Alert(); }
            }
        }

        /// <summary>
        /// Removes a temporary ping after the delay, if the minimap and pin still exist.
        /// </summary>
        private static System.Collections.IEnumerator RemovePinLater(Minimap.PinData pin, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (Minimap.instance != null && pin != null) Minimap.instance.RemovePin(pin);
        }

        /// <summary>
        /// The MVP's level is MvpStars + 1 + level/4, capped at 5 by SpawnAt: 2 stars at +8 gives
        /// 5. Its HP multiplier combines the world MVP bonus with LevelHp, and it gives double
        /// experience.
        /// </summary>
        private static Tracked SpawnMvp(DungeonDef d, Vector3 gate, int level)
        {
            Character c = Spawn(d.Mvp, gate, d.MvpStars + 1 + level / 4, 8f, 13f);
            if (c == null) return null;
            float mult = RagnarokValheim.Patches.EnemyScaling.MvpExtra(gate);
            MonsterMods.Tag(c, mult * LevelHp(level), LevelDmg(level), 2f * LevelExp(level), d.MvpTitle, "dungeon", 1.2f);
            // Uses the monster's display name when the dungeon has no MVP title.
            string mname = d.MvpTitle ?? RagnarokValheim.Data.Equipment.MonsterName(d.Mvp);
            WorldEvents.Message(gate, 80f, "<color=#ff4040>MVP: " + mname + " apareceu!</color>");
            return Track(c);
        }

        /// <summary>
        /// Shows a warning at the target spot, waits 2 s so players can move, then hits everyone
        /// within 4 m with damage whose type follows the biome, with a matching effect.
        /// </summary>
        private static System.Collections.IEnumerator MarkedSlam(DungeonDef d, Vector3 pos)
        {
            WorldEvents.Fx(WorldEvents.FxWarn, pos);
            yield return new WaitForSeconds(2f);
            HitData.DamageTypes dmg = new HitData.DamageTypes();
            int fx = WorldEvents.FxSlam;
            switch (d.Biome)
            {
                case Heightmap.Biome.Swamp: dmg.m_poison = 0.2f; break;
                case Heightmap.Biome.Mountain: dmg.m_frost = 0.25f; fx = WorldEvents.FxFrost; break;
                case Heightmap.Biome.Plains: dmg.m_fire = 0.25f; fx = WorldEvents.FxFire; break;
                case Heightmap.Biome.AshLands: dmg.m_fire = 0.25f; fx = WorldEvents.FxFire; break;
                case Heightmap.Biome.Mistlands: dmg.m_lightning = 0.25f; break;
                default: dmg.m_blunt = 0.25f; break;
            }
            WorldEvents.Fx(fx, pos);
            WorldEvents.DamagePlayers(pos, 4f, dmg, true);
        }

        /// <summary>
        /// Waits in one-second steps until the MVP dies, the group is lost or the time runs out;
        /// loss or timeout sets failed[0]. A null MVP ends the wait at once without failing. MVP
        /// abilities are started here except for Raid, which scripts its own boss.
        /// </summary>
        private static System.Collections.IEnumerator WaitMvp(DungeonDef d, Tracked mvp, Vector3 gate, float timeout, string label, float started, bool[] failed)
        {
            if (mvp != null && d.Kind != RagnarokValheim.Data.DungeonKind.Raid) Plugin.Instance.StartCoroutine(MvpAbilities(d, mvp, gate));
            while (timeout > 0f)
            {
                Vector3 g = mvp != null ? mvp.Position : Vector3.zero;
                if (mvp == null || !mvp.Alive) break;
                if (Lost(gate)) { failed[0] = true; break; }
                RunStatus = label + ": MVP — " + FormatTime(Time.time - started);
                timeout -= 1f;
                yield return new WaitForSeconds(1f);
            }
            if (timeout <= 0f) failed[0] = true;
        }

        /// <summary>
        /// Players within 40 m of the position, never below 1, so the "+2 per extra player"
        /// formulas give the solo value for an empty area.
        /// </summary>
        private static int PlayersNear(Vector3 pos) { List<Player> l = new List<Player>(); Player.GetPlayersInRange(pos, 40f, l); return Mathf.Max(1, l.Count); }

        /// <summary>
        /// Spawns the loot of a finished run and collects every spawned id in Rewards.Collector for
        /// one summary. If the position is zero or more than 80 m from the local player, the loot
        /// appears 2 m in front of that player instead.
        /// </summary>
        private static void GiveRewards(DungeonDef d, Vector3 pos, int level, int pieces, float extraPieceChance, float accessoryChance, float mvpCardChance)
        {
            Player local = Player.m_localPlayer;
            if (pos == Vector3.zero || (local != null && Vector3.Distance(pos, local.transform.position) > 80f))
                pos = local != null ? local.transform.position + local.transform.forward * 2f : pos;
            WorldEvents.Message(pos, 80f, "<color=#ffd700>" + d.Name + (level > 0 ? " +" + level : "") + " concluída!</color>");
            Rewards.Collector = new System.Collections.Generic.List<string>();
            List<string> classPieces = new List<string>(RagnarokValheim.Data.Equipment.Sets[d.SetId].Pieces);
            // The first set piece is offered as a choice; the loop adds pieces − 1 random pieces,
            // so pieces 2 means one choice and one random item, and pieces 0 gives neither.
            if (pieces > 0)
                RagnarokValheim.UI.RewardGui.OfferChoice(pos, d.SetId, d.Name);
            for (int i = 1; i < pieces; i++)
            {
                string id = classPieces[UnityEngine.Random.Range(0, classPieces.Count)];
                Rewards.Spawn(id, 1, pos); Announce(pos, id);
            }
            if (UnityEngine.Random.value < extraPieceChance)
            {
                string id = classPieces[UnityEngine.Random.Range(0, classPieces.Count)];
                Rewards.Spawn(id, 1, pos); Announce(pos, id);
            }
            if (UnityEngine.Random.value < accessoryChance) { Rewards.Spawn(d.Accessory, 1, pos); Announce(pos, d.Accessory); }
            RagnarokValheim.Data.CardDef familyCard;
            // The MVP's family card drops with 30% plus 3% per level, when such a card exists.
            if (RagnarokValheim.Data.Cards.ByMonster.TryGetValue(d.Mvp, out familyCard) && UnityEngine.Random.value < 0.3f + 0.03f * level)
                Rewards.Spawn(familyCard.ItemName, 1, pos);
            if (UnityEngine.Random.value < mvpCardChance)
            {
                string card = WorldContent.MvpCardItem(d.CardId);
                Rewards.Spawn(card, 1, pos);
                RagnarokValheim.Data.CardDef cd;
                if (RagnarokValheim.Data.Cards.ByItem.TryGetValue(card, out cd)) WorldEvents.Message(pos, 80f, "<color=#ff8040>Carta MVP: " + cd.Display + "!</color>");
            }
            // Ores: 2 + tier/2 + level/3 with integer division, so tier 4 at +6 gives 2 + 2 + 2 =
            // 6, each Oridecon or Elunium at even odds.
            for (int i = 0; i < 2 + d.Tier / 2 + level / 3; i++)
                Rewards.Spawn(UnityEngine.Random.value < 0.5f ? "RO_Oridecon" : "RO_Elunium", 1, pos);
            if (UnityEngine.Random.value < 0.3f + 0.05f * level) Rewards.Spawn("RO_BlueGem", 1, pos);
            if (level >= 5 && UnityEngine.Random.value < 0.2f) Rewards.Spawn("RO_YggLeaf", 1, pos);
            string fam = RoPlayer.Data != null ? Synergy.FamilyOf(RoPlayer.Data.JobId) : null;
            for (int i = 0; i < 2 + level / 3; i++) Rewards.Spawn(WorldDrops.EssenceFor(fam), 1, pos);
            Rewards.Spawn("RO_MvpCore", d.Kind == RagnarokValheim.Data.DungeonKind.Raid ? 2 : 1, pos);
            if (UnityEngine.Random.value < 0.25f + 0.02f * level) Rewards.Spawn(WorldDrops.RandomRune(), 1, pos);
            // && binds before ||, so this drops on a 50% raid roll, or at level 5 or more in tier
            // 5 or higher with 15% plus 2% per level.
            if (d.Kind == RagnarokValheim.Data.DungeonKind.Raid && UnityEngine.Random.value < 0.5f || level >= 5 && d.Tier >= 5 && UnityEngine.Random.value < 0.15f + 0.02f * level)
            {
                string legacy = RagnarokValheim.Data.Equipment.ClassPieceFor(pos, false); Rewards.Spawn(legacy, 1, pos); Announce(pos, legacy);
            }
            if (d.Tier >= 3 && d.Tier <= 6 && UnityEngine.Random.value < 0.3f + 0.02f * level)
            { string cb = RagnarokValheim.Data.Equipment.ClassPieceFor(pos, true); Rewards.Spawn(cb, 1, pos); Announce(pos, cb); }
            // Emblems: 3 for a raid, else 1, plus level/5; coins are 60 × tier × (1 + 0.25·level),
            // so tier 3 at +4 gives 360.
            Rewards.Spawn("RO_ClassEmblem", (d.Kind == RagnarokValheim.Data.DungeonKind.Raid ? 3 : 1) + level / 5, pos);
            Rewards.Spawn("Coins", (int)(60f * d.Tier * (1f + 0.25f * level)), pos);
            // Collector is taken and set back to null before the summary, so later spawns outside
            // a reward are not added to it.
            System.Collections.Generic.List<string> got = Rewards.Collector; Rewards.Collector = null;
            RagnarokValheim.UI.RewardGui.SendSummary(pos, got);
        }

        /// <summary>
        /// Announces only equipment ids; other items are spawned quietly.
        /// </summary>
        private static void Announce(Vector3 pos, string itemId)
        {
            RagnarokValheim.Data.EquipDef def;
            if (RagnarokValheim.Data.Equipment.ById.TryGetValue(itemId, out def))
                WorldEvents.Message(pos, 80f, "<color=#ffcc66>Recompensa: " + def.Name + "</color>");
        }

        /// <summary>
        /// Raid frenzy attack: warns at a player's spot, then after 2 s deals fire damage within 5
        /// m.
        /// </summary>
        private static System.Collections.IEnumerator Meteor(Vector3 pos)
        {
            WorldEvents.Fx(WorldEvents.FxWarn, pos);
            yield return new WaitForSeconds(2f);
            WorldEvents.Fx(WorldEvents.FxFire, pos);
            HitData.DamageTypes dmg = new HitData.DamageTypes(); dmg.m_fire = 0.3f;
            WorldEvents.DamagePlayers(pos, 5f, dmg, true);
        }

        /// <summary>
        /// Stored with the invariant culture so the decimal point survives the round trip through
        /// GoReturn.
        /// </summary>
        public static void SaveReturn(Vector3 pos)
        {
            Player p = Player.m_localPlayer;
            if (p == null) return;
            p.m_customData[ReturnKey] = pos.x.ToString(CultureInfo.InvariantCulture) + "|" + pos.y.ToString(CultureInfo.InvariantCulture) + "|" + pos.z.ToString(CultureInfo.InvariantCulture);
        }

        public static bool HasReturn() { Player p = Player.m_localPlayer; return p != null && p.m_customData.ContainsKey(ReturnKey); }

        /// <summary>
        /// Removes the saved point and teleports 1 m above it. Returns false when there is no
        /// player, no point or fewer than three fields.
        /// </summary>
        public static bool GoReturn()
        {
            Player p = Player.m_localPlayer;
            string data;
            if (p == null || !p.m_customData.TryGetValue(ReturnKey, out data)) return false;
            string[] f = data.Split('|');
            if (f.Length < 3) return false;
            Vector3 pos = new Vector3(float.Parse(f[0], CultureInfo.InvariantCulture), float.Parse(f[1], CultureInfo.InvariantCulture), float.Parse(f[2], CultureInfo.InvariantCulture));
            p.m_customData.Remove(ReturnKey);
            p.TeleportTo(pos + Vector3.up, p.transform.rotation, true);
            return true;
        }

        /// <summary>
        /// Saves the current spot as the return point only when the player is not in the sky, so
        /// travelling on from the hall or an instance keeps the earlier ground point.
        /// </summary>
        public static void TravelTo(Vector3 dest)
        {
            Player p = Player.m_localPlayer;
            if (p == null) return;
            if (!InSky(p.transform.position)) SaveReturn(p.transform.position);
            p.TeleportTo(dest, p.transform.rotation, true);
        }

        /// <summary>
        /// In the sky means more than 150 m above known ground; unknown ground height counts as not
        /// in the sky.
        /// </summary>
        private static bool InSky(Vector3 pos)
        {
            float gy; return ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(pos, out gy) && pos.y > gy + 150f;
        }

        public static bool Discovered(DungeonDef d) { Player p = Player.m_localPlayer; return p != null && p.m_customData.ContainsKey("ro_dgseen_" + d.Id); }

        /// <summary>
        /// Arrival point 6 m behind the gate along its yaw, on the ground if it is loaded and
        /// otherwise at least 40 m high, plus 1.5 m so the player does not land inside the terrain.
        /// </summary>
        public static UnityEngine.Vector3 GateTravelPoint(RagnarokValheim.Data.DungeonDef d)
        {
            UnityEngine.Vector3 gate = Instance != null ? Instance.PositionOf(d) : UnityEngine.Vector3.zero;
            UnityEngine.Vector3 p = gate + UnityEngine.Quaternion.Euler(0f, d.SearchAngle, 0f) * new UnityEngine.Vector3(0f, 0f, -6f);
            float h;
            if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(p, out h)) p.y = h;
            else p.y = UnityEngine.Mathf.Max(p.y, 40f);
            return p + UnityEngine.Vector3.up * 1.5f;
        }

        /// <summary>
        /// Caches the first renderer material found among the listed stone prefabs. While none is
        /// found it keeps trying on each call and blocks keep Unity's default material.
        /// </summary>
        private static Material StoneMat()
        {
            if (_stoneMat != null) return _stoneMat;
            if (ZNetScene.instance != null)
                foreach (string n in new[] { "stone_floor_2x2", "stone_wall_4x2", "stone_wall_2x1" })
                {
                    GameObject pf = ZNetScene.instance.GetPrefab(n);
                    MeshRenderer mr = pf != null ? pf.GetComponentInChildren<MeshRenderer>(true) : null;
                    if (mr != null && mr.sharedMaterial != null) { _stoneMat = mr.sharedMaterial; break; }
                }
            return _stoneMat;
        }

        /// <summary>
        /// Builds a solid cube of the given size and rotation for the instance or hall, on the
        /// static_solid layer when that layer exists, and records it in the owning list.
        /// </summary>
        private static GameObject Block(List<GameObject> into, Vector3 center, Vector3 size, Quaternion rot)
        {
            GameObject b = GameObject.CreatePrimitive(PrimitiveType.Cube);
            b.name = "RO_InstanceBlock";
            b.transform.position = center; b.transform.rotation = rot; b.transform.localScale = size;
            int solid = LayerMask.NameToLayer("static_solid");
            if (solid >= 0) b.layer = solid;
            Material m = StoneMat();
            if (m != null) b.GetComponent<MeshRenderer>().sharedMaterial = m;
            into.Add(b);
            return b;
        }

        private static void Glow(List<GameObject> into, Vector3 pos, Color c, float range)
        {
            GameObject go = new GameObject("RO_InstanceLight");
            go.transform.position = pos;
            Light l = go.AddComponent<Light>();
            l.type = LightType.Point; l.color = c; l.range = range; l.intensity = 2f; l.shadows = LightShadows.None;
            into.Add(go);
        }

        /// <summary>
        /// Room centres lie on a line from the origin: room 2 is 2 × 34 = 68 m forward.
        /// </summary>
        public static Vector3 RoomCenter(int room) { return _instOrigin + _instFwd * (room * RoomGap); }

        /// <summary>
        /// Builds three rooms in a row, each with a 22 m floor whose top is at the origin height,
        /// side walls 11 m to each side and end walls. Any earlier instance is cleared first.
        /// </summary>
        private static void BuildInstance(Vector3 origin, float yaw, Color tint)
        {
            ClearInstance();
            Quaternion rot = Quaternion.Euler(0f, yaw, 0f);
            _instOrigin = origin;
            _instFwd = rot * Vector3.forward;
            Vector3 right = rot * Vector3.right;
            for (int r = 0; r < 3; r++)
            {
                Vector3 c = RoomCenter(r);
                Block(InstanceParts, c - Vector3.up * 0.5f, new Vector3(RoomSize, 1f, RoomSize), rot);
                float wallH = 2.2f, half = RoomSize / 2f;
                Block(InstanceParts, c + right * half + Vector3.up * (wallH / 2f), new Vector3(0.6f, wallH, RoomSize), rot);
                Block(InstanceParts, c - right * half + Vector3.up * (wallH / 2f), new Vector3(0.6f, wallH, RoomSize), rot);
                // An end wall that faces a bridge (front of rooms 0 and 1, back of rooms 1 and 2)
                // is split into two 7 m pieces centred 7.5 m off the middle, covering 4–11 m on
                // each side and leaving an 8 m doorway.
                for (int side = -1; side <= 1; side += 2)
                {
                    bool ponte = (side > 0 && r < 2) || (side < 0 && r > 0);
                    if (ponte)
                    {
                        Block(InstanceParts, c + _instFwd * (side * half) + right * (half / 2f + 2f) + Vector3.up * (wallH / 2f), new Vector3(half - 4f, wallH, 0.6f), rot);
                        Block(InstanceParts, c + _instFwd * (side * half) - right * (half / 2f + 2f) + Vector3.up * (wallH / 2f), new Vector3(half - 4f, wallH, 0.6f), rot);
                    }
                    else
                        Block(InstanceParts, c + _instFwd * (side * half) + Vector3.up * (wallH / 2f), new Vector3(RoomSize, wallH, 0.6f), rot);
                }
                Glow(InstanceParts, c + Vector3.up * 6f, tint, 26f);
                if (r < 2)
                {
                    // The bridge starts halfway to the next room, 17 m ahead, and is 34 − 22 + 1 =
                    // 13 m long, so it overlaps both floors by half a metre; it is 5 m wide with
                    // rails at ±2.8 m.
                    Vector3 start = c + _instFwd * (RoomGap / 2f);
                    float len = RoomGap - RoomSize + 1f;
                    Block(InstanceParts, start - Vector3.up * 0.5f, new Vector3(5f, 1f, len), rot);
                    Block(InstanceParts, start + right * 2.8f + Vector3.up * 1.1f, new Vector3(0.5f, 2.2f, len), rot);
                    Block(InstanceParts, start - right * 2.8f + Vector3.up * 1.1f, new Vector3(0.5f, 2.2f, len), rot);
                }
            }
            _inInstance = true;
        }

        /// <summary>
        /// Destroys every instance piece, the exit portal included, and marks the player as
        /// outside.
        /// </summary>
        public static void ClearInstance()
        {
            foreach (GameObject go in InstanceParts) if (go != null) Destroy(go);
            InstanceParts.Clear();
            _inInstance = false;
        }

        /// <summary>
        /// Mode "1|yaw|r|g|b|gateX|gateZ" builds the instance only for players within 35 m
        /// (horizontally) of the gate, saves their return point and places them 6 m before room 0's
        /// centre facing into the rooms. Mode "2" applies only to players inside: it announces a 60
        /// s close and opens an exit portal past the last room.
        /// </summary>
        private static void OnInstanceRpc(long sender, Vector3 origin, string data)
        {
            string[] f = data.Split('|');
            Player p = Player.m_localPlayer;
            if (f[0] == "1" && f.Length >= 7)
            {
                float yaw = Parse(f[1]);
                Vector3 gateAbove = new Vector3(Parse(f[5]), 0f, Parse(f[6]));
                if (p == null || Vector2.Distance(new Vector2(p.transform.position.x, p.transform.position.z),
                    new Vector2(gateAbove.x, gateAbove.z)) > 35f) return;
                BuildInstance(origin, yaw, new Color(Parse(f[2]), Parse(f[3]), Parse(f[4])));
                SaveReturn(p.transform.position);
                p.TeleportTo(RoomCenter(0) - _instFwd * 6f + Vector3.up * 1.2f, Quaternion.LookRotation(_instFwd), true);
            }
            else if (f[0] == "2")
            {
                if (!_inInstance) return;
                RoPlayer.Center("<color=#ffd780>A instância vai se fechar em 60 s. Use o portal de saída ou espere.</color>");
                if (Instance != null) Instance.StartCoroutine(CloseLater(60f));
                SpawnExitPortal(RoomCenter(2) + _instFwd * 6f);
            }
        }

        private static float Parse(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>
        /// After the delay, a player still inside and within 150 m of the origin goes to the saved
        /// return point, or 60 m above the world origin when there is none; then the instance is
        /// removed. A player who left earlier has no instance left, so nothing happens.
        /// </summary>
        private static System.Collections.IEnumerator CloseLater(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (_inInstance)
            {
                Player p = Player.m_localPlayer;
                if (p != null && Vector3.Distance(p.transform.position, _instOrigin) < 150f && !GoReturn())
                    p.TeleportTo(Vector3.zero + Vector3.up * 60f, p.transform.rotation, true);
                ClearInstance();
            }
        }

        /// <summary>
        /// The exit portal stands 6 m past room 2's centre, turned back towards the rooms, and sits
        /// in InstanceParts so ClearInstance removes it too.
        /// </summary>
        private static void SpawnExitPortal(Vector3 pos)
        {
            GameObject go = LocalCopy("portal_wood", pos, Quaternion.LookRotation(-_instFwd));
            if (go == null) { go = GameObject.CreatePrimitive(PrimitiveType.Cylinder); go.transform.position = pos + Vector3.up; }
            go.name = "RO_InstanceExit";
            go.AddComponent<RoExitPortal>();
            InstanceParts.Add(go);
        }

        private static void InstanceSafety(Player p)
        {
            if (_inInstance)
            {
                Vector3 flat = new Vector3(p.transform.position.x, _instOrigin.y, p.transform.position.z);
                // Going more than 250 m horizontally from the instance removes it. Falling 12 m
                // below the floor puts the player back in the current room.
                if (Vector3.Distance(flat, _instOrigin) > 250f) { ClearInstance(); }
                else if (p.transform.position.y < _instOrigin.y - 12f && !p.IsDead())
                    p.TeleportTo(RoomCenter(Mathf.Clamp(_currentRoom, 0, 2)) + Vector3.up * 1.5f, p.transform.rotation, false);
            }
            // The hall floats above the world origin and is removed once the player is more than
            // 250 m from its centre.
            if (HallParts.Count > 0 && Vector3.Distance(p.transform.position, HallCenter()) > 250f) ClearHall();
        }

        /// <summary>
        /// Instance rooms are built from primitives, not terrain, so the ground is not queried;
        /// monsters spawn 0.6 m above the floor anywhere inside the radius, facing back towards the
        /// entrance.
        /// </summary>
        private static Character SpawnOnFloor(string prefabName, Vector3 center, float radius, int level)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
            if (prefab == null) { Plugin.Log.LogWarning("Monstro não encontrado: " + prefabName); return null; }
            Vector2 off = UnityEngine.Random.insideUnitCircle * radius;
            Vector3 pos = center + new Vector3(off.x, 0.6f, off.y);
            GameObject go = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.LookRotation(-_instFwd));
            Character c = go.GetComponent<Character>();
            if (c != null && level > 1) c.SetLevel(Mathf.Min(level, 5));
            MonsterAI ai = go.GetComponent<MonsterAI>();
            if (ai != null) { ai.SetHuntPlayer(true); ai.Alert(); }
            return c;
        }

        /// <summary>
        /// Same rule as Lost, but the local player counts within 140 m of the origin and other
        /// players are searched within 140 m of room 1's centre. No warning is shown, and it shares
        /// _graceUsed with Lost.
        /// </summary>
        private static bool InstanceLost()
        {
            Player p = Player.m_localPlayer;
            bool localHere = p != null && !p.IsDead()
                && Vector3.Distance(p.transform.position, _instOrigin) < 140f;
            if (localHere) { _graceUsed = 0f; return false; }
            List<Player> near = new List<Player>();
            Player.GetPlayersInRange(_instOrigin + _instFwd * RoomGap, 140f, near);
            near.RemoveAll(pl => pl == null || pl.IsDead());
            if (near.Count == 0 && p != null) return true;
            _graceUsed += 1f;
            return _graceUsed > 60f;
        }

        /// <summary>
        /// Ends as soon as any player is within 11 m (half a room) of the room centre, or when the
        /// timeout runs out. It never sets failed, so a slow group still meets the next fight.
        /// </summary>
        private static System.Collections.IEnumerator WaitAdvance(int room, float timeout)
        {
            while (timeout > 0f)
            {
                List<Player> here = new List<Player>(); Player.GetPlayersInRange(RoomCenter(room), 11f, here);
                if (here.Count > 0) break;
                RunStatus = "Avance pela ponte para a sala " + (room + 1) + "/3";
                timeout -= 1f;
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Can return 0; RunInstance clamps the value to at least 1.
        /// </summary>
        private static int PlayersNearInstance()
        {
            List<Player> near = new List<Player>(); Player.GetPlayersInRange(_instOrigin, 60f, near);
            return near.Count;
        }

        /// <summary>
        /// The hall floats 600 m above the ground at the world origin, or 640 m when that ground
        /// height is unknown.
        /// </summary>
        public static Vector3 HallCenter()
        {
            float gy = 40f;
            if (ZoneSystem.instance != null && !ZoneSystem.instance.GetGroundHeight(Vector3.zero, out gy)) gy = 40f;
            return new Vector3(0f, gy + 600f, 0f);
        }

        /// <summary>
        /// Builds the hall before travelling so the floor exists when the player arrives 8 m south
        /// of its centre.
        /// </summary>
        public static void EnterHall()
        {
            Player p = Player.m_localPlayer;
            if (p == null) return;
            Vector3 c = HallCenter();
            BuildHall(c);
            TravelTo(c + Vector3.forward * -8f + Vector3.up * 1.2f);
            RoPlayer.Center("<color=#ffd780>Salão de Odin: escolha um portal.</color>");
        }

        /// <summary>
        /// A 34 m floor with four 3 m walls 17 m out, right at its edges. Each discovered dungeon
        /// with a position gets a portal on a 12 m circle, spaced evenly and facing the centre: 4
        /// dungeons sit at 0°, 90°, 180° and 270°. A stone exit portal stands 14 m south.
        /// </summary>
        private static void BuildHall(Vector3 c)
        {
            ClearHall();
            Block(HallParts, c - Vector3.up * 0.5f, new Vector3(RoomGap, 1f, RoomGap), Quaternion.identity);
            for (int side = 0; side < 4; side++)
            {
                Quaternion rot = Quaternion.Euler(0f, 90f * side, 0f);
                Block(HallParts, c + rot * Vector3.forward * 17f + Vector3.up * 1.5f, new Vector3(RoomGap, 3f, 0.6f), rot);
            }
            Glow(HallParts, c + Vector3.up * 8f, new Color(1f, 0.85f, 0.5f), 40f);
            var unlocked = new System.Collections.Generic.List<DungeonDef>();
            foreach (DungeonDef d in Dungeons.All) if (Discovered(d) && Instance != null && Instance.HasPosition(d)) unlocked.Add(d);
            for (int i = 0; i < unlocked.Count; i++)
            {
                float ang = (float)i / System.Math.Max(1, unlocked.Count) * 360f;
                Quaternion rot = Quaternion.Euler(0f, ang, 0f);
                Vector3 pos = c + rot * Vector3.forward * 12f;
                GameObject go = LocalCopy("portal_wood", pos, Quaternion.LookRotation(c - pos));
                if (go == null) { go = GameObject.CreatePrimitive(PrimitiveType.Cylinder); go.transform.position = pos + Vector3.up; }
                go.name = "RO_HallPortal_" + unlocked[i].Id;
                RoHallPortal hp = go.AddComponent<RoHallPortal>();
                hp.Def = unlocked[i];
                HallParts.Add(go);
            }
            GameObject exit = LocalCopy("portal_stone", c + Vector3.forward * -14f, Quaternion.identity);
            if (exit != null) { exit.name = "RO_HallExit"; exit.AddComponent<RoExitPortal>(); HallParts.Add(exit); }
        }

        public static void ClearHall()
        {
            foreach (GameObject go in HallParts) if (go != null) Destroy(go);
            HallParts.Clear();
        }

        /// <summary>
        /// Second Game.Start postfix, registering the instance RPC handler separately from
        /// RegisterRpc.
        /// </summary>
        [HarmonyPatch(typeof(Game), "Start")]
        private static class InstanceRpcPatch
        {
            private static void Postfix() { ZRoutedRpc.instance.Register<Vector3, string>(InstanceRpc, DungeonSystem.OnInstanceRpc); }
        }

        /// <summary>
        /// Steps the run by hand, because C# does not allow yield inside a try block that has a
        /// catch. An exception is logged and ends the run. In every case ActiveRun, RunStatus and
        /// the hazard are reset, which also stops a running Hazard loop.
        /// </summary>
        private static System.Collections.IEnumerator Guarded(System.Collections.IEnumerator run)
        {
            while (true)
            {
                object cur;
                try { if (!run.MoveNext()) break; cur = run.Current; }
                catch (Exception ex) { Plugin.Log.LogWarning("Erro na masmorra: " + ex); break; }
                yield return cur;
            }
            ActiveRun = null; RunStatus = "";
            _hazard = RagnarokValheim.Data.DungeonKind.Normal;
        }

        /// <summary>
        /// Waits in one-second steps until every tracked monster is dead; timeout or Lost sets
        /// failed[0]. Each tick, stray owned monsters are pulled back to the gate.
        /// </summary>
        private static System.Collections.IEnumerator WaitClear(List<Tracked> alive, Vector3 gate, float timeout, string status, float started, bool[] failed)
        {
            int start = alive.Count; float lastChange = Time.time, pinAt = 0f;
            while (timeout > 0f)
            {
                alive.RemoveAll(t => t == null || !t.Alive);
                if (alive.Count == 0) break;
                if (alive.Count != start) { start = alive.Count; lastChange = Time.time; }
                if (Lost(gate)) { failed[0] = true; break; }
                PullBack(alive, gate);
                // With 3 or fewer left and no kill for 20 s, each remaining monster is flagged and
                // pinged on the map for 15 s, repeated every 15 s until something dies.
                if (alive.Count <= 3 && Time.time - lastChange > 20f && Time.time > pinAt)
                {
                    pinAt = Time.time + 15f;
                    foreach (Tracked t in alive)
                    {
                        Vector3 tp = t.Position;
                        // A zero position means the monster was never located, so it gets no
                        // marker.
                        if (tp == Vector3.zero) continue;
                        WorldEvents.Fx(WorldEvents.FxWarn, tp);
                        if (Minimap.instance != null)
                        {
                            Minimap.PinData pin = Minimap.instance.AddPin(tp, Minimap.PinType.Ping, "Inimigo restante", false, false, 0L, default(Splatform.PlatformUserID));
                            Plugin.Instance.StartCoroutine(RemovePinLater(pin, 15f));
                        }
                    }
                    WorldEvents.Message(gate, 80f, "<color=#ffcc66>Restam " + alive.Count + " inimigo(s) — marcados no mapa.</color>");
                }
                RunStatus = status + " — restam " + alive.Count + " — " + FormatTime(Time.time - started);
                timeout -= 1f;
                yield return new WaitForSeconds(1f);
            }
            if (timeout <= 0f) failed[0] = true;
        }

        /// <summary>
        /// Kind of the hazard loop now running; Guarded resets it to Normal, which ends the loop on
        /// its next check.
        /// </summary>
        private static DungeonKind _hazard = RagnarokValheim.Data.DungeonKind.Normal;

        /// <summary>
        /// Every 2 s while this run is active: in Ice dungeons, living players within 45 m of the
        /// gate but 5 m or more from the fire pit take frost equal to 2% of max health (4 per tick
        /// at 200 HP); in Sewer dungeons, everyone inside the maze radius takes 1.2% as poison.
        /// </summary>
        private static System.Collections.IEnumerator Hazard(DungeonDef d, Vector3 gate, Maze maze)
        {
            _hazard = d.Kind;
            while (ActiveRun == d && _hazard == d.Kind)
            {
                yield return new WaitForSeconds(2f);
                List<Player> here = new List<Player>();
                if (d.Kind == RagnarokValheim.Data.DungeonKind.Ice)
                {
                    Player.GetPlayersInRange(gate, 45f, here);
                    Vector3 fire = FirePos(d, gate);
                    foreach (Player pl in here)
                        if (pl != null && !pl.IsDead() && Vector3.Distance(pl.transform.position, fire) >= 5f)
                        {
                            HitData h = new HitData(); h.m_damage.m_frost = pl.GetMaxHealth() * 0.02f; h.m_point = pl.GetCenterPoint();
                            pl.Damage(h);
                        }
                }
                else if (d.Kind == RagnarokValheim.Data.DungeonKind.Sewer && maze != null)
                {
                    Player.GetPlayersInRange(maze.Center, maze.Radius, here);
                    foreach (Player pl in here)
                        if (pl != null && !pl.IsDead())
                        {
                            HitData h = new HitData(); h.m_damage.m_poison = pl.GetMaxHealth() * 0.012f; h.m_point = pl.GetCenterPoint();
                            pl.Damage(h);
                        }
                }
            }
        }

        /// <summary>
        /// Three waves followed by the MVP. Each wave has the configured size plus 2 per extra
        /// nearby player (size 6 with 3 players gives 10) and gets 150 s to clear; the MVP gets 420
        /// s. Rewards and the record follow only if nothing failed.
        /// </summary>
        private static System.Collections.IEnumerator RunWaves(DungeonDef d, Vector3 gate, int level)
        {
            float started = Time.time;
            List<Tracked> alive = new List<Tracked>();
            bool[] failed = new bool[1];
            string label = d.Name + (level > 0 ? " +" + level : "");
            if (d.Kind == RagnarokValheim.Data.DungeonKind.Ice)
            {
                Plugin.Instance.StartCoroutine(Hazard(d, gate, null));
                WorldEvents.Message(gate, 60f, "<color=#a0d8ff>O frio do abismo corta a pele. Fique perto da fogueira!</color>");
            }
            for (int w = 1; w <= 3 && !failed[0]; w++)
            {
                WorldEvents.Message(gate, 60f, "<color=#ff9060>" + label + " — onda " + w + "/3</color>");
                int count = RoConfig.DungeonWaveSize.Value + 2 * (PlayersNear(gate) - 1);
                for (int i = 0; i < count; i++)
                {
                    // Cycles through the wave list shifted by the wave number, so each wave starts
                    // with a different monster.
                    string mobId = d.Waves[(i + w) % d.Waves.Length];
                    // Random.Range with integers excludes the upper bound: wave 1 is level 1, wave
                    // 2 level 1–2, wave 3 level 2–3, each plus level/4.
                    int mobLv = w == 1 ? 1 : w == 2 ? UnityEngine.Random.Range(1, 3) : UnityEngine.Random.Range(2, 4);
                    Character c = Spawn(mobId, gate, mobLv + level / 4, 8f, 13f);
                    if (c != null)
                    {
                        // Level 0 keeps base stats; affixes apply from level 5 on.
                        if (level > 0) MonsterMods.Tag(c, LevelHp(level), LevelDmg(level), LevelExp(level));
                        ApplyAffixes(c, level);
                        alive.Add(Track(c));
                    }
                    yield return new WaitForSeconds(0.25f);
                }
                yield return Plugin.Instance.StartCoroutine(WaitClear(alive, gate, 150f, label + ": onda " + w + "/3", started, failed));
                if (!failed[0]) yield return new WaitForSeconds(3f);
            }
            if (!failed[0])
            {
                Tracked mvp = SpawnMvp(d, gate, level);
                yield return Plugin.Instance.StartCoroutine(WaitMvp(d, mvp, gate, 420f, label, started, failed));
                if (!failed[0])
                {
                    float elapsed = Time.time - started;
                    // At +4 the extra-piece chance is 0.3 + 0.2 = 0.5 and the MVP card chance 0.1
                    // + 0.08 = 0.18.
                    GiveRewards(d, mvp != null ? mvp.Position : gate, level, 1, 0.3f + 0.05f * level, 0.2f, 0.1f + 0.02f * level);
                    SendRecord(gate, "dg", d.Id, level, elapsed, GroupNames(gate), "");
                }
            }
            if (failed[0]) WorldEvents.Message(gate, 80f, "<color=#ff6060>" + label + " falhou.</color> Tente de novo após a recarga.");
        }

        /// <summary>
        /// Runs beside WaitMvp until the MVP dies or no run is active. At 60% HP it summons 1 +
        /// players reinforcements that are not tracked, so they do not block the clear. At 30% it
        /// enrages: damage ×1.3, speed ×1.2. Slams start after 8 s and repeat every 10 s, or 7 s
        /// once enraged, on a random living player within 30 m.
        /// </summary>
        private static System.Collections.IEnumerator MvpAbilities(DungeonDef d, Tracked mvp, Vector3 gate)
        {
            bool phase1 = false, phase2 = false;
            float nextSlam = Time.time + 8f;
            while (mvp != null && mvp.Alive && ActiveRun != null)
            {
                yield return new WaitForSeconds(1f);
                // An unloaded MVP has no Character and no health to read, so this tick is skipped
                // but the loop goes on.
                if (mvp.C == null) continue;
                float hp = mvp.C.GetHealthPercentage();
                if (!phase1 && hp <= 0.6f)
                {
                    phase1 = true;
                    WorldEvents.Message(gate, 80f, "<color=#ff9060>O MVP chamou reforços!</color>");
                    for (int i = 0; i < 1 + PlayersNear(gate); i++)
                        Spawn(d.Waves[UnityEngine.Random.Range(0, d.Waves.Length)], mvp.Position, 2, 4f, 8f);
                }
                if (!phase2 && hp <= 0.3f)
                {
                    phase2 = true;
                    MonsterMods.MultiplyDamage(mvp.C, 1.3f);
                    mvp.C.m_runSpeed *= 1.2f; mvp.C.m_speed *= 1.2f;
                    WorldEvents.Fx(WorldEvents.FxSlam, mvp.Position);
                    WorldEvents.Message(gate, 80f, "<color=#ff4040>O MVP está furioso!</color>");
                }
                if (Time.time >= nextSlam)
                {
                    nextSlam = Time.time + (phase2 ? 7f : 10f);
                    List<Player> near = new List<Player>();
                    Player.GetPlayersInRange(mvp.Position, 30f, near);
                    near.RemoveAll(pl => pl == null || pl.IsDead());
                    if (near.Count > 0)
                        Plugin.Instance.StartCoroutine(MarkedSlam(d, near[UnityEngine.Random.Range(0, near.Count)].transform.position));
                }
            }
        }

        /// <summary>
        /// Builds a seeded maze 4 m in front of the gate for everyone through the maze RPC and
        /// keeps its own Maze with the same arguments to find cells. After 1 s it starts the poison
        /// hazard, places sentinels, then wakes the MVP in the farthest cell; 8 s after the end the
        /// maze is removed again.
        /// </summary>
        private static System.Collections.IEnumerator RunSewer(DungeonDef d, Vector3 gate, int level)
        {
            float started = Time.time;
            bool[] failed = new bool[1];
            string label = d.Name + (level > 0 ? " +" + level : "");
            int seed = UnityEngine.Random.Range(1, 1000000);
            Vector3 origin = gate + Quaternion.Euler(0f, d.SearchAngle, 0f) * new Vector3(0f, 0f, 4f);
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, MazeRpc, origin, "1|" + d.SearchAngle.ToString(CultureInfo.InvariantCulture) + "|" + seed);
            Maze maze = new Maze(origin, d.SearchAngle, seed);
            yield return new WaitForSeconds(1f);
            WorldEvents.Message(gate, 60f, "<color=#b0ff90>O labirinto se ergueu. Derrote as sentinelas! O chão é venenoso.</color>");
            Plugin.Instance.StartCoroutine(Hazard(d, gate, maze));
            // The grid is 6×6. The cell farthest from the entrance holds
            // the MVP. Sentinels stand only on cells at least 2 steps in, so none waits at the
            // entrance.
            int[,] dist = maze.Distances();
            var spots = new List<int[]>();
            // Row-major scan: the first cell with the greatest distance wins ties and becomes the
            // MVP cell.
            int fr = 0, fc = 0, far = -1;
            for (int r = 0; r < Maze.N; r++)
                for (int c = 0; c < Maze.N; c++)
                {
                    if (dist[r, c] > far) { far = dist[r, c]; fr = r; fc = c; }
                    if (dist[r, c] >= 2) spots.Add(new int[] { r, c });
                }
            List<Tracked> alive = new List<Tracked>();
            // Eight sentinels plus 2 per extra player, each on a random eligible cell; a cell can
            // be picked more than once.
            int count = 8 + 2 * (PlayersNear(gate) - 1);
            for (int i = 0; i < count && spots.Count > 0; i++)
            {
                int[] cell = spots[UnityEngine.Random.Range(0, spots.Count)];
                GameObject pf = ZNetScene.instance.GetPrefab(d.Waves[i % d.Waves.Length]);
                if (pf != null)
                {
                    // Sentinels are level 2 + level/4, face the gate and get 1.3× the level HP.
                    Character c = SpawnAt(pf, maze.CellCenter(cell[0], cell[1]), gate, 2 + level / 4);
                    if (c != null)
                    {
                        MonsterAI ai = c.GetComponent<MonsterAI>();
                        if (ai != null) ai.SetHuntPlayer(false); // sentinela: fica no próprio tile
                        MonsterMods.Tag(c, 1.3f * LevelHp(level), LevelDmg(level), 1.5f * LevelExp(level));
                        ApplyAffixes(c, level);
                        alive.Add(Track(c));
                    }
                }
                yield return new WaitForSeconds(0.2f);
            }
            // All sentinels must die within 360 s.
            yield return Plugin.Instance.StartCoroutine(WaitClear(alive, gate, 360f, label + ": sentinelas", started, failed));
            Tracked mvp = null;
            if (!failed[0])
            {
                GameObject mpf = ZNetScene.instance.GetPrefab(d.Mvp);
                if (mpf != null)
                {
                    // The MVP has 1.5× the usual level HP and spawns in the farthest cell from the
                    // entrance.
                    Character c = SpawnAt(mpf, maze.CellCenter(fr, fc), gate, d.MvpStars + 1 + level / 4);
                    if (c != null)
                    {
                        MonsterMods.Tag(c, RagnarokValheim.Patches.EnemyScaling.MvpExtra(gate) * LevelHp(level) * 1.5f, LevelDmg(level), 2f * LevelExp(level), d.MvpTitle, "dungeon", 1.3f);
                        mvp = Track(c);
                    }
                }
                // The announcement is sent even if the MVP prefab is missing; WaitMvp then returns
                // at once and the mvp null check skips rewards.
                WorldEvents.Message(gate, 80f, "<color=#ff4040>O " + d.MvpTitle + " despertou no fundo do labirinto!</color>");
                yield return Plugin.Instance.StartCoroutine(WaitMvp(d, mvp, gate, 420f, label, started, failed));
                if (!failed[0] && mvp != null)
                {
                    GiveRewards(d, mvp.Position, level, 1, 0.45f + 0.05f * level, 0.3f, 0.15f + 0.02f * level);
                    SendRecord(gate, "dg", d.Id, level, Time.time - started, GroupNames(gate), "");
                }
            }
            if (failed[0]) WorldEvents.Message(gate, 80f, "<color=#ff6060>" + label + " falhou.</color> Tente de novo após a recarga.");
            // Leaves 8 s to pick up loot before every client removes the maze.
            yield return new WaitForSeconds(8f);
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, MazeRpc, origin, "0|0|0");
        }

        /// <summary>
        /// Four waves and the MVP against one clock of max(2, config) minutes. Each wave gets only
        /// the time left (at least 1 s). The medal is gold within 50% of the limit, silver within
        /// 75%, else bronze: with 600 s, 250 s is gold and 400 s silver.
        /// </summary>
        private static System.Collections.IEnumerator RunRift(DungeonDef d, Vector3 gate)
        {
            float started = Time.time;
            float limit = Mathf.Max(2f, RoConfig.RiftMinutes.Value) * 60f;
            List<Tracked> alive = new List<Tracked>();
            bool[] failed = new bool[1];
            string label = "Fenda do Tempo (" + d.Name + ")";
            WorldEvents.Message(gate, 60f, "<color=#d0a0ff>" + label + ": " + FormatTime(limit) + " para limpar 4 ondas e o MVP!</color>");
            for (int w = 1; w <= 4 && !failed[0]; w++)
            {
                // Rift waves are two monsters larger than normal waves and use levels 2–3.
                int count = RoConfig.DungeonWaveSize.Value + 2 + 2 * (PlayersNear(gate) - 1);
                for (int i = 0; i < count; i++)
                {
                    Character c = Spawn(d.Waves[(i + w) % d.Waves.Length], gate, UnityEngine.Random.Range(2, 4), 7f, 12f);
                    if (c != null) { MonsterMods.Tag(c, 1f, 1f, 1.2f); alive.Add(Track(c)); }
                    yield return new WaitForSeconds(0.15f);
                }
                float left = limit - (Time.time - started);
                yield return Plugin.Instance.StartCoroutine(WaitClear(alive, gate, Mathf.Max(1f, left), "Fenda: onda " + w + "/4", started, failed));
            }
            Tracked mvp = null;
            if (!failed[0])
            {
                mvp = SpawnMvp(d, gate, 1);
                float left = limit - (Time.time - started);
                yield return Plugin.Instance.StartCoroutine(WaitMvp(d, mvp, gate, Mathf.Max(1f, left), "Fenda", started, failed));
            }
            float elapsed = Time.time - started;
            if (!failed[0] && elapsed <= limit)
            {
                string medal = elapsed <= limit * 0.5f ? "Ouro" : elapsed <= limit * 0.75f ? "Prata" : "Bronze";
                Vector3 mvpPos = mvp != null ? mvp.Position : gate;
                WorldEvents.Message(gate, 80f, "<color=#d0a0ff>Fenda fechada em " + FormatTime(elapsed) + " — medalha de " + medal + "!</color>");
                // Reward level and piece count fall with the medal; gold also drops a seed.
                if (medal == "Ouro") { GiveRewards(d, mvpPos, 2, 2, 0.3f, 0.3f, 0.5f); Rewards.Spawn("RO_YggSeed", 1, mvpPos); }
                else if (medal == "Prata") GiveRewards(d, mvpPos, 1, 1, 0.3f, 0.2f, 0.25f);
                else GiveRewards(d, mvpPos, 0, 0, 0.5f, 0.1f, 0.1f);
                SendRecord(gate, "rf", d.Id, 0, elapsed, GroupNames(gate), medal);
            }
            else
                WorldEvents.Message(gate, 80f, "<color=#ff6060>A Fenda do Tempo se fechou.</color>");
        }

        /// <summary>
        /// Endless floors, starting at the checkpoint + 1 or at a saved resume floor, whichever is
        /// higher; the resume value is used up at once. Each floor spawns monsters from the tier
        /// dungeon, waits up to 180 s, pays out, then pauses 8 s, and walking away during the pause
        /// saves the next floor.
        /// </summary>
        private static System.Collections.IEnumerator RunTower(DungeonDef d, Vector3 gate)
        {
            float started = Time.time;
            int floor = Mathf.Max(CustomInt("ro_twcp") + 1, CustomInt("ro_twresume"));
            SetCustom("ro_twresume", "0");
            bool[] failed = new bool[1];
            WorldEvents.Message(gate, 60f, "<color=#ffd780>Torre sem Fim — começando no andar " + floor + "</color>");
            Vector2 baseMult = RagnarokValheim.Patches.EnemyScaling.ForBiome(Heightmap.Biome.Meadows);
            while (!failed[0])
            {
                // Ten floors per tier, capped at 7: floors 1–10 use tier 1, 11–20 tier 2, 61 and
                // up tier 7.
                int tier = Mathf.Clamp(1 + (floor - 1) / 10, 1, 7);
                DungeonDef tdef = RagnarokValheim.Data.Dungeons.ByTier(tier);
                Vector2 m = RagnarokValheim.Patches.EnemyScaling.ForBiome(tdef.Biome);
                // Biome scaling relative to Meadows, times 4% more HP per floor: floor 11 gives
                // 1.4 × the ratio. Damage grows 2% and experience 1% per floor.
                float hpF = m.x / Mathf.Max(0.1f, baseMult.x) * (1f + 0.04f * (floor - 1));
                float dmgF = m.y / Mathf.Max(0.1f, baseMult.y) * (1f + 0.02f * (floor - 1));
                float expF = 1f + 0.01f * floor;
                bool boss = floor % 10 == 0;
                var alive = new List<Tracked>();
                WorldEvents.Message(gate, 60f, "<color=#ffd780>Andar " + floor + (boss ? " — CHEFE" : "") + "</color>");
                // The floor-start record is sent only on boss floors, every 10th floor.
                if (boss) SendRecord(gate, "twst", d.Id, floor, 0f, "", "");
                if (boss)
                {
                    Character c = Spawn(tdef.Mvp, gate, tdef.MvpStars + 1, 8f, 12f);
                    if (c != null)
                    {
                        MonsterMods.Tag(c, hpF * 3f * RagnarokValheim.Patches.EnemyScaling.MvpExtra(gate), dmgF, expF * 3f, "Guardião do Andar " + floor, "tower", 1.3f);
                        alive.Add(Track(c));
                    }
                }
                // Boss floors add two monsters beside the guardian; other floors have 3 + (floor
                // mod 10)/3, so floor 7 gives 5, plus 2 per extra player.
                int count = (boss ? 2 : 3 + floor % 10 / 3) + 2 * (PlayersNear(gate) - 1);
                for (int i = 0; i < count; i++)
                {
                    Character c = Spawn(tdef.Waves[UnityEngine.Random.Range(0, tdef.Waves.Length)], gate, 1 + floor % 10 / 4, 8f, 13f);
                    if (c != null) { MonsterMods.Tag(c, hpF, dmgF, expF, null, "tower", 0f); alive.Add(Track(c)); }
                    yield return new WaitForSeconds(0.2f);
                }
                yield return Plugin.Instance.StartCoroutine(WaitClear(alive, gate, 180f, "Torre: andar " + floor, started, failed));
                if (failed[0]) break;
                Player local = Player.m_localPlayer;
                {
                    // Floor rewards appear at the local player rather than the gate.
                    Vector3 lp = local != null ? local.transform.position : gate;
                    Rewards.Spawn("Coins", 8 * floor, lp);
                    // Every fifth floor adds two ores and a 40% blue gem.
                    if (floor % 5 == 0)
                    {
                        for (int i = 0; i < 2; i++)
                            Rewards.Spawn(UnityEngine.Random.value < 0.5f ? "RO_Oridecon" : "RO_Elunium", 1, lp);
                        if (UnityEngine.Random.value < 0.4f) Rewards.Spawn("RO_BlueGem", 1, lp);
                    }
                    if (boss)
                    {
                        var set = new System.Collections.Generic.List<string>(RagnarokValheim.Data.Equipment.Sets[tdef.SetId].Pieces);
                        string id = set[UnityEngine.Random.Range(0, set.Count)];
                        Rewards.Spawn(id, 1, lp); Announce(gate, id);
                        if (UnityEngine.Random.value < 0.25f) Rewards.Spawn(RagnarokValheim.Data.WorldContent.MvpCardItem(tdef.CardId), 1, lp);
                        if (UnityEngine.Random.value < 0.3f) Rewards.Spawn("RO_YggSeed", 1, lp);
                        Rewards.Spawn("RO_MvpCore", 1, lp);
                        Rewards.Spawn("RO_ClassEmblem", 1, lp);
                        // Class pieces can drop on boss floors 20–50 and legacy pieces from floor
                        // 30 up.
                        if (floor >= MaxLevel && floor <= 50 && UnityEngine.Random.value < 0.35f)
                        { string cb = RagnarokValheim.Data.Equipment.ClassPieceFor(gate, true); Rewards.Spawn(cb, 1, lp); Announce(gate, cb); }
                        if (floor >= 30 && UnityEngine.Random.value < 0.4f)
                        { string leg = RagnarokValheim.Data.Equipment.ClassPieceFor(gate, false); Rewards.Spawn(leg, 1, lp); Announce(gate, leg); }
                    }
                }
                SendRecord(gate, "tw", d.Id, floor, Time.time - started, GroupNames(gate), "");
                floor++;
                WorldEvents.Message(gate, 60f, "<color=#ffd780>Andar " + (floor - 1) + " concluído! Próximo em 8 s (afaste-se do portal para sair).</color>");
                // Checks every second for 8 s; no local player, or one more than 60 m from the
                // gate, saves the next floor as the resume point and ends the run.
                for (int w = 0; w < 8; w++)
                {
                    yield return new WaitForSeconds(1f);
                    Player here = Player.m_localPlayer;
                    if (here == null || Vector3.Distance(here.transform.position, gate) > 60f)
                    {
                        SetCustom("ro_twresume", floor.ToString());
                        WorldEvents.Message(gate, 80f, "Você saiu da Torre no andar " + (floor - 1) + ". Na próxima vez, ela continua do andar " + floor + ".");
                        yield break;
                    }
                }
            }
            // On failure the resume point stays at 0, so the next run begins after the checkpoint.
            if (failed[0]) WorldEvents.Message(gate, 80f, "<color=#ff6060>A Torre derrotou o grupo no andar " + floor + ".</color> Na próxima, ela recomeça do checkpoint (andar " + (CustomInt("ro_twcp") + 1) + ").");
        }

        /// <summary>
        /// A scripted boss with 900 s to kill, checked once a second. The cooldown is already set
        /// when it starts, so a failed spawn ends the run without a fight.
        /// </summary>
        private static System.Collections.IEnumerator RunRaid(DungeonDef d, Vector3 gate)
        {
            float started = Time.time;
            bool[] failed = new bool[1];
            // The number of players near the gate, at least 1, sets how many shield adds spawn.
            int players = PlayersNear(gate);
            // Only warns when fewer than 3 players are near; the fight itself scales by the player
            // count through the shield adds.
            WorldEvents.Message(gate, 60f, "<color=#ff6040>O Lorde Fuling aceita o desafio!</color>" + ((3 > players) ? " (feita para 3 jogadores)" : ""));
            Character bossChar = Spawn(d.Mvp, gate, d.MvpStars + 1, 10f, 12f);
            if (bossChar == null) yield break;
            MonsterMods.Tag(bossChar, 6f * RagnarokValheim.Patches.EnemyScaling.MvpExtra(gate), 1.2f, 8f, d.MvpTitle, "raid", 1.5f);
            Tracked boss = Track(bossChar);
            var adds = new List<Tracked>();
            int phase = 1; float nextAdd = 0f, nextMeteor = 0f;
            float timeout = 900f;
            while (boss.Alive && !failed[0] && timeout > 0f)
            {
                if (Lost(gate)) { failed[0] = true; break; }
                timeout -= 1f;
                adds.RemoveAll(t => t == null || !t.Alive);
                // An unloaded boss reads as full health so no phase triggers by mistake.
                float hp = boss.C != null ? boss.C.GetHealthPercentage() : 1f;
                // The phases run in order: a shield at 70% HP (damage taken ×0.25) held up by 2 +
                // players adds, phase 3 once they are all dead, and a frenzy at 40% with a meteor
                // every 6 s and a goblin every 30 s.
                if (phase == 1 && hp <= 0.7f)
                {
                    phase = 2;
                    if (boss.C != null) MonsterMods.SetTaken(boss.C, 0.25f);
                    WorldEvents.Message(gate, 80f, "<color=#80c0ff>O Lorde Fuling ergueu um escudo! Derrote os xamãs para quebrá-lo!</color>");
                    WorldEvents.Fx(WorldEvents.FxSlam, boss.Position);
                    for (int i = 0; i < 2 + players; i++)
                    {
                        Character a = Spawn(i % 2 == 0 ? "GoblinShaman" : "Goblin", boss.Position, 2, 6f, 10f);
                        if (a != null) adds.Add(Track(a));
                    }
                }
                else if (phase == 2 && adds.Count == 0)
                {
                    phase = 3;
                    if (boss.C != null) MonsterMods.SetTaken(boss.C, 1f);
                    WorldEvents.Message(gate, 80f, "<color=#ffcc66>O escudo caiu!</color>");
                }
                // Frenzy starts its timers so the first meteor falls 3 s later and the first extra
                // goblin comes 25 s later.
                if (phase == 3 && hp <= 0.4f)
                {
                    phase = 4;
                    if (boss.C != null) { MonsterMods.MultiplyDamage(boss.C, 1.5f); boss.C.m_runSpeed *= 1.3f; boss.C.m_speed *= 1.3f; }
                    WorldEvents.Message(gate, 80f, "<color=#ff4040>O Lorde Fuling está FURIOSO! Fuja das luzes vermelhas!</color>");
                    nextMeteor = Time.time + 3f; nextAdd = Time.time + 25f;
                }
                if (phase == 4 && Time.time >= nextMeteor)
                {
                    nextMeteor = Time.time + 6f;
                    List<Player> near = new List<Player>(); Player.GetPlayersInRange(gate, 40f, near);
                    near.RemoveAll(pl => pl == null || pl.IsDead());
                    if (near.Count > 0)
                        Plugin.Instance.StartCoroutine(Meteor(near[UnityEngine.Random.Range(0, near.Count)].transform.position));
                }
                if (phase == 4 && Time.time >= nextAdd)
                {
                    nextAdd = Time.time + 30f;
                    Character g = Spawn("Goblin", boss.Position, 2, 6f, 10f);
                    if (g != null) adds.Add(Track(g));
                }
                // Frenzy shows as phase 3 with a fury tag.
                RunStatus = d.Name + ": fase " + Mathf.Min(phase, 3) + (phase == 2 ? " (escudo — xamãs: " + adds.Count + ")" : phase == 4 ? " (fúria)" : "") + " — HP " + Mathf.RoundToInt(hp * 100f) + "% — " + FormatTime(Time.time - started);
                yield return new WaitForSeconds(1f);
            }
            if (timeout <= 0f) failed[0] = true;
            if (!failed[0] && !boss.Alive)
            {
                // Falls back to the gate when the boss position is unknown.
                Vector3 pos = boss.Position != Vector3.zero ? boss.Position : gate;
                GiveRewards(d, pos, 3, 2, 0.5f, 0.4f, 0.5f);
                Rewards.Spawn("RO_YggSeed", 1, pos);
                SendRecord(gate, "dg", d.Id, 0, Time.time - started, GroupNames(gate), "");
            }
            else
            {
                WorldEvents.Message(gate, 80f, "<color=#ff6060>O Lorde Fuling venceu.</color> Tente de novo após a recarga.");
                // A failed raid removes a boss that is still alive, so it does not stay in the
                // world.
                if (boss.C != null && !boss.C.IsDead()) ZNetScene.instance.Destroy(boss.C.gameObject);
            }
            // Any remaining adds are removed whether the raid was won or lost.
            foreach (Tracked a in adds)
                if (a != null && a.C != null && !a.C.IsDead()) ZNetScene.instance.Destroy(a.C.gameObject);
        }

        /// <summary>
        /// Instance version of WaitClear: InstanceLost decides group loss, and monsters this client
        /// owns that fall more than 8 m below the floor go back to the centre of the current room.
        /// </summary>
        private static System.Collections.IEnumerator WaitRoom(List<Tracked> alive, float timeout, string status, float started, bool[] failed)
        {
            while (timeout > 0f)
            {
                alive.RemoveAll(t => t == null || !t.Alive);
                if (alive.Count == 0) break;
                if (InstanceLost()) { failed[0] = true; break; }
                foreach (Tracked t in alive)
                    if (t.C != null)
                    {
                        ZDO z = MonsterMods.Zdo(t.C);
                        if (z != null && z.IsOwner() && t.C.transform.position.y < _instOrigin.y - 8f)
                            t.C.transform.position = RoomCenter(_currentRoom) + Vector3.up * 1f;
                    }
                RunStatus = status + " — restam " + alive.Count + " — " + FormatTime(Time.time - started);
                timeout -= 1f;
                yield return new WaitForSeconds(1f);
            }
            if (timeout <= 0f) failed[0] = true;
        }

        /// <summary>
        /// Broadcasts the instance build 320 m above the gate, waits 3 s for clients to build it
        /// and arrive, then runs three rooms in order: a monster room, a mini-boss room and the
        /// boss room, each reached by WaitAdvance. The close message is always sent at the end, win
        /// or lose.
        /// </summary>
        private static System.Collections.IEnumerator RunInstance(DungeonDef d, Vector3 gate)
        {
            float started = Time.time;
            bool[] failed = new bool[1];
            // Light tint comes from the dungeon theme.
            Color tint = d.Theme == "Acolyte" ? new Color(1f, 0.95f, 0.7f)
                       : d.Theme == "Archer" ? new Color(0.6f, 0.8f, 1f) : new Color(0.7f, 0.5f, 1f);
            float ground; if (!ZoneSystem.instance.GetGroundHeight(gate, out ground)) ground = gate.y;
            // The origin sits 8 m ahead of the gate along its yaw, so room 0 is not straight above
            // the gate.
            Vector3 origin = new Vector3(gate.x, ground + InstanceHeight, gate.z)
                           + Quaternion.Euler(0f, d.SearchAngle, 0f) * Vector3.forward * 8f;
            string pld = "1|" + d.SearchAngle.ToString(CultureInfo.InvariantCulture)
                        + "|" + tint.r.ToString("0.00", CultureInfo.InvariantCulture)
                        + "|" + tint.g.ToString("0.00", CultureInfo.InvariantCulture)
                        + "|" + tint.b.ToString("0.00", CultureInfo.InvariantCulture)
                        + "|" + gate.x.ToString(CultureInfo.InvariantCulture)
                        + "|" + gate.z.ToString(CultureInfo.InvariantCulture);
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, InstanceRpc, origin, pld);
            yield return new WaitForSeconds(3f);
            // Counted after the 3 s wait so players who were teleported up are included.
            int players = Mathf.Max(1, PlayersNearInstance());
            _currentRoom = 0;
            WorldEvents.Message(origin, 200f, "<color=#ff9060>" + d.Name + " — sala 1/3</color>");
            List<Tracked> alive = new List<Tracked>();
            // Five monsters plus 2 per extra player near room 0's entrance; each has a 35% chance
            // of bringing an extra variant monster, picked by cycling VariantIds.
            for (int i = 0; i < 5 + 2 * (players - 1); i++)
            {
                Character c = SpawnOnFloor(d.Waves[i % d.Waves.Length], RoomCenter(0) + _instFwd * 4f, 7f, UnityEngine.Random.Range(1, 3));
                if (c != null)
                {
                    VariantDef v = d.VariantIds != null ? Variants.Get(d.VariantIds[i % d.VariantIds.Length]) : null;
                    if (v != null && UnityEngine.Random.value < 0.35f)
                    {
                        Character es = SpawnOnFloor(v.Base, RoomCenter(0) + _instFwd * 4f, 7f, 2);
                        if (es != null) { Variants.Make(es, v); alive.Add(Track(es)); }
                    }
                    MonsterMods.Tag(c, 1.2f, 1f, 1.3f); alive.Add(Track(c));
                }
                yield return new WaitForSeconds(0.2f);
            }
            yield return Plugin.Instance.StartCoroutine(WaitRoom(alive, 240f, d.Name + ": sala 1/3", started, failed));
            Tracked mini = null;
            if (!failed[0])
            {
                WorldEvents.Message(origin, 200f, "<color=#ffcc66>Sala limpa! Atravesse a ponte.</color>");
                // Room 2 only begins once someone reaches room 1 or 90 s pass.
                yield return Plugin.Instance.StartCoroutine(WaitAdvance(1, 90f));
                _currentRoom = 1;
                WorldEvents.Message(origin, 200f, "<color=#ff6040>Mini-chefe: " + d.MiniTitle + "!</color>");
                Character mc = SpawnOnFloor(d.MiniBoss, RoomCenter(1) + _instFwd * 5f, 2f, 3);
                if (mc != null)
                {
                    VariantDef v = Variants.Get(d.MiniVariant);
                    if (v != null) Variants.Make(mc, v);
                    MonsterMods.Tag(mc, 3.5f * RagnarokValheim.Patches.EnemyScaling.MvpExtra(origin), 1.1f, 4f, d.MiniTitle, "dungeon", 1.3f);
                    mini = Track(mc);
                }
                var miniAlive = new List<Tracked>();
                if (mini != null) miniAlive.Add(mini);
                // The mini-boss comes with 2 + players level-2 guards, and all of them must die.
                for (int i = 0; i < 2 + players; i++)
                {
                    Character c = SpawnOnFloor(d.Waves[i % d.Waves.Length], RoomCenter(1), 7f, 2);
                    if (c != null) miniAlive.Add(Track(c));
                }
                yield return Plugin.Instance.StartCoroutine(WaitRoom(miniAlive, 300f, d.Name + ": mini-chefe", started, failed));
                if (!failed[0] && mini != null)
                {
                    Vector3 mp = mini.Position != Vector3.zero ? mini.Position : RoomCenter(1);
                    // Mini-boss loot: two theme essences and a 30% rune.
                    Rewards.Spawn(RagnarokValheim.Data.ClassGear.Essence(d.Theme), 2, mp);
                    if (UnityEngine.Random.value < 0.3f) Rewards.Spawn(d.Rune, 1, mp);
                }
            }
            Tracked boss = null;
            if (!failed[0])
            {
                WorldEvents.Message(origin, 200f, "<color=#ffcc66>Mini-chefe derrotado! O chefe espera na última sala.</color>");
                yield return Plugin.Instance.StartCoroutine(WaitAdvance(2, 90f));
                _currentRoom = 2;
                Character bc = SpawnOnFloor(d.Mvp, RoomCenter(2) + _instFwd * 5f, 2f, d.MvpStars + 1);
                if (bc != null)
                {
                    VariantDef v = d.BossVariant != null ? Variants.Get(d.BossVariant) : null;
                    if (v != null) Variants.Make(bc, v);
                    MonsterMods.Tag(bc, 5f * RagnarokValheim.Patches.EnemyScaling.MvpExtra(origin), 1.2f, 6f, d.MvpTitle, "dungeon", 1.4f);
                    boss = Track(bc);
                }
                WorldEvents.Message(origin, 200f, "<color=#ff4040>Chefe: " + d.MvpTitle + "!</color>");
                // The instance origin acts as the gate, so Lost counts players within 80 m of it;
                // room 2's centre is 68 m away and therefore in range.
                yield return Plugin.Instance.StartCoroutine(WaitMvp(d, boss, origin, 480f, d.Name, started, failed));
            }
            if (!failed[0] && boss != null)
            {
                Vector3 bp = boss.Position != Vector3.zero ? boss.Position : RoomCenter(2);
                GiveRewards(d, bp, 1, 1, 0.35f, 0.25f, 0.2f);
                Rewards.Spawn(RagnarokValheim.Data.ClassGear.Essence(d.Theme), 3, bp);
                if (UnityEngine.Random.value < 0.5f) Rewards.Spawn(d.Rune, 1, bp);
                // The record is sent from the boss position, so receivers in the instance are
                // within the 90 m OnRecord check.
                SendRecord(bp, "dg", d.Id, 0, Time.time - started, GroupNames(origin), "");
            }
            else
            {
                WorldEvents.Message(origin, 300f, "<color=#ff6060>" + d.Name + " falhou.</color>");
            }
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, InstanceRpc, origin, "2");
        }
    }
}
