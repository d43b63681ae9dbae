/*
 * Registers one material item for each card definition, cloning the same base prefab each time and
 * naming it from the card's display text, with a separate prefix for MVP cards. When the prefab
 * cache holds the card's trophy, the item also takes that trophy's first icon.
 */
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Content
{
    public static class CardItems
    {
        private const string BasePrefab = "Ruby";

        public static void Register()
        {
            int count = 0;
            foreach (CardDef def in Cards.All)
            {
                CustomItem item = new CustomItem(def.ItemName, BasePrefab, new ItemConfig
                {
                    Name = (def.Mvp ? "Carta MVP " : "Carta ") + def.Display,
                    Description = "Carta de " + def.Display + "."
                });
                // A null ItemDrop means the clone failed. The card is skipped without a warning
                // and is left out of the logged count, so 98/100 would mean two cards were
                // dropped.
                if (item.ItemDrop == null) continue;

                ItemDrop.ItemData.SharedData s = item.ItemDrop.m_itemData.m_shared;
                s.m_itemType = ItemDrop.ItemData.ItemType.Material;
                s.m_maxStackSize = 20;
                s.m_weight = 0.1f;
                s.m_value = 0;
                s.m_teleportable = true;

                GameObject trophyPrefab = PrefabManager.Cache.GetPrefab<GameObject>(def.Trophy);
                ItemDrop trophyDrop = trophyPrefab != null ? trophyPrefab.GetComponent<ItemDrop>() : null;
                if (trophyDrop != null && trophyDrop.m_itemData.m_shared.m_icons != null && trophyDrop.m_itemData.m_shared.m_icons.Length > 0)
                {
                    // Only the first trophy icon is copied, into a new one-element array. Without
                    // a trophy, the card keeps the base prefab's icon.
                    s.m_icons = new[] { trophyDrop.m_itemData.m_shared.m_icons[0] };
                }

                ItemManager.Instance.AddItem(item);
                count++;
            }
            Plugin.Log.LogInfo("Cartas registradas: " + count + "/" + Cards.All.Count);
        }
    }
}
