/*
 * Starts the mod when BepInEx loads it: binds config, defers content registration until vanilla
 * prefabs exist, registers commands, attaches the runtime components and applies the Harmony
 * patches in this assembly. The Harmony instance is kept so OnDestroy can remove those patches.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Utils;

namespace RagnarokValheim
{
    [BepInPlugin(Guid, ModName, Version)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Guid also names the Harmony instance, so UnpatchSelf removes only patches made under
        /// this ID.
        /// </summary>
        public const string Guid = "dallator.ragnarokvalheim";
        public const string ModName = "RagnarokValheim";
        public const string Version = "0.14.0";

        /// <summary>
        /// Both statics are set in Awake and stay null until then.
        /// </summary>
        public static Plugin Instance;
        public static ManualLogSource Log;

        private HarmonyLib.Harmony _harmony;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            // Config is bound first so the components and patches added below can read it.
            RoConfig.Bind(Config);

            // Os IDs/hashes de prefabs do vanilla só ficam disponíveis quando o Valheim
            // termina de carregar — registrar nossos stations antes disso dá hash zero
            // e eles não aparecem no jogo.
            Jotunn.Managers.PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsAvailable;

            Core.Commands.Register();

            // Each component lives on the plugin's own GameObject and shares its lifetime.
            gameObject.AddComponent<UI.RoGui>();
            gameObject.AddComponent<UI.RoHud>();
            gameObject.AddComponent<Core.DungeonSystem>();
            gameObject.AddComponent<Core.QualityOfLife>();
            gameObject.AddComponent<UI.PartyHud>();
            gameObject.AddComponent<Core.WorldEvents>();
            gameObject.AddComponent<Core.CampSystem>();
            gameObject.AddComponent<Core.Marker>();
            gameObject.AddComponent<Core.SongAura>();
            gameObject.AddComponent<Core.RefineGlow>();
            gameObject.AddComponent<Core.TowerAura>();
            gameObject.AddComponent<UI.RewardGui>();
            gameObject.AddComponent<UI.MapCoords>();
            gameObject.AddComponent<Core.Measure>();
            gameObject.AddComponent<Core.RoTicker>();

            _harmony = new HarmonyLib.Harmony(Guid);
            _harmony.PatchAll(typeof(Plugin).Assembly);

            Log.LogInfo($"{ModName} {Version} carregado.");
        }

        private void OnVanillaPrefabsAvailable()
        {
            Content.RoItems.Register();
            Content.CardItems.Register();
            Content.Stations.Register();
            Content.SkillStatusEffects.Register();
            Content.EquipItems.Register();
            // The export failure is caught and logged so the unsubscribe below still runs.
            try { Log.LogInfo($"Wiki do mod salva em: {Core.WikiExport.Export()}"); }
            catch (System.Exception e) { Log.LogWarning($"Não foi possível salvar a wiki: {e.Message}"); }
            // Unsubscribing makes registration run once even if the event fires again.
            Jotunn.Managers.PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsAvailable;
        }

        private void OnDestroy()
        {
            // The null check covers Awake failing before the Harmony instance was created.
            if (_harmony != null) _harmony.UnpatchSelf();
        }
    }
}
