/*
 * Adds Ragnarok-style sections to item tooltips, guards scene cleanup against dead network views,
 * and adds custom behaviour when items are consumed. TooltipPatch appends sections to the vanilla
 * tooltip string in a fixed order: card text (which ends the tooltip), food collection status,
 * rune and enchant, elemental ward, weapon element, catalog equipment bonuses, and finally a
 * refine and card-slot block for slotted items. NetSceneGuard is a finalizer on
 * ZNetScene.RemoveObjects that drops null views from the instance map when that method throws.
 * ConsumeItemPatch stops the butterfly wing from being used when the player cannot teleport. After
 * a successful use it teleports the player, starts the manual buff or adds extra up-front potion
 * healing.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RagnarokValheim.Core;
using RagnarokValheim.Data;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace RagnarokValheim.Patches
{
    /// <summary>
    /// Tooltip do item: linhas estilo Ragnarok adicionadas ao fim do texto vanilla.
    /// </summary>
    [HarmonyPatch]
    internal static class TooltipPatch
    {
        /// <summary>
        /// Finds the target by reflection: the first public static overload named GetTooltip whose
        /// first parameter is an ItemData, so the postfix's item argument binds to that parameter.
        /// It returns null when no overload matches.
        /// </summary>
        private static System.Reflection.MethodBase TargetMethod()
        {
            foreach (var m in typeof(ItemDrop.ItemData).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (m.Name != "GetTooltip") continue;
                var p = m.GetParameters();
                if (p.Length > 0 && p[0].ParameterType == typeof(ItemDrop.ItemData)) return m;
            }
            return null;
        }

        private static void Postfix(ItemDrop.ItemData item, ref string __result)
        {
            if (item == null) return;

            // Cartas: descrição completa
            var card = EquipData.CardOf(item);
            // A card item gets only its card description, because the early return skips every
            // later section.
            if (card != null)
            {
                __result += "\n\n" + Cards.Describe(card);
                return;
            }

            // Alimentos: aviso de coleção
            if (FoodSystem.IsFood(item) && item.m_dropPrefab != null && RoPlayer.Data != null)
            {
                // Looked up by drop-prefab name; null means the food is not in this mod's
                // collection table.
                var food = FoodSystem.Get(item.m_dropPrefab.name);
                if (food == null)
                {
                    __result += "\n\n<color=#a0a0a0>Fora da coleção de alimentos (de outro mod).</color>";
                }
                else if (FoodSystem.Eaten(food.Prefab))
                {
                    __result += "\n\n<color=#90ff90>Coleção: já provado</color>";
                }
                else
                {
                    // Foods not yet eaten preview the permanent gain that eating them would grant,
                    // formatted by FoodSystem.Describe.
                    __result += "\n\n<color=#ffd700>Coleção: novo!</color> Ao comer: " +
                                FoodSystem.Describe(FoodSystem.Gain(food)) + " permanente";
                }
                // Appended for every food that reaches this branch, whichever of the three
                // collection lines came before it.
                __result += "\n<color=#a0a0a0>O buff temporário da comida está desligado (Ragnarok).</color>";
            }

            // runa de classe / encanto
            if (item.m_customData != null)
            {
                // Both lookups must succeed, so a rune tag whose prefab is missing from
                // ClassGear.RuneByItem adds nothing.
                if (item.m_customData.TryGetValue("ro_rune", out var runePrefab) &&
                    ClassGear.RuneByItem.TryGetValue(runePrefab, out var rdef))
                    __result += "\n\n<color=#a0d8ff>Runa: " + rdef.Name + "</color> — " + Equipment.DescribeEffects(rdef.Effects, ", ");
                // The enchant is stored as a string and parsed back into effects by
                // ClassGear.Parse before it is described.
                if (item.m_customData.TryGetValue("ro_ench", out var ench))
                    __result += "\n<color=#e0a0ff>Encanto: " +
                                Equipment.DescribeEffects(ClassGear.Parse(ench).ToArray(), ", ") + "</color>";
            }

            // resistência elemental da armadura (proteção de elemento)
            if (item.m_customData != null && item.m_customData.TryGetValue("ro_ward", out var wardName))
            {
                try
                {
                    // Enum.Parse throws on a name that is not an Element member, and the empty
                    // catch then drops the ward line instead of failing the whole tooltip.
                    var el = (Element)System.Enum.Parse(typeof(Element), wardName);
                    __result += "\n\nProteção: " +
                                Elements.Tag(el) + " — " + Elements.WardText(el);
                }
                catch (System.Exception) { }
            }

            // elemento da arma
            var wEl = Elements.OfWeapon(item);
            // Element.None means the item has no weapon element, so no line is added.
            if (wEl != Element.None)
                __result += "\n\nElemento: " +
                            Elements.Tag(wEl) + " — forte contra " + Elements.StrongAgainst(wEl);

            // bônus de equipamento do catálogo (arma) / conjunto (peça)
            if (item.m_dropPrefab != null && Equipment.ById.TryGetValue(item.m_dropPrefab.name, out var eqDef))
            {
                // Number of equipped pieces of the item's set. It stays 0 when the item has no set
                // or player stats are not loaded, and Equipment.Tooltip receives that count.
                int count = 0;
                if (eqDef.SetId != null && RoPlayer.Stats != null)
                    RoPlayer.Stats.EquippedSets.TryGetValue(eqDef.SetId, out count);
                __result += Equipment.Tooltip(eqDef, count);
            }

            var slots = EquipData.SlotCount(item);
            // Items without card slots stop here, so the refine line only ever appears on slotted
            // items.
            if (slots == 0) return;

            var sb = new System.Text.StringBuilder();
            sb.Append("\n\n<color=#ffcc66>— Ragnarok —</color>");
            var refine = EquipData.GetRefine(item);
            if (EquipData.IsRefinable(item))
            {
                sb.Append("\nRefino: <color=#66ccff>+").Append(refine).Append("</color>");
                if (refine > 0)
                {
                    // The percentage is (multiplier − 1) × 100 with no decimals, so a multiplier
                    // of 1.25 is shown as +25%.
                    if (EquipData.IsWeapon(item))
                        sb.Append(" (dano +")
                          .Append(((EquipData.WeaponRefineMultiplier(refine) - 1f) * 100f).ToString("0")).Append("%)");
                    else
                        sb.Append(" (defesa +")
                          .Append(((EquipData.ArmorRefineMultiplier(refine) - 1f) * 100f).ToString("0")).Append("%)");
                }
            }
            var cards = EquipData.GetCards(item);
            // The count covers every stored card entry, including entries skipped below because
            // Cards.ByItem has no definition for them.
            sb.Append("\nSlots: ").Append(cards.Count).Append('/').Append(slots);
            foreach (var itemPrefab in cards)
            {
                if (!Cards.ByItem.TryGetValue(itemPrefab, out var cardDef)) continue;
                sb.Append("\n<color=#e0a0ff>[Carta ").Append(cardDef.Display).Append("]</color>");
                foreach (var e in cardDef.Effects) sb.Append("\n   ").Append(Cards.Describe(e));
            }
            __result += sb.ToString();
        }
    }

    /// <summary>
    /// A network object destroyed from outside leaves a dead ZNetView in ZNetScene.m_instances,
    /// which makes the cleanup throw. Dead entries are purged so the cleanup can complete.
    /// </summary>
    [HarmonyPatch(typeof(ZNetScene), "RemoveObjects")]
    internal static class NetSceneGuard
    {
        /// <summary>
        /// Resolved once by reflection; when it is null, the finalizer passes every exception
        /// through unchanged.
        /// </summary>
        private static readonly System.Reflection.FieldInfo InstancesField =
            AccessTools.Field(typeof(ZNetScene), "m_instances");

        /// <summary>
        /// Prefab hashes already warned about. The set is static and never cleared, so each prefab
        /// is logged once for the life of the process.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<int> Logged =
            new System.Collections.Generic.HashSet<int>();

        /// <summary>
        /// Harmony finalizer: returning null suppresses the exception thrown by RemoveObjects, and
        /// returning the exception rethrows it. Nothing happens when the method completed normally.
        /// </summary>
        private static System.Exception Finalizer(System.Exception __exception, ZNetScene __instance)
        {
            if (__exception == null) return null;
            try
            {
                var inst = InstancesField != null
                    ? InstancesField.GetValue(__instance) as System.Collections.Generic.Dictionary<ZDO, ZNetView>
                    : null;
                if (inst == null) return __exception;

                // Keys are gathered first and removed in a second loop, because removing from a
                // Dictionary while enumerating it throws.
                var dead = new List<ZDO>();
                foreach (var kv in inst)
                    if (kv.Value == null) dead.Add(kv.Key);

                foreach (var zdo in dead)
                {
                    inst.Remove(zdo);
                    // A null key is logged under prefab 0.
                    int prefab = zdo != null ? zdo.GetPrefab() : 0;
                    if (!Logged.Add(prefab)) continue;
                    var go = __instance.GetPrefab(prefab);
                    Plugin.Log.LogWarning("Objeto de rede destruído por fora (corrigido): " +
                                          (go != null ? go.name : prefab.ToString()));
                }
                // Swallowed only if dead entries were removed; otherwise rethrown so new failures aren't hidden.
                return dead.Count > 0 ? null : __exception;
            }
            catch (System.Exception) { return __exception; }
        }
    }

    /// <summary>Asa de borboleta: bloqueio sem consumo e teleporte para a cama; manual de combate; bônus de poções.</summary>
    [HarmonyPatch(typeof(Player), "ConsumeItem")]
    internal static class ConsumeItemPatch
    {
        /// <summary>
        /// Acts only when the local player uses the butterfly wing; any other item goes straight to
        /// vanilla ConsumeItem. Returning false with __result set to false skips the original, so
        /// the wing is not used up when there is no bed spawn point or the inventory holds items
        /// that cannot be teleported.
        /// </summary>
        private static bool Prefix(Player __instance, ItemDrop.ItemData item, ref bool __result)
        {
            if (item == null || item.m_dropPrefab == null || item.m_dropPrefab.name != "RO_ButterflyWing")
                return true;
            if (!RoPlayer.IsLocal(__instance)) return true;
            var profile = Game.instance != null ? Game.instance.GetPlayerProfile() : null;
            if (profile == null || !profile.HaveCustomSpawnPoint())
            {
                RoPlayer.Center("Você ainda não tem uma cama definida.");
                __result = false;
                return false;
            }
            if (!__instance.IsTeleportable(false))
            {
                RoPlayer.Center("Você carrega itens que não podem ser teleportados.");
                __result = false;
                return false;
            }
            return true;
        }

        private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
        {
            // Hook único: a poção asa de borboleta (casa) e o manual de combate (jogador)
            if (__result && RoPlayer.IsLocal(__instance) && item != null && item.m_dropPrefab != null)
            {
                var name = item.m_dropPrefab.name;
                if (name == "RO_ButterflyWing")
                {
                    // Relies on the prefix having confirmed a custom spawn point. The player lands
                    // one unit above it and keeps their current facing.
                    var point = Game.instance.GetPlayerProfile().GetCustomSpawnPoint();
                    var rot = __instance.transform.rotation;
                    __instance.TeleportTo(point + Vector3.up, rot, true);
                    return;
                }
                if (name == "RO_BattleManual")
                {
                    SkillSystem.ApplyBuff("BattleManual", 1);
                    RoPlayer.Center("<color=#ffd700>Manual de Combate: +50% de EXP por 30 minutos!</color>");
                    return;
                }
            }
            // Potions: PotionMult amplifies the instant heal/eitr component (vanilla SE_Stats)
            if (!__result || !RoPlayer.IsLocal(__instance) || RoPlayer.Stats == null || item == null) return;
            // The extra fraction on top of vanilla. With PotionMult 1.5 and an m_healthUpFront of
            // 40, vanilla heals 40 and this adds 40 × 0.5 = 20 more.
            float extra = RoPlayer.Stats.PotionMult - 1f;
            // Only RO_ prefabs are amplified, and a multiplier of 1 or less adds nothing. The wing
            // and the manual already returned above.
            if (extra <= 0f ||
                item.m_dropPrefab == null ||
                !item.m_dropPrefab.name.StartsWith("RO_")) return;
            // Only SE_Stats consume effects carry the up-front health and eitr values used here.
            var se = item.m_shared.m_consumeStatusEffect as SE_Stats;
            if (se == null) return;
            if (se.m_healthUpFront > 0f) __instance.Heal(se.m_healthUpFront * extra, true);
            if (se.m_eitrUpFront > 0f) __instance.AddEitr(se.m_eitrUpFront * extra);
        }
    }
}
