// Stand-in for the Jotunn modding library: Main, network-compatibility attribute, config records.
using System;
using UnityEngine;

namespace Jotunn
{
    /// <summary>
    /// Imitates the few Jotunn types the plug-in uses as plain records. The compatibility attribute
    /// is only stored. PieceConfig.Apply writes the station and requirements onto the piece itself,
    /// keeping only items that ObjectDB knows.
    /// </summary>
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Extensions
{
    /// <summary>The plug-in imports this namespace; none of its members are called.</summary>
    public static class GameObjectExtensions { }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod, ClientMustHaveMod, ServerMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    /// <summary>Plain data: there is one peer, so nothing is compared.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        { EnforceModOnClients = enforceModOnClients; EnforceSameVersion = enforceSameVersion; }
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; }
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }
        public RequirementConfig() { }
        public RequirementConfig(string item, int amount = 1, int amountPerLevel = 0, bool recover = false)
        { Item = item; Amount = amount; AmountPerLevel = amountPerLevel; Recover = recover; }
    }

    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Amount { get; set; } = 1;
        public string CraftingStation { get; set; }
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
        public Sprite[] Icons { get; set; }

        /// <summary>Writes name, description and icons into the item's shared data.</summary>
        public void Apply(ItemDrop drop)
        {
            var shared = drop.m_itemData.m_shared;
            if (!string.IsNullOrEmpty(Name)) shared.m_name = Name;
            if (!string.IsNullOrEmpty(Description)) shared.m_description = Description;
            if (Icons != null && Icons.Length > 0) shared.m_icons = Icons;
        }
    }

    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public string CraftingStation { get; set; }
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];

        public void Apply(Piece piece)
        {
            if (!string.IsNullOrEmpty(Name)) piece.m_name = Name;
            if (!string.IsNullOrEmpty(Description)) piece.m_description = Description;
            // The named station prefab and the required items are resolved, as Jotunn does.
            var station = string.IsNullOrEmpty(CraftingStation) || ZNetScene.instance == null ? null : ZNetScene.instance.GetPrefab(CraftingStation);
            if (station != null) piece.m_craftingStation = station.GetComponent<global::CraftingStation>();
            var reqs = new System.Collections.Generic.List<Piece.Requirement>();
            foreach (var r in Requirements ?? new RequirementConfig[0])
            {
                var item = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(r.Item) : null;
                if (item != null) reqs.Add(new Piece.Requirement { m_resItem = item.GetComponent<ItemDrop>(), m_amount = r.Amount, m_recover = r.Recover });
            }
            // With no ObjectDB, every requirement is dropped and the piece costs nothing to build.
            piece.m_resources = reqs.ToArray();
        }
    }

    /// <summary>Prefab names of the game's crafting stations.</summary>
    public static class CraftingStations
    {
        public static string Workbench => "piece_workbench";
        public static string Cauldron => "piece_cauldron";
    }

    /// <summary>Names of the game's piece tables.</summary>
    public static class PieceTables
    {
        public static string Hammer => "_HammerPieceTable";
    }
}
