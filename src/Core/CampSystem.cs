/*
 * Places up to two enemy camps per biome tier around the world and drives them on the local
 * client. Update polls once a second and, once the first dungeon has a position, calls Compute,
 * which searches rings of terrain for a flat, dry spot in each tier's biome at least 300 m from
 * dungeons and earlier camps. For each camp, UpdateCamp records the sighting in the player's
 * custom data, keeps a minimap pin, shows a fire-and-light marker nearby and starts the Assault
 * coroutine within 25 m. Assault runs two timed waves and then a boss; a win sets the camp's
 * global key and builds a fire pit, shop and bed. A routed RPC shares a 600 s busy window per camp
 * across clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using RagnarokValheim.Data;
using RagnarokValheim.Patches;
using RagnarokValheim.UI;

namespace RagnarokValheim.Core
{
    /// <summary>
    /// Acampamentos inimigos. Ao explorar, o jogador avista um acampamento hostil a
    /// 250 m. Dentro de 25 m um desafio se abre: duas ondas de inimigos e depois o chefe
    /// do acampamento. Após vencer, o local vira um posto avançado
    /// permanente: fogueira, Kafra e cama.
    /// </summary>
    public class CampSystem : MonoBehaviour
    {
        /// <summary>
        /// Conquered checks, through Progression.HasKey, the same key that Assault sets as a global
        /// key on victory.
        /// </summary>
        public class Camp
        {
            public string Id;
            public int Tier;
            public Heightmap.Biome Biome;
            public Vector3 Pos;

            public string Key { get { return "ro_camp_" + Id; } }
            public bool Conquered { get { return Progression.HasKey(Key); } }
        }

        /// <summary>
        /// Static, so it outlives this component; Compute refills it and Clear empties it.
        /// </summary>
        public static readonly List<Camp> Camps = new List<Camp>();
        public static CampSystem Instance;

        /// <summary>
        /// The handler registered in GameStartPatch writes Time.time + 600 into ActiveUntil under
        /// the camp Id, on each client that receives this RPC.
        /// </summary>
        private const string ActiveRpc = "RO_CampActive";
        // estado "ataque em curso" sincronizado por RPC
        private static readonly Dictionary<string, float> ActiveUntil = new Dictionary<string, float>();

        // um bioma por nível
        private static readonly Heightmap.Biome[] Biomes =
        {
            Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp,
            Heightmap.Biome.Mountain, Heightmap.Biome.Plains, Heightmap.Biome.Mistlands,
            Heightmap.Biome.AshLands,
        };

        /// <summary>
        /// Marker objects keyed by camp Id; they are built near the camp and destroyed once it is
        /// conquered or left behind.
        /// </summary>
        private Dictionary<string, GameObject> _visuals = new Dictionary<string, GameObject>();
        /// <summary>
        /// _pins and _pinNames let UpdateCamp replace a pin only when its label changes, from enemy
        /// camp to outpost.
        /// </summary>
        private Dictionary<string, Minimap.PinData> _pins = new Dictionary<string, Minimap.PinData>();
        private Dictionary<string, string> _pinNames = new Dictionary<string, string>();
        /// <summary>
        /// Stays false until Compute runs; Clear resets it, so positions are computed again for the
        /// next player.
        /// </summary>
        private bool _ready;
        /// <summary>
        /// Countdown that limits Update's work to one pass per second.
        /// </summary>
        private float _timer;

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            _timer -= Time.deltaTime;
            if (_timer > 0f) return;
            _timer = 1f;

            Player p = Player.m_localPlayer;
            if (p == null || WorldGenerator.instance == null || ZoneSystem.instance == null ||
                ZNetScene.instance == null)
            {
                // Only a missing player clears state; missing world systems alone leave camps,
                // pins and markers in place.
                if (p == null) Clear();
                return;
            }
            // Turning camps off in config freezes updates but leaves existing pins and markers as
            // they are.
            if (!RoConfig.CampsEnabled.Value) return;
            if (!_ready)
            {
                // as masmorras precisam estar posicionadas primeiro (espaçamento)
                if (DungeonSystem.Instance == null || !DungeonSystem.Instance.HasPosition(Dungeons.All[0])) return;
                // Runs once per session; _ready then skips this branch.
                Compute();
            }

            // Every camp, near or far, is checked each second, because sighting and pins depend on
            // distance.
            foreach (Camp c in Camps) UpdateCamp(p, c);
        }

        private void Clear()
        {
            foreach (GameObject g in _visuals.Values) if (g != null) Destroy(g);
            _visuals.Clear();
            if (Minimap.instance != null) foreach (Minimap.PinData pin in _pins.Values) if (pin != null) Minimap.instance.RemovePin(pin);
            _pins.Clear();
            _pinNames.Clear();
            Camps.Clear();
            _ready = false;
        }

        // ------------------------------------------------------------------ POSIÇÕES

        private void Compute()
        {
            Camps.Clear();
            WorldGenerator wg = WorldGenerator.instance;
            float water = ZoneSystem.instance.m_waterLevel;
            List<Vector3> taken = new List<Vector3>();
            // Dungeon positions seed the taken list, so camps also keep 300 m from dungeons.
            if (DungeonSystem.Instance != null)
                foreach (DungeonDef d in Dungeons.All)
                    if (DungeonSystem.Instance.HasPosition(d)) taken.Add(DungeonSystem.Instance.PositionOf(d));

            for (int tier = 0; tier < Biomes.Length; tier++)
                for (int k = 0; k < 2; k++)
                {
                    // For tier 2, k 1 the angle is 2·51 + 25 + 180 = 307°. The two camps of a tier
                    // start on opposite sides of the centre, and each tier turns 51° further.
                    float angle = tier * 51f + 25f + k * 180f;
                    // A tier without a valid spot is skipped, so Camps can hold fewer than the 14
                    // possible entries.
                    if (!Find(wg, Biomes[tier], angle, water, taken, out Vector3 pos)) continue;
                    taken.Add(pos);
                    // Tier is stored one-based (loop tier 0 becomes 1). Id is "tier_k", for
                    // example "3_1", which gives the key "ro_camp_3_1".
                    Camps.Add(new Camp { Id = tier + "_" + k, Tier = tier + 1, Biome = Biomes[tier], Pos = pos });
                }
            _ready = true;
            Plugin.Log.LogInfo("Acampamentos inimigos posicionados: " + Camps.Count);
        }

        private static bool Find(WorldGenerator wg, Heightmap.Biome biome, float angle, float water, List<Vector3> taken, out Vector3 result)
        {
            // anéis a partir de 350 m do centro, em terreno plano e acima da água
            for (float r = 350f; r < 10000f; r += 170f)
            {
                // Points sit about 170 m apart along the ring. At r = 350 that is ceil(2π·350/170)
                // = 13 steps, never fewer than 8.
                int steps = Mathf.Max(8, Mathf.CeilToInt(2f * Mathf.PI * r / 170f));
                for (int s = 0; s < steps; s++)
                {
                    // For s = 0, 1, 2, 3, 4, side is 0, −1, +1, −2, +2, so the search fans out
                    // alternately from the preferred angle.
                    int side = (s % 2 == 0 ? 1 : -1) * ((s + 1) / 2);
                    float a = (angle + side * 360f / steps) * Mathf.Deg2Rad;
                    float x = Mathf.Cos(a) * r, z = Mathf.Sin(a) * r;
                    if (wg.GetBiome(new Vector3(x, 0f, z)) != biome) continue;
                    float h = wg.GetHeight(x, z);
                    // The spot must be at least 3 m above sea level.
                    if (h < water + 3f) continue;
                    // Flatness test: each of the four points 7 m away must lie within 2.5 m of the
                    // centre height.
                    float h1 = wg.GetHeight(x + 7f, z), h2 = wg.GetHeight(x - 7f, z);
                    float h3 = wg.GetHeight(x, z + 7f), h4 = wg.GetHeight(x, z - 7f);
                    if (Mathf.Abs(h1 - h) > 2.5f || Mathf.Abs(h2 - h) > 2.5f ||
                        Mathf.Abs(h3 - h) > 2.5f || Mathf.Abs(h4 - h) > 2.5f) continue;
                    bool blocked = false;
                    // Spacing uses horizontal distance only, with a 300 m minimum.
                    foreach (Vector3 t in taken)
                        if (Vector2.Distance(new Vector2(t.x, t.z), new Vector2(x, z)) < 300f) blocked = true;
                    if (blocked) continue;
                    // Y is the generator's height. Marker and assault code replace it with the
                    // loaded ground height when they can.
                    result = new Vector3(x, h, z);
                    return true;
                }
            }
            // Reached only after every ring from 350 m to 9870 m fails.
            result = Vector3.zero;
            return false;
        }

        // ------------------------------------------------------------------ CADA CAMPO

        private void UpdateCamp(Player p, Camp c)
        {
            // Horizontal distance, so height differences don't delay sighting or the assault.
            float dist = Vector2.Distance(
                new Vector2(p.transform.position.x, p.transform.position.z),
                new Vector2(c.Pos.x, c.Pos.z));
            bool conquered = c.Conquered;

            // avistamento
            string seenKey = "ro_campseen_" + c.Id;
            // The sighting flag lives in the character's custom data, so each character sees the
            // notice once. Conquered camps are flagged without a notice.
            if (dist < 250f && !p.m_customData.ContainsKey(seenKey))
            {
                p.m_customData[seenKey] = "1";
                if (!conquered)
                    RoPlayer.Notify("<color=#ff9060>Você avistou um acampamento inimigo (" +
                        RoPanel.BiomeName(c.Biome) + ")</color>");
            }

            // pino no minimapa
            if (p.m_customData.ContainsKey(seenKey) && Minimap.instance != null)
            {
                // Conquest changes the label, and that change triggers the pin replacement below.
                string pinName = conquered ? "Posto avançado (Kafra e cama)" : "Acampamento inimigo — " + RoPanel.BiomeName(c.Biome);
                if (!_pinNames.TryGetValue(c.Id, out string cur) || cur != pinName)
                {
                    if (_pins.TryGetValue(c.Id, out Minimap.PinData old) && old != null) Minimap.instance.RemovePin(old);
                    // Icon1 marks an outpost, Icon2 an enemy camp.
                    _pins[c.Id] = Minimap.instance.AddPin(c.Pos, conquered ? Minimap.PinType.Icon1 : Minimap.PinType.Icon2,
                        pinName, false, false);
                    _pinNames[c.Id] = pinName;
                }
            }

            // visual e posto conquistado
            _visuals.TryGetValue(c.Id, out GameObject vis);
            // A marker is built within 150 m only if none exists and the zone is loaded. It is
            // removed beyond 250 m, so between 150 and 250 m an existing marker stays and no new
            // one is built.
            if (!conquered && dist < 150f && vis == null && ZoneSystem.instance.IsZoneLoaded(c.Pos))
            {
                // If no ground height is available, the generator height found by Find is used.
                if (!ZoneSystem.instance.GetGroundHeight(c.Pos, out float gh)) gh = c.Pos.y;
                GameObject holder = new GameObject("RO_Camp_" + c.Id);
                holder.transform.position = new Vector3(c.Pos.x, gh, c.Pos.z);
                // The marker still gets its light when the fire pit copy can't be made.
                GameObject fire = DungeonSystem.LocalCopy("fire_pit", holder.transform.position, Quaternion.identity);
                if (fire != null)
                {
                    fire.transform.SetParent(holder.transform, true);
                    // Children named _enabled and _enabled_high are activated so the copied pit
                    // shows as lit.
                    foreach (Transform t in fire.GetComponentsInChildren<Transform>(true))
                        if (t.name == "_enabled" || t.name == "_enabled_high") t.gameObject.SetActive(true);
                }
                GameObject lightGo = new GameObject("light"); lightGo.transform.SetParent(holder.transform, false);
                lightGo.transform.localPosition = Vector3.up * 2f;
                Light l = lightGo.AddComponent<Light>(); l.type = LightType.Point; l.color = new Color(1f, 0.45f, 0.2f);
                l.range = 10f; l.intensity = 2f; l.shadows = LightShadows.None;
                _visuals[c.Id] = holder;
            }
            else if ((conquered || dist > 250f) && vis != null)
            {
                // Conquest or distance beyond 250 m removes the marker.
                Destroy(vis);
                _visuals.Remove(c.Id);
            }

            // ATAQUE: ao chegar a 25 m, inicia o desafio
            bool active = ActiveUntil.TryGetValue(c.Id, out float until) && Time.time < until;
            // An assault starts only if the camp is unconquered and not flagged, the player is
            // alive within 25 m, and no dungeon run or invasion is under way.
            if (!conquered && !active && dist < 25f && !p.IsDead() && DungeonSystem.ActiveRun == null && !WorldEvents.InvasionActive)
            {
                // The busy flag sent to every client is what keeps later ticks from starting a
                // second assault during the 600 s window.
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, ActiveRpc, c.Id);
                StartCoroutine(Assault(c));
            }
        }

        private IEnumerator Assault(Camp c)
        {
            DungeonDef tierDef = Dungeons.ByTier(c.Tier);
            Vector3 place = c.Pos;
            // Spawns and messages use the loaded ground height when it is known.
            if (ZoneSystem.instance.GetGroundHeight(place, out float gh)) place.y = gh;

            WorldEvents.Message(place, 80f, "<color=#ff9060>Os defensores do acampamento atacam!</color>");

            var alive = new List<Character>();
            bool fail = false;
            for (int wave = 1; wave <= 2 && !fail; wave++)
            {
                // Four enemies per wave, plus two for each extra nearby player: 1 player gives 4,
                // 3 players give 8.
                int count = 4 + 2 * (EnemyScaling.PlayersNear(place) - 1);
                for (int i = 0; i < count; i++)
                {
                    Character m = DungeonSystem.Spawn(tierDef.Waves[UnityEngine.Random.Range(0, tierDef.Waves.Length)],
                        place, wave + 1, 6f, 14f);
                    // Enemies that fail to spawn are not tracked and don't count toward the wave.
                    if (m != null) { MonsterMods.Tag(m, 1.0f, 1.0f, 1.2f, null, "camp", 0f); alive.Add(m); }
                    // Spawns are spread 0.25 s apart.
                    yield return new WaitForSeconds(0.25f);
                }
                // Each wave has 180 s, checked once per second.
                float t = 180f;
                while (t > 0f)
                {
                    // Destroyed or dead enemies leave the list; an empty list ends the wave early
                    // with t still above zero.
                    alive.RemoveAll(x => x == null || x.IsDead());
                    if (alive.Count == 0) break;
                    Player p = Player.m_localPlayer;
                    // The assault fails if the local player is gone, dead or more than 90 m from
                    // the camp.
                    if (p == null || p.IsDead() || Vector3.Distance(p.transform.position, place) > 90f) { fail = true; break; }
                    DungeonSystem.RunStatus = "Acampamento: onda " + wave + "/2 — restam " + alive.Count;
                    t -= 1f;
                    yield return new WaitForSeconds(1f);
                }
                // Only a timeout or an earlier failure reaches here with fail set; a cleared wave
                // leaves t above zero.
                if (t <= 0f) fail = true;
            }

            // o líder do acampamento
            Character mvp = null;
            if (!fail)
            {
                // The boss gets its dungeon stars plus one, capped at 3.
                mvp = DungeonSystem.Spawn(tierDef.Mvp, place, Mathf.Min(tierDef.MvpStars + 1, 3), 6f, 10f);
                if (mvp != null)
                {
                    // Random.Range on ints excludes the upper bound, so the affix is 1, 2 or 3.
                    MonsterMods.MakeElite(mvp, (EliteAffix)UnityEngine.Random.Range(1, 4));
                    MonsterMods.Tag(mvp, 1.5f * EnemyScaling.MvpExtra(place), 1.0f, 2.0f, "Chefe do Acampamento", "camp", 1.2f);
                }
                WorldEvents.Message(place, 80f, "<color=#ff4040>O Chefe do Acampamento apareceu!</color>");
                // The waves may take most of the 600 s, so the camp is flagged again for the boss fight.
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, ActiveRpc, c.Id);
                // The boss fight has 300 s under the same distance and death rules.
                float t = 300f;
                while (mvp != null && !mvp.IsDead() && t > 0f)
                {
                    Player p = Player.m_localPlayer;
                    if (p == null || p.IsDead() || Vector3.Distance(p.transform.position, place) > 90f) { fail = true; break; }
                    DungeonSystem.RunStatus = "Acampamento: chefe";
                    t -= 1f;
                    yield return new WaitForSeconds(1f);
                }
                if (t <= 0f) fail = true;
            }
            // Cleared on both outcomes so the status line doesn't linger.
            DungeonSystem.RunStatus = "";

            if (fail)
            {
                // The wait before a retry comes from the 600 s ActiveUntil window started by the
                // last RPC.
                WorldEvents.Message(place, 90f, "<color=#ff6060>O acampamento resistiu.</color> Volte em 10 minutos.");
            }
            else
            {
                // CAMPO CONQUISTADO — sincronizado com o mundo, visível a todos os jogadores
                ZoneSystem.instance.SetGlobalKey(c.Key);
                WorldEvents.Message(place, 90f, "<color=#ffd700>Acampamento conquistado! Agora é um posto avançado com Kafra e cama.</color>");
                Journal.CountNear(place, 90f, "camp");
                // Coins scale with tier: a tier 3 camp drops 240.
                Rewards.Spawn("Coins", 80 * c.Tier, place);
                // Two refining drops, each 50/50 between the two items, plus a 50% chance of a
                // treasure map.
                for (int i = 0; i < 2; i++)
                    Rewards.Spawn(UnityEngine.Random.value < 0.5f ? "RO_Oridecon" : "RO_Elunium", 1, place);
                if (UnityEngine.Random.value < 0.5f) Rewards.Spawn("RO_TreasureMap", 1, place);

                // O POSTO AVANÇADO: peças nativas, com o jogador atual como construtor.
                Build("fire_pit", place, 0f);
                // Shop and bed are offset from the fire pit and turned to face it.
                Build("RO_KafraShop", place + new Vector3(4f, 0f, 0f), 270f);
                Build("bed", place + new Vector3(-3.5f, 0f, 2f), 90f);
            }
        }

        // ------------------------------------------------------------------ PEÇAS PERSISTENTES DO POSTO
        // Construídas como Piece (peça nativa), com o jogador atual como dono.

        private static void SetCreator(Piece piece)
        {
            // Without a Game instance there is no profile to take the ID from, so the piece keeps
            // no creator.
            if (piece == null || Game.instance == null) return;
            try
            {
                // The method is found by name, and its parameter list is filled to whatever length
                // it has.
                MethodInfo set = AccessTools.Method(typeof(Piece), "SetCreator");
                if (set == null) return;
                ParameterInfo[] prms = set.GetParameters();
                object[] args = new object[prms.Length];
                // The first parameter receives the local profile's player ID.
                args[0] = Game.instance.GetPlayerProfile().GetPlayerID();
                for (int i = 1; i < prms.Length; i++)
                {
                    Type t = prms[i].ParameterType;
                    // Extra parameters get their type's default unless a platform user ID of
                    // matching type is found.
                    object val = t.IsValueType ? Activator.CreateInstance(t) : null;
                    // parâmetro de ID de plataforma, se existir
                    MethodInfo idm = AccessTools.Method(typeof(Game), "GetPlatformUserID")
                                     ?? AccessTools.Method(typeof(PlayerProfile), "GetPlatformUserID");
                    // GetPlatformUserID is looked up on Game, then on PlayerProfile, and called
                    // statically or on the matching instance.
                    if (idm != null && idm.ReturnType == t)
                        val = idm.IsStatic
                            ? idm.Invoke(null, null)
                            : idm.Invoke(idm.DeclaringType == typeof(Game)
                                ? (object)Game.instance : Game.instance.GetPlayerProfile(), null);
                    args[i] = val;
                }
                // Any reflection failure is logged and the piece stays without a creator.
                set.Invoke(piece, args);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Dono do posto: " + e.Message); }
        }

        private static void Build(string prefabName, Vector3 pos, float yaw)
        {
            // A prefab missing from the scene is skipped with a warning, and the other pieces are
            // still built.
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
            if (prefab == null) { Plugin.Log.LogWarning("Peça não encontrada: " + prefabName); return; }
            // Each piece is dropped to the loaded ground at its own offset.
            if (ZoneSystem.instance.GetGroundHeight(pos, out float gh)) pos.y = gh;
            // Placed as a normal scene object, so the outpost takes the pieces' own behaviour.
            GameObject go = GameObject.Instantiate(prefab, pos, Quaternion.Euler(0f, yaw, 0f));
            SetCreator(go.GetComponent<Piece>());
        }

        // ------------------------------------------------------------------ RPC DE EVENTO

        [HarmonyPatch(typeof(Game), "Start")]
        private static class GameStartPatch
        {
            /// <summary>
            /// Registering in the Game.Start postfix puts the handler in place before any camp can
            /// send the RPC.
            /// </summary>
            private static void Postfix()
            {
                ZRoutedRpc.instance.Register<string>(ActiveRpc, new Action<long, string>((s, id) =>
                {
                    // Each receipt restarts the window at 600 s from now; Assault sends one at the
                    // start and one when the boss appears.
                    ActiveUntil[id] = Time.time + 600f;
                }));
            }
        }
    }
}
