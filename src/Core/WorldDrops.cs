/*
 * Rolls loot when a monster dies and gates and applies the effects of special consumables, with
 * small inventory helpers that work by prefab name. OnKill makes independent random rolls: an
 * essence roll, a champion table for any affix, and an MVP table when kind is "wmvp", so one kill
 * can receive several tables. KillerFamily is shared state that OnKill reads through EssenceFor.
 * ConsumePatch's Prefix cancels a futile use before the item is spent, and its Postfix applies the
 * effect only after a successful consume; LastAllyDeath links the leaf check to its reset.
 */
using System.Collections.Generic;
using HarmonyLib;
using RagnarokValheim.Data;
using RagnarokValheim.Content;
using UnityEngine;

namespace RagnarokValheim.Core
{
    // Reward rules: drops from champions/MVPs and item use effects.
    public static class WorldDrops
    {
        /// <summary>
        /// Read by OnKill for class-essence drops; while null, EssenceFor always picks a random
        /// family.
        /// </summary>
        public static string KillerFamily = null;

        // Count items by their prefab name.
        public static int Count(Player p, string prefab)
        {
            if (p == null) return 0;
            // Sums stacks over every slot whose drop prefab matches, so stacks of 5 and 3 give 8;
            // items without a drop prefab are skipped.
            int n = 0;
            foreach (var it in p.GetInventory().GetAllItems())
                if (it.m_dropPrefab != null && it.m_dropPrefab.name == prefab)
                    n += it.m_stack;
            return n;
        }

        public static bool Remove(Player p, string prefab, int amount)
        {
            if (p == null) return false;
            // The total is checked first, so removal is all-or-nothing and a shortfall leaves the
            // inventory untouched.
            if (Count(p, prefab) < amount) return false;
            var inv = p.GetInventory();
            // Iterates over a copy because RemoveItem changes the inventory's own list during the
            // loop.
            foreach (var it in new List<ItemDrop.ItemData>(inv.GetAllItems()))
            {
                if (amount <= 0) break;
                if (it.m_dropPrefab == null || it.m_dropPrefab.name != prefab) continue;
                // Takes from each matching stack in turn: for amount 7 with stacks 5 and 4, it
                // takes 5, then 2.
                int take = Mathf.Min(amount, it.m_stack);
                inv.RemoveItem(it, take);
                amount -= take;
            }
            return true;
        }

        public static void Give(Player p, string prefab, int amount = 1)
        {
            if (p == null || ObjectDB.instance == null) return;
            var go = ObjectDB.instance.GetItemPrefab(prefab);
            if (go == null) return;
            // When AddItem returns false, the items are spawned at the player's position instead.
            if (!p.GetInventory().AddItem(go, amount))
                Rewards.Spawn(prefab, amount, p.transform.position);
        }

        // drop-table helpers
        public static string EssenceFor(string preferred)
        {
            // A non-null preference wins half the time, otherwise a random family; a null
            // preference always yields a random family.
            string fam = preferred != null && Random.value < 0.5f ? preferred : ClassGear.RandomFamily();
            return ClassGear.Essence(fam);
        }
        /// <summary>
        /// Random.Range with ints excludes the upper bound, so every rune index is reachable.
        /// </summary>
        public static string RandomRune() { return ClassGear.Runes[Random.Range(0, ClassGear.Runes.Count)].ItemName; }

