/*
 * Replaces the game's timed food buffs with a permanent collection: the first time the local
 * player eats a catalogued food, its prefab name joins the saved food list and adds a lasting HP,
 * stamina, eitr and regen bonus. Build scans ObjectDB once it has items, gives each food a tier
 * from TierMap or from its summed stats, and splits a per-tier budget among that tier's foods.
 * Compute sums what the player has eaten, combines the tiers and adds rewards for completed tiers,
 * and Current caches that result for half a second. The ObjectDB Awake prefix records the names
 * present when it first runs, so Build can tell them apart from items that appear later, and the
 * CanEat and EatFood prefixes enforce a cooldown, restore part of the food's values at once and
 * record new foods.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Entities;
using UnityEngine;
using RagnarokValheim.Data;

namespace RagnarokValheim.Core
{
    /// <summary>
    /// Static state shared by the patches below: VanillaItems is filled by the Awake prefix, the
    /// catalog is built lazily from ObjectDB, and the eat cooldown and bonus cache are plain static
    /// fields.
    /// </summary>
    public static class FoodSystem
    {
        /// <summary>Itens do jogo base (registrados antes que outros mods adicionem os seus).</summary>
        static readonly HashSet<string> VanillaItems = new HashSet<string>();

        /// <summary>
        /// Null returns false; a consumable counts only when at least one of food, stamina or eitr
        /// is positive, so consumables with all three at zero are left to the game.
        /// </summary>
        public static bool IsFood(ItemDrop.ItemData it)
        {
            return it != null && it.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable
                && (it.m_shared.m_food > 0f || it.m_shared.m_foodStamina > 0f || it.m_shared.m_foodEitr > 0f);
        }

        /// <summary>Tier conceitual de cada alimento; os que não estão no mapa são classificados
        /// pela soma dos valores de HP, stamina e eitr.</summary>
        public const int MaxTier = 8;

        /// <summary>
        /// Entries here override the value-based fallback; tier 8 can only come from this map,
        /// because TierByValue stops at 7.
        /// </summary>
        static readonly Dictionary<string, int> TierMap = new Dictionary<string, int>
        {
            { "Raspberry",1 },{ "Honey",1 },{ "Mushroom",1 },{ "CookedMeat",1 },
            { "NeckTailGrilled",1 },{ "CookedDeerMeat",1 },{ "RoyalJelly",1 },
            { "Blueberries",2 },{ "MushroomYellow",2 },{ "QueensJam",2 },{ "BoarJerky",2 },
            { "DeerStew",2 },{ "CarrotSoup",2 },{ "MinceMeatSauce",2 },{ "FishCooked",2 },
            { "TurnipStew",3 },{ "BlackSoup",3 },{ "Sausages",3 },{ "ShocklateSmoothie",3 },
            { "SerpentMeatCooked",3 },{ "SerpentStew",3 },
            { "OnionSoup",4 },{ "WolfJerky",4 },{ "WolfMeatSkewer",4 },{ "Eyescream",4 },
            { "Carrot",2 },{ "CookedBjornMeat",2 },{ "PulledBear",2 },{ "CookedWolfMeat",4 },{ "MushroomBlue",4 },
            { "Cloudberry",5 },{ "CookedLoxMeat",5 },{ "FishWraps",5 },{ "BloodPudding",5 },
            { "Bread",5 },{ "LoxPie",5 },{ "CookedChickenMeat",5 },
            { "MushroomJotunPuffs",6 },{ "MushroomMagecap",6 },{ "CookedBugMeat",6 },
            { "CookedHareMeat",6 },{ "CookedEgg",6 },{ "MeatPlatter",6 },{ "HoneyGlazedChicken",6 },
            { "MisthareSupreme",6 },{ "Salad",6 },{ "MushroomOmelette",6 },{ "FishAndBread",6 },
            { "MagicallyStuffedShroom",6 },{ "YggdrasilPorridge",6 },{ "SeekerAspic",6 },
            { "Vineberry",7 },{ "MushroomSmokePuff",7 },{ "Fiddleheadfern",7 },
            { "CookedAsksvinMeat",7 },{ "CookedVoltureMeat",7 },{ "CookedBoneMawSerpentMeat",7 },
            { "FierySvinstew",7 },{ "MashedMeat",7 },{ "PiquantPie",7 },{ "SpicyMarmalade",7 },
            { "RoastedCrustPie",7 },{ "ScorchingMedley",7 },{ "SizzlingBerryBroth",7 },
            { "SparklingShroomshake",7 },{ "MarinatedGreens",7 },
            { "FeastMeadows",1 },{ "FeastBlackforest",2 },{ "FeastSwamps",3 },
            { "FeastOceans",3 },{ "FeastMountains",4 },{ "FeastPlains",5 },
            { "FeastMistlands",6 },{ "FeastAshlands",7 },{ "FeastDeepNorth",8 },
            { "Oat",8 },{ "Kale",8 },{ "Lingonberry",8 },{ "CookedSealBlubber",8 },
            { "CookedMooseMeat",8 },{ "Poteitr",8 },{ "KaleChips",8 },{ "Lingondricka",8 },
            { "SmokedMooseMeat",8 },{ "SmokedFish",8 },{ "SealSoup",8 },{ "MooseKebab",8 },
            { "OatMilk",8 },{ "BakedPoteitr",8 },{ "Pancakes",8 },{ "MeatballsMashedPoteitr",8 },
            { "FishSoup",8 },{ "OvenPancake",8 },{ "OatmealLingonberryJam",8 }
        };

        /// <summary>
        /// Index 0 is empty so a tier number from 1 to 8 can index this array directly.
        /// </summary>
        public static readonly string[] TierNames =
        {
            "", "Campos", "Floresta Negra", "Pântano", "Montanha",
            "Planícies", "Brumas", "Terras de Cinzas", "Norte Profundo"
        };

        /// <summary>Alimentos de outros mods só entram na coleção quando estão na lista.</summary>
        static HashSet<string> AllowedModFoods()
        {
            // Rebuilt from the config on each Build; entries are trimmed and blank entries, such
            // as those from a trailing comma, are dropped.
            HashSet<string> set = new HashSet<string>();
            foreach (string s in RoConfig.FoodExtraAllowed.Value.Split(','))
            {
                if (s.Trim() != "") set.Add(s.Trim());
            }
            return set;
        }

        /// <summary>
        /// Stays null until ObjectDB has items, which lets Catalog retry the build on a later
        /// access.
        /// </summary>
        static List<FoodDef> _catalog;
        static readonly Dictionary<string, FoodDef> ByPrefab = new Dictionary<string, FoodDef>();

        /// <summary>
        /// The first read after ObjectDB is populated triggers Build; before that it returns a new
        /// empty list, so callers see a count of 0. Once built, the catalog is not rebuilt by this
        /// getter.
        /// </summary>
        public static List<FoodDef> Catalog
        {
            get
            {
                if (_catalog == null && ObjectDB.instance != null && ObjectDB.instance.m_items != null && ObjectDB.instance.m_items.Count > 0)
                    Build();
                return _catalog ?? new List<FoodDef>();
            }
        }

        public struct Bonus { public float Hp, Stamina, Eitr, RegenPerSec; }

        /// <summary>
        /// Fallback tier from the sum of HP, stamina and eitr, for example 70 gives tier 3, 100
        /// gives tier 4 and 151 gives tier 7.
        /// </summary>
        static int TierByValue(float total)
        {
            if (total <= 45f) return 1; if (total <= 65f) return 2; if (total <= 85f) return 3;
            if (total <= 100f) return 4; if (total <= 120f) return 5; if (total <= 150f) return 6;
            return 7;
        }

        static void Build()
        {
            _catalog = new List<FoodDef>();
            ByPrefab.Clear();
            HashSet<string> modAllowed = AllowedModFoods();
            List<string> extra = new List<string>();
            foreach (GameObject prefab in ObjectDB.instance.m_items)
            {
                if (prefab == null) continue;
                ItemDrop drop = prefab.GetComponent<ItemDrop>();
                if (drop == null || !IsFood(drop.m_itemData)) continue;
                // If the Awake prefix recorded nothing, every food is treated as base game and
                // none are filtered.
                bool vanilla = VanillaItems.Count == 0 || VanillaItems.Contains(prefab.name);
                // Foods outside the recorded set and not on the allowed list stay out of the
                // catalog and are only named in the log.
                if (!vanilla && !modAllowed.Contains(prefab.name)) { extra.Add(prefab.name); continue; }
                ItemDrop.ItemData.SharedData s = drop.m_itemData.m_shared;
                FoodDef def = new FoodDef
                {
                    Prefab = prefab.name,
                    Name = Localization.instance != null ? Localization.instance.Localize(s.m_name) : s.m_name,
                    Icon = s.m_icons != null && s.m_icons.Length > 0 ? s.m_icons[0] : null,
                    Hp = s.m_food, Stamina = s.m_foodStamina, Eitr = s.m_foodEitr, Regen = s.m_foodRegen,
                    Duration = s.m_foodBurnTime,
                    FromMod = !vanilla
                };
                // The map wins over stats, so a food's tier stays fixed even if its values change.
                def.Tier = TierMap.ContainsKey(prefab.name) ? TierMap[prefab.name]
                    : TierByValue(def.Hp + def.Stamina + def.Eitr);
                _catalog.Add(def);
                // Keyed by prefab name; a repeated name would overwrite the lookup entry while
                // both copies stay in the list.
                ByPrefab[def.Prefab] = def;
            }
            // Orders by tier and, within a tier, by ascending HP plus stamina plus eitr.
            _catalog.Sort((a, b) => a.Tier == b.Tier ? (a.Hp + a.Stamina + a.Eitr).CompareTo(b.Hp + b.Stamina + b.Eitr) : a.Tier.CompareTo(b.Tier));

            // Bônus por alimento: soma dos 3 melhores da categoria, repartida entre todos e ponderada pela duração.
            for (int tier = 1; tier <= MaxTier; tier++)
            {
                // Each tier's budget is the sum of its top three foods by combined value, shared
                // out in proportion to each food's stat times its duration weight. Example with HP
                // 10, 20, 30 and 40, all of weight 1: the budget is 90, the weighted sum is 100,
                // so the 40 food gives 36 and the 10 food gives 9.
                List<FoodDef> cat = _catalog.FindAll(x => x.Tier == tier);
                if (cat.Count == 0) continue;
                List<FoodDef> ranked = new List<FoodDef>(cat);
                ranked.Sort((a, b) => (b.Hp + b.Stamina + b.Eitr).CompareTo(a.Hp + a.Stamina + a.Eitr));
                float baseHp = 0f, baseSta = 0f, baseEitr = 0f, baseRegen = 0f;
                // The top three are picked by combined value, not per stat, so baseHp can differ
                // from the three highest HP values alone.
                for (int k = 0; k < 3 && k < ranked.Count; k++)
                {
                    baseHp += ranked[k].Hp; baseSta += ranked[k].Stamina; baseEitr += ranked[k].Eitr; baseRegen += ranked[k].Regen;
                }
                float wHp = 0f, wSta = 0f, wEitr = 0f, wReg = 0f;
                foreach (FoodDef f in cat)
                {
                    float w = DurWeight(f);
                    wHp += f.Hp * w; wSta += f.Stamina * w; wEitr += f.Eitr * w; wReg += f.Regen * w;
                }
                foreach (FoodDef f in cat)
                {
                    float w = DurWeight(f);
                    // Guards against division by zero when no food in the tier has that stat, in
                    // which case every share is 0.
                    f.GiveHp = wHp > 0f ? baseHp * f.Hp * w / wHp : 0f;
                    f.GiveStamina = wSta > 0f ? baseSta * f.Stamina * w / wSta : 0f;
                    f.GiveEitr = wEitr > 0f ? baseEitr * f.Eitr * w / wEitr : 0f;
                    f.GiveRegen = wReg > 0f ? baseRegen * f.Regen * w / wReg : 0f;
                }
            }

            // Logs the tier layout and the excluded mod foods once per build.
            System.Text.StringBuilder sb = new System.Text.StringBuilder("Coleção de alimentos: " + _catalog.Count + " alimentos.");
            for (int t = 1; t <= MaxTier; t++)
            {
                List<string> names = new List<string>();
                foreach (FoodDef f in _catalog) if (f.Tier == t) names.Add(f.Prefab);
                sb.Append("\n  ").Append(TierNames[t]).Append(": ").Append(string.Join(", ", names.ToArray()));
            }
            if (extra.Count > 0)
                sb.Append("\n  Fora da coleção (de outros mods, não validados): ").Append(string.Join(", ", extra.ToArray()));
            Plugin.Log.LogInfo(sb.ToString());
        }

        /// <summary>
        /// Linear in Duration with the values clamped to 0.85–1.15: 0 gives 0.85, 1800 gives 1.0,
        /// and 3600 or more gives 1.15.
        /// </summary>
        static float DurWeight(FoodDef f)
        {
            return Mathf.Clamp(0.85f + 0.15f * f.Duration / 1800f, 0.85f, 1.15f);
        }

        public static FoodDef Get(string prefab)
        {
            // Reading Catalog first triggers the lazy build; returns null before the build or for
            // a prefab that is not in the collection.
            return Catalog.Count > 0 && ByPrefab.TryGetValue(prefab, out FoodDef f) ? f : null;
        }

        public static bool Eaten(string prefab)
        {
            RoData d = RoPlayer.Data;
            return d != null && d.Foods.Contains(prefab);
        }

        /// <summary>
        /// Time.time from which eating is allowed again; it starts at 0, so the first meal is not
        /// blocked.
        /// </summary>
        static float _nextEat;

        /// <summary>
        /// A value of -1 marks the cache as stale; Invalidate resets it to that.
        /// </summary>
        static float _cachedUntil = -1f;
        static Bonus _cached;

        public static Bonus Current()
        {
            // While player data is null the cache is bypassed, so the result is recomputed on
            // every call until data exists.
            if (Time.time < _cachedUntil && RoPlayer.Data != null) return _cached;
            _cached = Compute();
            _cachedUntil = Time.time + 0.5f;
            return _cached;
        }

        public static void Invalidate()
        {
            _cachedUntil = -1f;
        }

        /// <summary>
        /// Starts from the configured base HP and stamina, which are returned alone when there is
        /// no player data.
        /// </summary>
        static Bonus Compute()
        {
            Bonus b = default(Bonus);
            RoData d = RoPlayer.Data;
            b.Hp = RoConfig.FoodStartHp.Value;
            b.Stamina = RoConfig.FoodStartStamina.Value;
            if (d == null) return b;
            // Indexed by tier, so slot 0 stays 0 and slots 1 through MaxTier hold each tier's
            // total from eaten foods.
            float[] hp = new float[MaxTier + 1], sta = new float[MaxTier + 1], eit = new float[MaxTier + 1], reg = new float[MaxTier + 1];
            foreach (FoodDef f in Catalog)
            {
                if (!d.Foods.Contains(f.Prefab)) continue;
                hp[f.Tier] += f.GiveHp; sta[f.Tier] += f.GiveStamina; eit[f.Tier] += f.GiveEitr; reg[f.Tier] += f.GiveRegen;
            }
            float k = RoConfig.FoodOtherBiomesFactor.Value;
            b.Hp += Combine(hp, k);
            b.Stamina += Combine(sta, k);
            b.Eitr += Combine(eit, k);
            // Regen is summed like the other stats and then divided by 10 to give a per-second
            // value.
            b.RegenPerSec = Combine(reg, k) / 10f;
            int complete = CompleteBiomes();
            // Each complete tier multiplies the HP including the base by 2% and adds 5 stamina:
            // two complete tiers give ×1.04 HP and +10 stamina.
            b.Hp *= 1f + 0.02f * complete;
            b.Stamina += 5f * complete;
            return b;
        }

        /// <summary>Biomas (tiers) com todos os alimentos registrados completos.</summary>
        public static int CompleteBiomes()
        {
            // A tier counts only if it has at least one catalogued food and the player has eaten
            // all of them.
            int n = 0;
            for (int t = 1; t <= MaxTier; t++)
            {
                int total;
                int have = Count(t, out total);
                if (total > 0 && have >= total) n++;
            }
            return n;
        }

        /// <summary>
        /// The best tier counts in full and all others are scaled by k: for values 30, 20 and 10
        /// with k = 0.5 the result is 30 + 0.5 × 30 = 45.
        /// </summary>
        static float Combine(float[] v, float k)
        {
            float max = 0f, sum = 0f;
            foreach (float x in v) { sum += x; if (x > max) max = x; }
            return max + k * (sum - max);
        }

        /// <summary>Bônus marginal de um alimento em relação ao estado atual.</summary>
        public static Bonus Gain(FoodDef f)
        {
            // Calls Compute directly, bypassing the cache, adds the prefab to the real food list
            // for the second call and removes it again, so the list is back to its old state when
            // the method returns.
            RoData d = RoPlayer.Data;
            Bonus before = Compute();
            // Already eaten foods or missing data give a zero bonus, which is why EatFood calls
            // this before it adds the prefab.
            if (d == null || d.Foods.Contains(f.Prefab)) return default(Bonus);
            d.Foods.Add(f.Prefab);
            Bonus after = Compute();
            d.Foods.Remove(f.Prefab);
            return new Bonus { Hp = after.Hp - before.Hp, Stamina = after.Stamina - before.Stamina, Eitr = after.Eitr - before.Eitr, RegenPerSec = after.RegenPerSec - before.RegenPerSec };
        }

        public static string Describe(Bonus b)
        {
            // Values below the thresholds are dropped, so rounding noise does not show as "+0";
            // eitr is shown as "SP", and an empty result says the best tier already covers the
            // food.
            List<string> parts = new List<string>();
            if (b.Hp >= 0.05f) parts.Add("+" + b.Hp.ToString("0.#") + " HP");
            if (b.Stamina >= 0.05f) parts.Add("+" + b.Stamina.ToString("0.#") + " stamina");
            if (b.Eitr >= 0.05f) parts.Add("+" + b.Eitr.ToString("0.#") + " SP");
            if (b.RegenPerSec >= 0.005f) parts.Add("+" + b.RegenPerSec.ToString("0.0#") + " HP/s");
            return parts.Count > 0 ? string.Join(", ", parts.ToArray()) : "nada novo (o bioma melhor já cobre)";
        }

        public static int Count(int tier, out int total)
        {
            // Tier 0 counts across all tiers; total is the number of catalogued foods and the
            // return value is how many of them were eaten, which is 0 without player data.
            int count = 0;
            total = 0;
            RoData d = RoPlayer.Data;
            foreach (FoodDef f in Catalog)
            {
                if (tier > 0 && f.Tier != tier) continue;
                total++;
                if (d != null && d.Foods.Contains(f.Prefab)) count++;
            }
            return count;
        }

        // O jogador não fica em "food boost": recupera só quando come.
        public static void Tick(Player p)
        {
            // Any food in the game's own slots is cleared, so food helps only through the
            // collection bonus and the instant restore.
            if (p == null) return;
            if (p.GetFoods().Count > 0) p.ClearFood();
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        static class ObjectDBAwakePatch
        {
            /// <summary>
            /// Runs first among prefixes and fills the set only while it is empty, so later Awake
            /// calls do not add names to it.
            /// </summary>
            [HarmonyPriority(Priority.First)]
            static void Prefix(ObjectDB __instance)
            {
                if (VanillaItems.Count > 0 || __instance.m_items == null) return;
                foreach (GameObject p in __instance.m_items)
                {
                    if (p != null) VanillaItems.Add(p.name);
                }
            }
        }

        [HarmonyPatch(typeof(Player), "CanEat")]
        static class CanEatPatch
        {
            static bool Prefix(Player __instance, ItemDrop.ItemData item, bool showMessages, ref bool __result)
            {
                // Other players and non-food items fall through to the game's own check.
                if (!RoPlayer.IsLocal(__instance) || !IsFood(item)) return true;
                // During the cooldown the prefix reports false and, when messages are wanted,
                // shows the remaining seconds rounded up.
                if (Time.time < _nextEat)
                {
                    if (showMessages) RoPlayer.Center("Espere " + Mathf.CeilToInt(_nextEat - Time.time) + " s para comer de novo.");
                    __result = false;
                    return false;
                }
                // Outside the cooldown eating is always allowed, and returning false skips the
                // original CanEat.
                __result = true;
                return false;
            }
        }

        [HarmonyPatch(typeof(Player), "EatFood")]
        static class EatFoodPatch
        {
            static bool Prefix(Player __instance, ItemDrop.ItemData item, ref bool __result)
            {
                // Falls back to the game's own eating when there is no player data, so the
                // collection is not touched.
                if (!RoPlayer.IsLocal(__instance) || !IsFood(item) || RoPlayer.Data == null) return true;
                __result = true;
                // The cooldown starts on every meal, including foods already collected or outside
                // the collection.
                _nextEat = Time.time + RoConfig.FoodEatCooldown.Value;
                ItemDrop.ItemData.SharedData s = item.m_shared;
                // parte do efeito restaurada na hora (o bônus permanente fica pela coleção)
                float inst = RoConfig.FoodInstantRestore.Value;
                if (s.m_food > 0f) __instance.Heal(s.m_food * inst);
                if (s.m_foodStamina > 0f) __instance.AddStamina(s.m_foodStamina * inst);
                // Eitr is restored at half the configured fraction that HP and stamina use.
                if (s.m_foodEitr > 0f) __instance.AddEitr(s.m_foodEitr * inst * 0.5f);
                string prefab = item.m_dropPrefab != null ? item.m_dropPrefab.name : "";
                FoodDef def = FoodSystem.Get(prefab);
                // Foods outside the catalog still give the instant restore but are not recorded.
                if (def == null)
                {
                    RoPlayer.Notify(Localization.instance.Localize(s.m_name) + " (fora da coleção)");
                    return false;
                }
                RoData d = RoPlayer.Data;
                // A repeated food ends here after the restore, with no message or save.
                if (d.Foods.Contains(prefab)) return false;
                // Must run before the Add below, since Gain returns zero for a prefab that is
                // already in the list.
                Bonus gain = Gain(def);
                d.Foods.Add(prefab);
                // Clears the cache so the next Current call reflects the new food before the save
                // and the recalculation.
                FoodSystem.Invalidate();
                RoPlayer.Save();
                RoPlayer.Recalculate();
                int total;
                int have = FoodSystem.Count(0, out total);
                int tierTotal;
                int tierHave = FoodSystem.Count(def.Tier, out tierTotal);
                RoPlayer.Center("<color=#90ff90>Novo sabor: " + def.Name + "!</color> " + FoodSystem.Describe(gain) + " permanente");
                RoPlayer.Notify("Alimentos: " + FoodSystem.TierNames[def.Tier] + " " + tierHave + "/" + tierTotal + " — total " + have + "/" + total);
                // Checked after the Add, so eating the last missing food of a tier shows the
                // completion message.
                if (tierHave == tierTotal) RoPlayer.Center("<color=#ffd700>Você provou todos os alimentos de " + FoodSystem.TierNames[def.Tier] + "!</color>");
                return false;
            }
        }
    }
}
