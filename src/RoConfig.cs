/*
 * Declares every mod setting as a static BepInEx config entry, grouped into numbered sections, and
 * adds the input and parsing helpers built on them. Bind must run before any entry's Value is
 * read, because the fields stay null until then. Hotkeys are read through KeyDown and Pressed,
 * which rely on PollMouse sampling the mouse once per frame. Refine rates are parsed from their
 * string entry on demand and cached until that string changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using UnityEngine;

namespace RagnarokValheim
{
    /// <summary>
    /// Configurações do mod (arquivo do BepInEx) e as teclas de atalho. As entradas ficam nulas
    /// até Plugin.Awake chamar Bind; quem lê .Value lê sempre o valor atual, então as mudanças
    /// feitas pela página Servidor ou no arquivo valem na hora.
    /// </summary>
    public static class RoConfig
    {
        // 1 - Geral
        public static ConfigEntry<string> Difficulty;
        public static ConfigEntry<bool> CastTimes, FreeTeleport, DirectLoot, ConvertCoins;
        // 2 - Interface
        public static ConfigEntry<bool> ShowHud, ShowQuestTracker, ShowPartyHud, MapCoords;
        public static ConfigEntry<float> UiScale, HudOffsetY;
        // 3 - Teclas
        public static readonly ConfigEntry<KeyboardShortcut>[] SkillKeys = new ConfigEntry<KeyboardShortcut>[Core.SkillSystem.HotbarSize];
        public static ConfigEntry<KeyboardShortcut> HotbarPageKey, StatusKey, MarkerKey, LightKey;
        // 4 - Experiência e zeny
        public static ConfigEntry<float> ExpRate, ExpPerHp, BossExpMultiplier, JobExpRatio, ExpCurveMultiplier,
            PartyExpBonus, ShareRange, ZenyPerExp, ZenyRate;
        public static ConfigEntry<bool> SplitZeny;
        // 5 - Atributos
        public static ConfigEntry<float> AspdPerAgi, MaxAttackSpeed, DrawPerAgi, MaxDrawSpeed, CritMultiplier,
            OffenseStatScale, DefenseStatScale, MaxFlee, MaxVitReduction, HpPerLevel, SpBase, SpPerLevel, SpPerInt;
        // 6 - Regeneração e habilidades
        public static ConfigEntry<float> HpRegenPerSec, SpRegenPerSec, SpRegenPerInt, RegenDelay, SkillSpCostMultiplier, SupportRange;
        // 7 - Monstros e grupo
        public static ConfigEntry<string> BiomeScaling;
        public static ConfigEntry<float> BossHpMultiplier, BossHpPerPlayer, GroupHpPerPlayer, GroupDmgPerPlayer, GroupRange, EliteChance;
        public static ConfigEntry<bool> CampsEnabled;
        // 8 - Eventos e drops
        public static ConfigEntry<bool> WanderingMvpEnabled, InvasionsEnabled;
        public static ConfigEntry<float> WanderingMvpMinutes, WanderingMvpDurationMinutes, BloodMoonChance, InvasionChance,
            CardDropChance, MvpCardDropChance, EquipDropMultiplier, RefineMaterialDropChance;
        // 9 - Masmorras e equipamentos
        public static ConfigEntry<float> DungeonCooldownMinutes, RaidCooldownMinutes, RiftMinutes, CardRemovalCostMultiplier;
        public static ConfigEntry<string> DungeonCooldowns, RefineRates;
        public static ConfigEntry<int> DungeonWaveSize, RefineZenyBase, WeaponSecondSlotQuality;
        // 10 - Alimentos
        public static ConfigEntry<float> FoodStartHp, FoodStartStamina, FoodOtherBiomesFactor, FoodEatCooldown, FoodInstantRestore;
        public static ConfigEntry<string> FoodExtraAllowed;
        // 11 - Conveniências
        public static ConfigEntry<bool> HarvestToInventory, ShowEnemiesOnMap;
        public static ConfigEntry<float> EnemyMapRange, LightRange, LightIntensity, StackMultiplier, CarryWeightMultiplier,
            KafraTeleportCostPer20m;

        /// <summary>
        /// Kept by Bind so E and R bind into the same file.
        /// </summary>
        private static ConfigFile _file;

        /// <summary>
        /// Binds with no acceptable range, so whatever value the file holds is used as written.
        /// </summary>
        private static ConfigEntry<T> E<T>(string section, string key, T def, string desc) => _file.Bind(section, key, def, desc);

        /// <summary>Entries the server page steps get the page's range, so the file cannot go past it either.</summary>
        private static ConfigEntry<float> R(string section, string key, float def, float min, float max, string desc) =>
            _file.Bind(section, key, def, new ConfigDescription(desc, new AcceptableValueRange<float>(min, max)));

        /// <summary>
        /// Section and key strings are what the config file stores; renaming one makes BepInEx
        /// create a fresh entry at its default and ignore the old saved value. DefaultRates is
        /// already set when this runs, because static field initializers finish before any static
        /// method is called.
        /// </summary>
        public static void Bind(ConfigFile config)
        {
            _file = config;
            string s = "1 - Geral";
            // Stored as free text; the three names appear only in the description, and nothing
            // here checks them.
            Difficulty = E(s, "Dificuldade", "Normal", "Dificuldade do mundo: Normal, Pesadelo ou Valhalla.");
            CastTimes = E(s, "TempoDeConjuracao", true, "As magias fortes (com gema) têm tempo de conjuração.");
            FreeTeleport = E(s, "TeleporteLivre", false, "Teleporte sem limite de itens.");
            DirectLoot = E(s, "SaqueDireto", false, "O saque vai direto para o inventário de quem matou.");
            ConvertCoins = E(s, "ConverterMoedas", true, "O ouro do inventário vira zeny.");

            s = "2 - Interface";
            ShowHud = E(s, "MostrarHud", true, "Mostra a barra de habilidades e de EXP.");
            ShowQuestTracker = E(s, "MostrarMissoes", true, "Mostra o rastreador de missões.");
            ShowPartyHud = E(s, "MostrarGrupo", true, "Mostra o quadro do grupo.");
            MapCoords = E(s, "CoordenadasNoMapa", true, "Mostra as coordenadas no mapa grande.");
            UiScale = E(s, "EscalaInterface", 1f, "Escala das janelas e da barra (mínimo 0,5).");
            HudOffsetY = E(s, "AlturaHud", 0f, "Distância da barra de habilidades até a borda de baixo (px).");

            s = "3 - Teclas";
            // One entry per hotbar slot, defaulting to Alt plus the digit row: slot 1 is
            // LeftAlt+Alpha1 and slot 3 is LeftAlt+Alpha3.
            for (int i = 0; i < Core.SkillSystem.HotbarSize; i++)
                SkillKeys[i] = E(s, "AtalhoEspaco" + (i + 1), new KeyboardShortcut(KeyCode.Alpha1 + i, KeyCode.LeftAlt),
                    "Tecla do espaço " + (i + 1) + " da barra de habilidades.");
            HotbarPageKey = E(s, "TeclaTrocarPagina", new KeyboardShortcut(KeyCode.Alpha0, KeyCode.LeftAlt), "Troca a página da barra de habilidades.");
            StatusKey = E(s, "TeclaStatus", new KeyboardShortcut(KeyCode.K), "Abre o painel de status e habilidades.");
            MarkerKey = E(s, "TeclaMarcador", new KeyboardShortcut(KeyCode.Mouse2), "Marca o ponto ou inimigo para o grupo.");
            LightKey = E(s, "TeclaLuz", new KeyboardShortcut(KeyCode.L), "Liga e desliga a luz pessoal.");

            s = "4 - Experiência e zeny";
            ExpRate = E(s, "TaxaExp", 1f, "Multiplicador geral de EXP.");
            ExpPerHp = R(s, "ExpPorHp", 1f, 0.05f, 5f, "EXP de base por ponto de HP máximo do monstro.");
            BossExpMultiplier = E(s, "MultiplicadorExpChefe", 2f, "Multiplicador de EXP dos chefes.");
            JobExpRatio = E(s, "ProporcaoExpClasse", 0.5f, "EXP de classe = EXP de base × este valor.");
            ExpCurveMultiplier = E(s, "MultiplicadorCurvaExp", 1f, "Multiplica a EXP necessária por nível.");
            PartyExpBonus = E(s, "BonusExpGrupo", 0.2f, "Bônus de EXP por membro extra do grupo.");
            ShareRange = E(s, "AlcanceDivisao", 50f, "Distância (m) para dividir EXP e zeny de um abate.");
            SplitZeny = E(s, "DividirZeny", true, "Divide o zeny do abate entre o grupo.");
            ZenyPerExp = E(s, "ZenyPorExp", 0.5f, "Zeny por ponto de EXP do abate.");
            ZenyRate = R(s, "TaxaZeny", 1f, 0.1f, 10f, "Multiplicador geral de zeny.");

            s = "5 - Atributos";
            AspdPerAgi = E(s, "VelAtaquePorAgi", 0.25f, "Velocidade de ataque (%) por ponto de AGI.");
            MaxAttackSpeed = E(s, "VelAtaqueMax", 1.6f, "Multiplicador máximo da velocidade de ataque.");
            DrawPerAgi = E(s, "VelArcoPorAgi", 0.4f, "Velocidade para puxar o arco (%) por ponto de AGI.");
            MaxDrawSpeed = E(s, "VelArcoMax", 1.8f, "Multiplicador máximo da velocidade do arco.");
            CritMultiplier = E(s, "MultiplicadorCritico", 1.4f, "Dano do crítico (sem o bônus da LUK).");
            OffenseStatScale = E(s, "EscalaAtaque", 1f, "Escala do dano vindo dos atributos.");
            DefenseStatScale = E(s, "EscalaDefesa", 1f, "Escala da esquiva e da redução de dano dos atributos.");
            MaxFlee = E(s, "EsquivaMax", 0.3f, "Esquiva máxima da AGI (0 a 1).");
            MaxVitReduction = E(s, "ReducaoVitMax", 0.35f, "Redução de dano máxima da VIT (0 a 1).");
            HpPerLevel = E(s, "HpPorNivel", 2f, "HP extra por nível de base (× fator da classe).");
            SpBase = E(s, "SpBase", 10f, "SP inicial antes do nível.");
            SpPerLevel = E(s, "SpPorNivel", 5f, "SP por nível de base (× fator da classe).");
            SpPerInt = E(s, "SpPorInt", 0f, "SP fixo extra por ponto de INT.");

            s = "6 - Regeneração e habilidades";
            HpRegenPerSec = E(s, "RegenHpPorSeg", 0.003f, "Fração do HP máximo regenerada por segundo.");
            SpRegenPerSec = E(s, "RegenSpPorSeg", 0.004f, "Fração do SP máximo regenerada por segundo.");
            SpRegenPerInt = E(s, "RegenSpPorInt", 0.025f, "SP por segundo por ponto de INT.");
            RegenDelay = E(s, "AtrasoRegen", 5f, "Segundos sem regeneração depois de levar dano ou gastar SP.");
            SkillSpCostMultiplier = E(s, "MultiplicadorCustoSp", 1f, "Multiplicador do custo de SP das habilidades.");
            SupportRange = E(s, "AlcanceSuporte", 20f, "Alcance (m) de curas, canções e bônus de grupo.");

            s = "7 - Monstros e grupo";
            BiomeScaling = E(s, "EscalaPorBioma", "", "HP/dano dos inimigos por bioma, ex.: Swamp=1.5/1.2,Plains=2/1.5");
            BossHpMultiplier = E(s, "MultiplicadorHpChefe", 2f, "Multiplicador de HP dos chefes.");
            BossHpPerPlayer = E(s, "HpChefePorJogador", 0.5f, "HP extra dos chefes por jogador extra por perto.");
            GroupHpPerPlayer = E(s, "HpPorJogador", 0.3f, "HP extra dos inimigos por jogador extra por perto.");
            GroupDmgPerPlayer = E(s, "DanoPorJogador", 0.1f, "Dano extra dos inimigos por jogador extra por perto.");
            GroupRange = E(s, "AlcanceGrupo", 40f, "Distância (m) em que os jogadores contam para a escala.");
            EliteChance = R(s, "ChanceElite", 0.05f, 0f, 0.5f, "Chance de um monstro comum nascer Elite.");
            CampsEnabled = E(s, "Acampamentos", true, "Acampamentos de inimigos.");

            s = "8 - Eventos e drops";
            WanderingMvpEnabled = E(s, "MvpsErrantes", true, "MVPs errantes.");
            WanderingMvpMinutes = E(s, "IntervaloMvpErrante", 30f, "Intervalo médio entre MVPs errantes (min).");
            WanderingMvpDurationMinutes = E(s, "DuracaoMvpErrante", 10f, "Quanto tempo o MVP errante fica (min).");
            BloodMoonChance = R(s, "ChanceLuaDeSangue", 0.1f, 0f, 1f, "Chance por noite de Lua de Sangue.");
            InvasionsEnabled = E(s, "Invasoes", true, "Invasões noturnas nas bases.");
            InvasionChance = R(s, "ChanceInvasao", 0.25f, 0f, 1f, "Chance por noite de invasão em cada base.");
            CardDropChance = R(s, "ChanceCarta", 0.005f, 0f, 0.2f, "Chance de carta por abate.");
            MvpCardDropChance = E(s, "ChanceCartaMvp", 0.1f, "Chance de carta dos chefes e MVPs.");
            EquipDropMultiplier = R(s, "MultiplicadorDropEquip", 1f, 0f, 10f, "Multiplicador do drop de equipamentos raros.");
            RefineMaterialDropChance = E(s, "ChanceMaterialRefino", 0.05f, "Chance de Oridecon/Elunium por abate comum.");

            s = "9 - Masmorras e equipamentos";
            DungeonCooldownMinutes = R(s, "RecargaPadrao", 60f, 0f, 240f, "Recarga das masmorras por jogador (min).");
            RaidCooldownMinutes = R(s, "RecargaRaide", 120f, 0f, 480f, "Recarga da raide (min).");
            DungeonCooldowns = E(s, "RecargaPorMasmorra", "rift=30", "Recarga por masmorra (min), ex.: raid=120,rift=30 (rift vale para as fendas).");
            DungeonWaveSize = E(s, "MonstrosPorOnda", 5, "Monstros por onda (+2 por jogador extra).");
            RiftMinutes = E(s, "TempoFenda", 15f, "Tempo da Fenda do Tempo (min, mínimo 2).");
            // The default is built from DefaultRates and reads
            // "100,100,100,100,90,70,50,35,20,10"; GetRefineRates parses it back.
            RefineRates = E(s, "ChancesDeRefino", string.Join(",", DefaultRates), "Chance (%) de refinar a partir de +0, +1, ... +9.");
            RefineZenyBase = E(s, "ZenyBaseRefino", 100, "Zeny base do refino.");
            WeaponSecondSlotQuality = E(s, "QualidadeSegundoSlot", 3, "Qualidade da arma que dá o 2º slot de carta.");
            CardRemovalCostMultiplier = E(s, "MultiplicadorCustoRemoverCarta", 1f, "Multiplicador do custo para remover cartas.");

            s = "10 - Alimentos";
            FoodStartHp = E(s, "HpInicial", 25f, "Bônus permanente de HP antes de provar alimentos.");
            FoodStartStamina = E(s, "StaminaInicial", 25f, "Bônus permanente de stamina antes de provar alimentos.");
            FoodOtherBiomesFactor = E(s, "FatorOutrosBiomas", 0.5f, "Peso dos outros biomas no bônus permanente.");
            FoodEatCooldown = E(s, "RecargaComer", 10f, "Segundos entre uma comida e outra.");
            FoodInstantRestore = E(s, "CuraImediata", 0.5f, "Fração da comida restaurada na hora.");
            FoodExtraAllowed = E(s, "AlimentosDeOutrosMods", "", "Prefabs de comida de outros mods aceitos, separados por vírgula.");

            s = "11 - Conveniências";
            HarvestToInventory = E(s, "ColheitaNoInventario", true, "O que você colhe vai direto para o inventário.");
            ShowEnemiesOnMap = E(s, "InimigosNoMapa", true, "Mostra os inimigos próximos no mapa.");
            EnemyMapRange = E(s, "AlcanceInimigosNoMapa", 50f, "Distância (m) dos inimigos mostrados no mapa.");
            LightRange = E(s, "AlcanceLuz", 10f, "Alcance da luz pessoal (m).");
            LightIntensity = E(s, "IntensidadeLuz", 1.5f, "Intensidade da luz pessoal.");
            StackMultiplier = E(s, "MultiplicadorPilha", 1f, "Multiplicador do tamanho das pilhas (mínimo 1).");
            CarryWeightMultiplier = E(s, "MultiplicadorPeso", 1.5f, "Multiplicador do peso máximo.");
            KafraTeleportCostPer20m = E(s, "CustoTeleportePor20m", 1f, "Zeny do teleporte Kafra a cada 20 m.");
        }

        // ------------------------------------------------------------ teclas

        /// <summary>Alt, Ctrl and Shift; either side counts as the group, as the key capture stores them.</summary>
        private static readonly KeyCode[][] ModGroups =
        {
            new[] { KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.AltGr },
            new[] { KeyCode.LeftControl, KeyCode.RightControl },
            new[] { KeyCode.LeftShift, KeyCode.RightShift },
        };

        /// <summary>
        /// Current and previous samples for Mouse0 to Mouse6, written only by PollMouse.
        /// </summary>
        private static readonly bool[] MouseNow = new bool[7], MousePrev = new bool[7];
        /// <summary>
        /// All KeyCode values, filled on the first LogOsKeys call.
        /// </summary>
        private static KeyCode[] _allKeys;
        /// <summary>
        /// Last set of keys LogOsKeys reported, so the log repeats only when the set changes.
        /// </summary>
        private static string _osKeys = "";

        /// <summary>
        /// True on the frame the main key (or mouse button) goes down while the shortcut's
        /// modifiers are held; other keys held do not matter, so a skill still fires while Shift
        /// is held to run. An unbound shortcut (None) never fires.
        /// </summary>
        public static bool KeyDown(KeyboardShortcut k)
        {
            // The main key must go down this frame; holding it does not fire again on later
            // frames.
            if (k.MainKey == KeyCode.None || !Pressed(k.MainKey)) return false;
            foreach (var m in k.Modifiers)
                if (!Held(m)) return false;
            return true;
        }

        /// <summary>A modifier counts as held when either side of its group is down.</summary>
        private static bool Held(KeyCode m)
        {
            // A stored LeftAlt is also satisfied by RightAlt or AltGr, since Array.Exists tests
            // every key in the group.
            foreach (var g in ModGroups)
                if (Array.IndexOf(g, m) >= 0) return Array.Exists(g, Input.GetKey);
            // Keys outside the groups must be down themselves.
            return Input.GetKey(m);
        }

        /// <summary>Key pressed this frame. Mouse buttons are read from the PollMouse samples.</summary>
        public static bool Pressed(KeyCode key)
        {
            // Offset from Mouse0: Mouse2 gives 2 and reads the sampled state. Keys below Mouse0
            // give a negative index and keys past Mouse6 one that is too large, and both go to
            // Input.GetKeyDown.
            int b = key - KeyCode.Mouse0;
            // A press is the sample where the button is down after a previous sample that saw it
            // up.
            if (b >= 0 && b < MouseNow.Length) return MouseNow[b] && !MousePrev[b];
            return Input.GetKeyDown(key);
        }

        /// <summary>
        /// Samples the mouse buttons; RoHud calls it first thing in every Update, so a press is
        /// seen for the one frame between the sample that saw it up and the one that sees it down.
        /// </summary>
        public static void PollMouse()
        {
            // Calling this twice in one frame copies the new state into Prev and hides the press
            // from Pressed.
            for (int i = 0; i < MouseNow.Length; i++)
            {
                MousePrev[i] = MouseNow[i];
                MouseNow[i] = Input.GetMouseButton(i);
            }
        }

        /// <summary>
        /// While a hotbar key is being captured, logs the keys seen down, once each time the set
        /// changes, so a key that is never taken can be found in the log.
        /// </summary>
        public static void LogOsKeys()
        {
            // Cached because Enum.GetValues builds a new array on each call.
            if (_allKeys == null) _allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
            var down = new List<string>();
            foreach (var k in _allKeys)
                if (k != KeyCode.None && (int)k < 330 && Input.GetKey(k)) down.Add(k.ToString());
            // Keys are listed in KeyCode enum order, so the same set of keys always yields the
            // same string.
            string now = string.Join(" + ", down);
            if (now == _osKeys) return;
            _osKeys = now;
            // Releasing every key resets the saved set without logging, so pressing the same keys
            // again logs them anew.
            if (now != "") Plugin.Log.LogInfo("Teclas vistas: " + now);
        }

        /// <summary>
        /// Label that fits a hotbar slot: modifiers as A/C/S, "Alpha1" as "1", "Keypad1" as "N1",
        /// Mouse2 as "M3" (buttons count from 1), other names over 5 letters lose their vowels
        /// ("Backspace" → "Bckspc"). "A+1" is LeftAlt+Alpha1; an unbound key shows "-".
        /// </summary>
        public static string ShortName(KeyboardShortcut k)
        {
            if (k.MainKey == KeyCode.None) return "-";
            var sb = new StringBuilder();
            foreach (var m in k.Modifiers)
            {
                string n = m.ToString();
                // Matched by name, so LeftAlt, RightAlt and AltGr all show as A; a modifier
                // outside the three groups shows its full name.
                sb.Append(n.Contains("Alt") ? "A" : n.Contains("Control") ? "C" : n.Contains("Shift") ? "S" : n).Append('+');
            }
            // Main key name before shortening: Keypad7 becomes N7, and names of five letters or
            // fewer, such as Space, stay whole.
            string key = k.MainKey.ToString();
            if (key.StartsWith("Alpha")) key = key.Substring(5);
            else if (key.StartsWith("Keypad")) key = "N" + key.Substring(6);
            else if (key.StartsWith("Mouse")) key = "M" + (k.MainKey - KeyCode.Mouse0 + 1);
            else if (key.Length > 5) key = key[0] + Regex.Replace(key.Substring(1), "[aeiou]", "");
            return sb.Append(key).ToString();
        }

        // ------------------------------------------------------------ refino

        private static readonly int[] DefaultRates = { 100, 100, 100, 100, 90, 70, 50, 35, 20, 10 };
        /// <summary>
        /// The RefineRates string the cached array was built from.
        /// </summary>
        private static string _ratesSrc;
        /// <summary>
        /// Cached rates, rebuilt by GetRefineRates when the string changes; null until the first
        /// call.
        /// </summary>
        private static int[] _rates;

        /// <summary>
        /// Success chance in percent by current refine level 0..9, from RefineRates. The string is
        /// parsed again only when it changes; a missing or unreadable entry keeps the default
        /// rate for that level, so the array always has 10 entries.
        /// </summary>
        public static int[] GetRefineRates()
        {
            // Reads the live entry, so a change made in the file or on the server page is picked
            // up on the next call.
            string src = RefineRates.Value;
            if (_rates != null && src == _ratesSrc) return _rates;
            _ratesSrc = src;
            // Starts from a copy of the defaults, so parsing never changes DefaultRates itself.
            _rates = (int[])DefaultRates.Clone();
            string[] parts = src.Split(',');
            // With "100,100,,80", +2 keeps its default and +3 becomes 80. Values past the tenth
            // are ignored, and a shorter list keeps defaults for the rest. Parsed numbers are
            // stored without clamping, so 150 or -5 stay as written.
            for (int i = 0; i < parts.Length && i < _rates.Length; i++)
                if (int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)) _rates[i] = v;
            // Every caller gets the same array until the string changes, so a caller that writes
            // into it changes the rates all other callers see.
            return _rates;
        }
    }
}