        public static void OnKill(Character c, string prefab, EliteAffix affix, string kind, Vector3 pos)
        {
            // any champion may drop its family essence
            string myFam = Variants.FamilyOf(c);
            // A monster with a family gets its own essence 15% of the time; the else below runs
            // when it has no family or this roll failed.
            if (myFam != null && Random.value < 0.15f) Rewards.Spawn(ClassGear.Essence(myFam), 1, pos);
            // otherwise elites and above drop class essences by the killer's family
            else if (Random.value < (affix == EliteAffix.None ? 0.02f : 0.3f)) Rewards.Spawn(EssenceFor(KillerFamily), 1, pos);
            // rare runes from everything champion-tier
            if (affix != EliteAffix.None && Random.value < 0.03f) Rewards.Spawn(RandomRune(), 1, pos);
            // champions: minerals, gems, chance of leaf, maps, coins
            if (affix != EliteAffix.None)
            {
                // Every affixed kill drops exactly one mineral, split 50/50 between the two.
                Rewards.Spawn(Random.value < 0.5f ? "RO_Oridecon" : "RO_Elunium", 1, pos);
                if (Random.value < 0.4f) Rewards.Spawn("RO_BlueGem", 1, pos);
                if (Random.value < 0.05f) Rewards.Spawn("RO_YggLeaf", 1, pos);
                // The map chance doubles from 10% to 20% during a blood moon.
                if (Random.value < (WorldEvents.BloodMoon ? 0.2f : 0.1f))
                    Rewards.Spawn("RO_TreasureMap", 1, pos);
                // Coins scale with world tier, e.g. tier 2 gives 10 + 10 = 20.
                Rewards.Spawn("Coins", 10 + 5 * WorldContent.WorldTier(), pos);
            }
            // MVP table
            if (kind == "wmvp")
            {
                // The same id drives the card roll and the dungeon lookup below; the card roll is
                // skipped when it is empty.
                string dg = MonsterMods.MvpCard(c);
                if (dg != "" && Random.value < 0.25f) Rewards.Spawn(WorldContent.MvpCardItem(dg), 1, pos);
                if (Random.value < 0.5f) Rewards.Spawn("RO_YggSeed", 1, pos);
                if (Random.value < 0.3f) Rewards.Spawn("RO_YggLeaf", 1, pos);
                // Three separate 50/50 mineral rolls, so any mix from 3+0 to 0+3 is possible.
                for (int i = 0; i < 3; i++) Rewards.Spawn(Random.value < 0.5f ? "RO_Oridecon" : "RO_Elunium", 1, pos);
                Rewards.Spawn("RO_BlueGem", 2, pos);
                if (Random.value < 0.6f) Rewards.Spawn("RO_TreasureMap", 1, pos);
                Rewards.Spawn(EssenceFor(KillerFamily), 3, pos);
                Rewards.Spawn("RO_MvpCore", 1, pos);
                Rewards.Spawn("RO_ClassEmblem", 2, pos);
                if (Random.value < 0.3f) Rewards.Spawn(RandomRune(), 1, pos);
                var dungeon = Dungeons.Get(dg);
                // A set piece from the dungeon's equipment set drops 35% of the time, chosen
                // uniformly from its pieces.
                if (dungeon != null && Random.value < 0.35f)
                {
                    var eq = Data.Equipment.Sets[dungeon.SetId].Pieces;
                    Rewards.Spawn(eq[Random.Range(0, eq.Count)], 1, pos);
                }
                // For example a tier 3 dungeon gives 300 coins; without a dungeon the tier counts
                // as 1.
                Rewards.Spawn("Coins", 100 * (dungeon != null ? dungeon.Tier : 1), pos);
            }
        }
        // Equipped chest armor (holds wards)
        public static ItemDrop.ItemData Chest(Player p)
        {
            // Returns the first equipped chest item or null; Prefix treats null as a reason to
            // refuse a ward.
            foreach (var it in p.GetInventory().GetEquippedItems())
                if (it.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Chest) return it;
            return null;
        }

        // leaf revival window:
        public static float LastAllyDeath = -9999f;

        // Consumables are cancelled when the effect is futile (no item spent).
        [HarmonyPatch(typeof(Player), nameof(Player.ConsumeItem))]
        static class ConsumePatch
        {
            /// <summary>
            /// Returning false skips ConsumeItem, so the item is not spent, and __result false
            /// reports the failure; non-local players and items without a drop prefab take the
            /// normal path.
            /// </summary>
            static bool Prefix(Player __instance, ItemDrop.ItemData item, ref bool __result)
            {
                if (item == null || item.m_dropPrefab == null || !RoPlayer.IsLocal(__instance)) return true;
                string pf = item.m_dropPrefab.name;
                string why = null;
                // Only the first matching branch is checked, so a prefab found in Wards is never
                // tested as a stone.
                if (Elements.Wards.ContainsKey(pf))
                {
                    if (Chest(__instance) == null) why = "Equipe uma armadura de peito para proteger.";
                }
                else if (Elements.Stones.ContainsKey(pf))
                {
                    var w = __instance.GetCurrentWeapon();
                    // Torches and the unarmed weapon count as having no weapon to enchant.
                    if (w == null || w.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Torch || w == __instance.m_unarmedWeapon.m_itemData)
                        why = "Equipe uma arma para encantar.";
                }
                else if (pf == "RO_YggLeaf")
                {
                    // 360 seconds is the six-minute window; the -9999 start blocks leaves until
                    // LastAllyDeath holds a recent time.
                    if (Time.time - LastAllyDeath > 360f) why = "Nenhum aliado morreu nos últimos 6 minutos.";
                }
                else if (pf == "RO_ReturnScroll")
                {
                    if (!DungeonSystem.HasReturn()) why = "Nenhum ponto de retorno: o pergaminho volta para onde você estava antes da última viagem.";
                }
                else if (pf == "RO_TreasureMap")
                {
                    if (Treasure.Active) why = "Você já tem um tesouro marcado no mapa.";
                }
                else if (pf == "RO_YggSeed")
                {
                    // HP and SP already full: nothing to gain, don't spend the seed
                    if (__instance.GetHealthPercentage() >= 0.999f && __instance.GetEitr() >= __instance.GetMaxEitr() - 0.5f)
                        why = "HP e SP já estão cheios.";
                }
                // Shows the reason on screen and cancels the consume.
                if (why != null) { RoPlayer.Center(why); __result = false; return false; }
                return true;
            }

