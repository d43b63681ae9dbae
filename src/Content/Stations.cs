/*
 * Defines the mod's buildable stations and the Kafra shop's stock. Register adds five hammer
 * pieces, each cloned from a vanilla piece, stripped of the base's interaction, hover and crafting
 * components, and given a RoStation that holds its type and name. The shop piece also gets a
 * disabled Trader on a child object. FillCatalog later fills that trader from the catalog table
 * using items from the object database, and IsModTrader tells these traders apart from the game's
 * own.
 */
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace RagnarokValheim.Content
{
    public static class Stations
    {
        /// <summary>
        /// Piece prefab names. Category puts all five pieces under one hammer tab.
        /// </summary>
        public const string ShopPiece = "RO_KafraShop";
        public const string RefinerPiece = "RO_Refiner";
        public const string AltarPiece = "RO_CardAltar";
        public const string ForgePiece = "RO_ClassForge";
        public const string RunePiece = "RO_RuneTable";
        public const string Category = "Ragnarok";

        /// <summary>
        /// One shop row: the item prefab name, its price, the units sold per purchase, and the
        /// global key handed to the trader as its requirement. A null key is turned into an empty
        /// string when the row is built.
        /// </summary>
        private class Entry
        {
            public string Prefab; public int Price; public int Stack; public string Key;
            public Entry(string p, int price, int stack, string key) { Prefab = p; Price = price; Stack = stack; Key = key; }
        }

        /// <summary>
        /// Rows are added to the trader in this order. Example: RO_OrangePotion sells 5 per
        /// purchase for 90, with defeated_gdking as its required key.
        /// </summary>
        private static readonly Entry[] Catalog = new[]
        {
            new Entry("RO_RedPotion", 25, 5, null),
            new Entry("RO_OrangePotion", 90, 5, "defeated_gdking"),
            new Entry("RO_YellowPotion", 280, 5, "defeated_dragon"),
            new Entry("RO_WhitePotion", 700, 5, "defeated_goblinking"),
            new Entry("RO_BluePotion", 900, 5, "defeated_bonemass"),
            new Entry("ArrowWood", 2, 20, null),
            new Entry("ArrowFlint", 4, 20, null),
            new Entry("ArrowBronze", 8, 20, "defeated_eikthyr"),
            new Entry("ArrowIron", 14, 20, "defeated_gdking"),
            new Entry("ArrowSilver", 22, 20, "defeated_bonemass"),
            new Entry("ArrowNeedle", 30, 20, "defeated_dragon"),
            new Entry("ArrowCarapace", 40, 20, "defeated_goblinking"),
            new Entry("BoltBone", 15, 20, "defeated_goblinking"),
            new Entry("MeadHealthMinor", 60, 1, null),
            new Entry("MeadStaminaMinor", 60, 1, null),
            new Entry("MeadPoisonResist", 250, 1, "defeated_gdking"),
            new Entry("MeadFrostResist", 250, 1, "defeated_bonemass"),
            new Entry("MeadEitrMinor", 400, 1, "defeated_dragon"),
            new Entry("Torch", 10, 1, null),
            new Entry("RO_Elunium", 1500, 1, "defeated_gdking"),
            new Entry("RO_Oridecon", 2000, 1, "defeated_gdking"),
            new Entry("RO_ButterflyWing", 1500, 1, null),
            new Entry("RO_BattleManual", 15000, 1, "defeated_gdking"),
            new Entry("RO_BlueGem", 600, 1, "defeated_gdking"),
            new Entry("RO_ReturnScroll", 300, 1, null),
            new Entry("RO_YggLeaf", 8000, 1, "defeated_bonemass"),
            new Entry("RO_YggSeed", 12000, 1, "defeated_dragon"),
            new Entry("RO_Stone_Fire", 3000, 1, "defeated_eikthyr"),
            new Entry("RO_Ward_Fire", 3000, 1, "defeated_eikthyr"),
            new Entry("RO_Ward_Water", 3000, 1, "defeated_eikthyr"),
            new Entry("RO_Ward_Earth", 3000, 1, "defeated_eikthyr"),
            new Entry("RO_Ward_Wind", 3000, 1, "defeated_eikthyr"),
            new Entry("RO_Stone_Water", 3000, 1, "defeated_eikthyr"),
            new Entry("RO_Stone_Earth", 3000, 1, "defeated_eikthyr"),
            new Entry("RO_Stone_Wind", 3000, 1, "defeated_eikthyr"),
        };

        /// <summary>
        /// Every station is built with the hammer at a workbench. The base prefab decides which
        /// vanilla model and components each one starts from.
        /// </summary>
        public static void Register()
        {
            Add(ShopPiece, "piece_table", StationType.Shop, "Mercador Kafra",
                "Loja (só zeny), missões do dia e teleporte para outras Kafras.",
                new[] { new RequirementConfig("Wood", 20, 0, true), new RequirementConfig("Stone", 10, 0, true) });
            Add(RefinerPiece, "forge", StationType.Refiner, "Refinador",
                "Refina equipamentos de +0 a +10 com Oridecon/Elunium e zeny. Nunca quebra itens.",
                new[] { new RequirementConfig("Stone", 20, 0, true), new RequirementConfig("Wood", 10, 0, true), new RequirementConfig("Flint", 10, 0, true) });
            Add(AltarPiece, "piece_magetable", StationType.CardAltar, "Altar de Cartas",
                "Insere e remove cartas de equipamentos.",
                new[] { new RequirementConfig("Stone", 10, 0, true), new RequirementConfig("Wood", 10, 0, true), new RequirementConfig("Resin", 10, 0, true) });
            Add(ForgePiece, "piece_artisanstation", StationType.Forge, "Forja Ragnarok",
                "Fabrica e evolui os equipamentos de classe (estágios I a IV) com Essências, materiais do bioma e Núcleos de MVP.",
                new[] { new RequirementConfig("Stone", 20, 0, true), new RequirementConfig("Wood", 15, 0, true), new RequirementConfig("Flint", 10, 0, true) });
            Add(RunePiece, "piece_stonecutter", StationType.RuneTable, "Mesa Rúnica",
                "Coloca runas (1 por equipamento) e faz encantamentos aleatórios com os bônus da sua classe.",
                new[] { new RequirementConfig("Stone", 20, 0, true), new RequirementConfig("Wood", 10, 0, true), new RequirementConfig("Resin", 10, 0, true) });
        }

        private static void Add(string name, string basePrefab, StationType type, string display, string desc, RequirementConfig[] reqs)
        {
            CustomPiece piece = new CustomPiece(name, basePrefab, new PieceConfig
            {
                Name = display, Description = desc,
                PieceTable = PieceTables.Hammer, Category = Category,
                CraftingStation = Jotunn.Configs.CraftingStations.Workbench,
                Requirements = reqs
            });
            // A null PiecePrefab means the base piece was not found. The station is skipped with a
            // warning and never added to the piece manager.
            if (piece.PiecePrefab == null)
            {
                Plugin.Log.LogWarning("Base de estação não encontrada: " + basePrefab);
                return;
            }
            GameObject prefab = piece.PiecePrefab;
            // Stripping runs before RoStation is attached, so the loop, which destroys every
            // Interactable and Hoverable it finds, cannot remove the new component.
            StripInteractables(prefab);

            RoStation station = prefab.AddComponent<RoStation>();
            station.Type = type;
            station.DisplayName = display;

            // Only the shop gets a trader. It sits on a child object under the piece, starts
            // disabled with an empty item list, and is stored on the station. The list stays empty
            // until FillCatalog runs.
            if (type == StationType.Shop)
            {
                GameObject traderGo = new GameObject("ro_trader");
                traderGo.transform.SetParent(prefab.transform, false);
                Trader trader = traderGo.AddComponent<Trader>();
                trader.enabled = false;
                trader.m_name = display;
                trader.m_items = new List<Trader.TradeItem>();
                station.Trader = trader;
            }

            PieceManager.Instance.AddPiece(piece);
        }

        // Only our RoStation should provide the interaction.
        private static void StripInteractables(GameObject root)
        {
            // The true argument includes inactive children. Piece, WearNTear and ZNetView are
            // kept, since they carry building placement, structure health and network sync.
            // Anything else that is interactable, hoverable or a crafting station is destroyed at
            // once, so later steps in Add see the prefab already without it.
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb == null) continue;
                if (mb is Piece || mb is WearNTear || mb is ZNetView) continue;
                if (mb is Interactable || mb is Hoverable || mb is CraftingStation)
                    Object.DestroyImmediate(mb);
            }
        }

        public static bool IsModTrader(Trader t)
        {
            // A trader belongs to the mod when its own object or any parent holds a RoStation, as
            // the shop's trader child does. A null trader yields false.
            return t != null && t.GetComponentInParent<RoStation>() != null;
        }

        public static void FillCatalog(Trader trader)
        {
            // The trader is filled only once: a list that already has rows is left as it is, so
            // repeated calls add no duplicates.
            if (trader.m_items != null && trader.m_items.Count > 0) return;

            trader.m_items = new List<Trader.TradeItem>();
            foreach (Entry e in Catalog)
            {
                // Needs the object database. Without it, every row is skipped with a warning and
                // the list stays empty, so the next call tries again.
                GameObject itemGo = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(e.Prefab) : null;
                ItemDrop drop = itemGo != null ? itemGo.GetComponent<ItemDrop>() : null;
                if (drop == null) { Plugin.Log.LogWarning("Kafra: item não encontrado " + e.Prefab); continue; }
                // The remaining text fields get empty strings rather than being left null.
                trader.m_items.Add(new Trader.TradeItem
                {
                    m_prefab = drop,
                    m_stack = e.Stack,
                    m_price = e.Price,
                    m_requiredGlobalKey = e.Key ?? "",
                    m_name = "", m_tooltip = "",
                    m_buyKey = "", m_incrementKey = ""
                });
            }
        }
    }
}
