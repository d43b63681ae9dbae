/*
 * Keeps per-item refine levels and socketed cards as strings in an item's m_customData and derives
 * equipment rules from the item type. Each setter creates the dictionary when it is missing and
 * removes its key on a zero or empty value, so any getter reads the default back. GetKind maps
 * item types to equipment kinds, and refinability, card slots and card acceptance all build on
 * that mapping. Refine multipliers and zeny and card-removal costs combine fixed curves with
 * config values. FoodDef is a plain data holder with no logic.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
public class FoodDef
{
    public string Prefab; public string Name; public Sprite Icon; public int Tier;
    public float Hp, Stamina, Eitr, Regen, Duration;
    public bool FromMod;
    public float GiveHp, GiveStamina, GiveEitr, GiveRegen;
}

public static class EquipData
{
    public const string RefineKey = "ro_refine";
    public const string CardsKey  = "ro_cards";
    public const int MaxRefine = 10;

    public static int GetRefine(ItemDrop.ItemData item)
    {
        if (item == null || item.m_customData == null) return 0;
        string s; int v;
        // A missing key or a non-numeric value both give refine 0.
        return item.m_customData.TryGetValue(RefineKey, out s) && int.TryParse(s, out v) ? v : 0;
    }
    public static void SetRefine(ItemDrop.ItemData item, int level)
    {
        if (item.m_customData == null) item.m_customData = new Dictionary<string, string>();
        // The level is stored as given. Zero or below deletes the key.
        if (level <= 0) item.m_customData.Remove(RefineKey); else item.m_customData[RefineKey] = level.ToString();
    }

    public static List<string> GetCards(ItemDrop.ItemData item)
    {
        var list = new List<string>();
        if (item == null || item.m_customData == null) return list;
        string s;
        if (item.m_customData.TryGetValue(CardsKey, out s) && !string.IsNullOrEmpty(s))
            foreach (string t in s.Split(',')) if (!string.IsNullOrEmpty(t)) list.Add(t);
        return list;
    }
    public static void SetCards(ItemDrop.ItemData item, List<string> cards)
    {
        if (item.m_customData == null) item.m_customData = new Dictionary<string, string>();
        // An empty list deletes the key rather than storing an empty string.
        if (cards.Count == 0) item.m_customData.Remove(CardsKey);
        else item.m_customData[CardsKey] = string.Join(",", cards.ToArray());
    }

    public static CardDef CardOf(ItemDrop.ItemData item)
    {
        if (item == null) return null;
        CardDef c;
        // The lookup first tries the drop prefab name. It then falls back to matching the shared
        // name against "Carta " or "Carta MVP " plus the display name, and the first card in
        // Cards.All that matches wins.
        if (item.m_dropPrefab != null && Cards.ByItem.TryGetValue(item.m_dropPrefab.name, out c)) return c;
        foreach (var card in Cards.All)
            if (item.m_shared.m_name == "Carta " + card.Display || item.m_shared.m_name == "Carta MVP " + card.Display) return card;
        return null;
    }

    public enum Kind { None, Weapon, Shield, Armor, Helmet, Garment, Shoes, Accessory }
    public static Kind GetKind(ItemDrop.ItemData item)
    {
        if (item == null || item.m_shared == null) return Kind.None;
        // The switch compares the enum's name as a string. Any type not listed maps to None.
        switch (item.m_shared.m_itemType.ToString())
        {
            case "OneHandedWeapon": case "TwoHandedWeapon": case "TwoHandedWeaponLeft": case "Bow": return Kind.Weapon;
            case "Shield": return Kind.Shield;
            case "Chest": return Kind.Armor;
            case "Helmet": return Kind.Helmet;
            case "Shoulder": return Kind.Garment;
            case "Legs": return Kind.Shoes;
            case "Utility": case "Trinket": return Kind.Accessory;
            default: return Kind.None;
        }
    }
    public static bool IsWeapon(ItemDrop.ItemData item) { return GetKind(item) == Kind.Weapon; }
    public static bool IsRefinable(ItemDrop.ItemData item)
    {
        Kind k = GetKind(item);
        // Accessories have a kind and accept cards, but they are not refinable.
        return k == Kind.Weapon || k == Kind.Shield || k == Kind.Armor || k == Kind.Helmet || k == Kind.Garment || k == Kind.Shoes;
    }
    public static bool AcceptsCard(ItemDrop.ItemData item, CardDef card)
    {
        // Each kind accepts only the card slot of the same name. Kind None accepts nothing.
        switch (GetKind(item))
        {
            case Kind.Weapon:    return card.Slot == CardSlot.Weapon;
            case Kind.Shield:    return card.Slot == CardSlot.Shield;
            case Kind.Armor:     return card.Slot == CardSlot.Armor;
            case Kind.Helmet:    return card.Slot == CardSlot.Helmet;
            case Kind.Garment:   return card.Slot == CardSlot.Garment;
            case Kind.Shoes:     return card.Slot == CardSlot.Shoes;
            case Kind.Accessory: return card.Slot == CardSlot.Accessory;
            default: return false;
        }
    }
    public static int SlotCount(ItemDrop.ItemData item)
    {
        Kind k = GetKind(item);
        if (k == Kind.None) return 0;
        // Weapons at or above the configured quality get two slots. Every other kind gets one.
        if (k == Kind.Weapon && item.m_quality >= RoConfig.WeaponSecondSlotQuality.Value) return 2;
        return 1;
    }

    public static float WeaponRefineMultiplier(int refine)
    {
        float bonus = 0f;
        // Levels 1 to 4 add 3% each, 5 to 7 add 4%, and 8 and up add 6%. At refine 5 that is
        // 12+4=16, giving 1.16. At refine 10 it is 12+12+18=42, giving 1.42.
        for (int i = 1; i <= refine; i++) bonus += i <= 4 ? 3f : (i <= 7 ? 4f : 6f);
        return 1f + bonus / 100f;
    }
    /// <summary>
    /// Linear at 4% per level, so refine 10 gives 1.4.
    /// </summary>
    public static float ArmorRefineMultiplier(int refine) { return 1f + refine * 0.04f; }

    public static long RefineZenyCost(int targetLevel)
    {
        // The cost is the base times (target+1) times the tier. Target 3 costs 4 times the base,
        // target 5 costs 6×2=12 times, and target 8 costs 9×4=36 times.
        long tier = targetLevel >= 8 ? 4 : (targetLevel >= 5 ? 2 : 1);
        return (long)RoConfig.RefineZenyBase.Value * (targetLevel + 1) * tier;
    }
    public static long CardRemovalCost(CardDef card)
    {
        // Tier 4 gives 1000×4^1.5 = 8000, and an MVP card triples that to 24000. The config
        // multiplier is applied last, and the result is truncated to a long.
        double cost = 1000.0 * Math.Pow(card.Tier, 1.5);
        if (card.Mvp) cost *= 3.0;
        return (long)(cost * RoConfig.CardRemovalCostMultiplier.Value);
    }
}
}
