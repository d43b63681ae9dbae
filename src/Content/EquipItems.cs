/*
 * Registers each special equipment definition as a clone of its named base prefab, turns off
 * durability, fixes quality at 1 and zeroes the value. When the definition's multiplier differs
 * from 1, it scales armor, block power and every damage type. Entries whose base cannot be cloned
 * are warned about and skipped.
 */
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using RagnarokValheim.Data;

namespace RagnarokValheim.Content
{
    public static class EquipItems
    {
        public static void Register()
        {
            int count = 0;
            foreach (EquipDef def in Equipment.All)
            {
                CustomItem item = new CustomItem(def.Id, def.Base, new ItemConfig
                {
                    Name = def.Name,
                    Description = "Equipamento especial. " + def.Source + "."
                });

                if (item.ItemDrop == null)
                {
                    Plugin.Log.LogWarning("Equipamento sem base (" + def.Base + "): " + def.Id);
                    continue;
                }

                ItemDrop.ItemData.SharedData s = item.ItemDrop.m_itemData.m_shared;
                s.m_useDurability = false;
                s.m_maxQuality = 1;
                s.m_value = 0;

                // Example: with a multiplier of 1.5, an armor of 10 becomes 15 and 20 slash damage
                // becomes 30. A multiplier of exactly 1 leaves every stat untouched.
                if (def.StatMult != 1f)
                {
                    s.m_armor *= def.StatMult;
                    s.m_blockPower *= def.StatMult;
                    // The damage set is read into a local, scaled with Modify and assigned back to
                    // the shared data.
                    HitData.DamageTypes dt = s.m_damages;
                    dt.Modify(def.StatMult);
                    s.m_damages = dt;
                }

                // For items built on BeltStrength, the base's equip status effect is cleared, so
                // wearing one does not apply it.
                if (def.Base == "BeltStrength") s.m_equipStatusEffect = null;

                ItemManager.Instance.AddItem(item);
                count++;
            }
            Plugin.Log.LogInfo("Equipamentos especiais registrados: " + count + "/" + Equipment.All.Count);
        }
    }
}
