// Stand-in for the Jotunn modding library: console commands and the custom items, pieces and status effects it registers.
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        /// <summary>args are the words after the command name.</summary>
        public abstract void Run(string[] args);
    }

    /// <summary>A clone of a game item prefab, renamed, with the ItemConfig applied.</summary>
    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig Config { get; }

        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            Config = itemConfig ?? new ItemConfig();
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefabName);
            if (ItemPrefab == null) return;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            if (ItemDrop == null) { Log.Warning($"Prefab {basePrefabName} has no ItemDrop, item {name} is not made"); return; }
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            Config.Apply(ItemDrop);
        }

        public bool IsValid() => ItemPrefab != null && ItemDrop != null;
        public override string ToString() => ItemPrefab != null ? ItemPrefab.name : "(invalid item)";
    }

    /// <summary>A clone of a game piece prefab, renamed, with the PieceConfig applied.</summary>
    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public PieceConfig Config { get; }
        public string PieceTable => Config.PieceTable;
        public string Category => Config.Category;

        public CustomPiece(string name, string basePrefabName, PieceConfig pieceConfig)
        {
            Config = pieceConfig ?? new PieceConfig();
            PiecePrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefabName);
            if (PiecePrefab == null) return;
            Piece = PiecePrefab.GetComponent<Piece>();
            if (Piece == null) { Log.Warning($"Prefab {basePrefabName} has no Piece, piece {name} is not made"); PiecePrefab = null; return; }
            Config.Apply(Piece);
        }

        public bool IsValid() => PiecePrefab != null && Piece != null;
        public override string ToString() => PiecePrefab != null ? PiecePrefab.name : "(invalid piece)";
    }

    public class CustomStatusEffect
    {
        public StatusEffect StatusEffect { get; }
        public bool FixReference { get; }
        /// <summary>fixReference is ignored: the stand-in's assets carry no mock references.</summary>
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference = false) { StatusEffect = statusEffect; FixReference = fixReference; }
        public bool IsValid() => StatusEffect != null;
        public override string ToString() => StatusEffect != null ? StatusEffect.name : "(invalid status effect)";
    }
}