            static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
            {
                // A false result, from Prefix or from the consume itself, means nothing is
                // applied.
                if (!__result || item == null || item.m_dropPrefab == null || !RoPlayer.IsLocal(__instance)) return;
                string pf = item.m_dropPrefab.name;
                if (Elements.Wards.TryGetValue(pf, out var el))
                {
                    var chest = Chest(__instance);
                    if (chest != null)
                    {
                        // The ward element is stored as text on the chest item, and Recalculate is
                        // called so stats reflect it at once.
                        chest.m_customData["ro_ward"] = el.ToString();
                        RoPlayer.Recalculate();
                        RoPlayer.Center($"<color={Elements.Color(el)}>{Localization.instance.Localize(chest.m_shared.m_name)}: {Elements.WardText(el)}</color>");
                    }
                }
                else if (Elements.Stones.TryGetValue(pf, out el))
                {
                    var w = __instance.GetCurrentWeapon();
                    if (w != null)
                    {
                        // Creates the custom data dictionary when it is null before storing the
                        // attack element on the weapon.
                        if (w.m_customData == null) w.m_customData = new Dictionary<string, string>();
                        w.m_customData["ro_elem"] = el.ToString();
                        RoPlayer.Center($"<color={Elements.Color(el)}>{Localization.instance.Localize(w.m_shared.m_name)} agora ataca com o elemento {Elements.Name(el)}.</color>");
                    }
                }
                else if (pf == "RO_YggLeaf")
                {
                    // Resets the window so one ally death cannot be used for a second leaf.
                    LastAllyDeath = -9999f; // consumed
                    SkillEffects.Resurrect(4);
                }
                else if (pf == "RO_TreasureMap")
                {
                    Treasure.Use(__instance);
                }
                else if (pf == "RO_ReturnScroll")
                {
                    DungeonSystem.GoReturn();
                    RoPlayer.Center("Pergaminho de Retorno: de volta!");
                }
                // Feast: shared with nearby players
                else if (System.Array.IndexOf<string>(Content.RoItems.Feasts, pf) >= 0)
                {
                    var near = new List<Player>();
                    Player.GetPlayersInRange(__instance.transform.position, RoConfig.SupportRange.Value, near);
                    // Adds the user only if the range query left them out, so each player appears
                    // once and the count includes the user.
                    if (!near.Contains(__instance)) near.Add(__instance);
                    // Each nearby player receives the feast buff named after the prefab, and the
                    // journal counts one feast per use.
                    foreach (var np in near) SkillSystem.SendBuff(np, pf, 1);
                    Journal.Add("feast", 1);
                    RoPlayer.Center($"<color=#ffd780>Banquete servido para {near.Count} jogador(es)!</color>");
                }
                // Yggdrasil Seed: full HP and SP
                else if (pf == "RO_YggSeed")
                {
                    // Heals and restores Eitr by their full maximums, which fills both bars
                    // whatever their current values.
                    __instance.Heal(__instance.GetMaxHealth(), true);
                    __instance.AddEitr(__instance.GetMaxEitr());
                    RoPlayer.Center("<color=#90ff90>Semente de Yggdrasil: HP e SP recuperados!</color>");
                }
            }
        }
    }
}
