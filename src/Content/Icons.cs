/*
 * Finds the first inventory icon of an item prefab by name. It looks in the game's object database
 * first and falls back to the prefab cache.
 */
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace RagnarokValheim.Content
{
    public static class Icons
    {
        private static readonly Dictionary<string, Sprite> Cache = new Dictionary<string, Sprite>();

        public static Sprite ForItem(string prefab)
        {
            if (string.IsNullOrEmpty(prefab)) return null;
            // A cached sprite is reused only while Unity still reports it as alive. Failed lookups
            // are never cached, so a missing icon is searched again on every call.
            if (Cache.TryGetValue(prefab, out Sprite cached) && cached != null) return cached;

            GameObject go = null;
            if (ObjectDB.instance != null) go = ObjectDB.instance.GetItemPrefab(prefab);
            if (go == null) go = PrefabManager.Cache.GetPrefab<GameObject>(prefab);

            ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
            Sprite sprite = drop != null && drop.m_itemData.m_shared.m_icons != null && drop.m_itemData.m_shared.m_icons.Length > 0
                ? drop.m_itemData.m_shared.m_icons[0] : null;
            if (sprite != null) Cache[prefab] = sprite;
            return sprite;
        }
    }
}
