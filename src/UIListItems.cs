/*
 * Syncs a list of spawned UI items with a source collection, keeping items whose Item matches the
 * source in order and spawning or destroying the rest. Items already in place survive a refresh
 * instead of being rebuilt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class UIListItems
{
    /// <summary>
    /// When PrefabGet is set, it picks the prefab for each spawned source item, replacing Prefab.
    /// </summary>
    public struct PrefabData<T, S> where T : MonoBehaviour, IUIItem<T, S> where S : class
    {
        public PrefabData(T prefab)
        {
            Prefab = prefab;
            PrefabGet = null;
        }

        public T Prefab;
        public Func<S, T> PrefabGet;
    }

    public static void RefreshList<T, S>(List<T> items, List<S> source, T prefab,
                                         Func<S, bool> selector = null) where T : MonoBehaviour, IUIItem<T, S> where S : class
        => RefreshList(items, new ListOrArray<S>(source), new PrefabData<T, S>(prefab), selector);

    public static void RefreshList<T, S>(List<T> items, S[] source, T prefab,
                                         Func<S, bool> selector = null) where T : MonoBehaviour, IUIItem<T, S> where S : class
        => RefreshList(items, new ListOrArray<S>(source), new PrefabData<T, S>(prefab), selector);

    public static void RefreshList<T, S>(List<T> items, ListOrArray<S> source, PrefabData<T, S> prefabs,
                                         Func<S, bool> selector = null) where T : MonoBehaviour, IUIItem<T, S> where S : class
    {
        var prefab = prefabs.Prefab;

        // The template is deactivated.
        if (prefab != null)
            prefab.gameObject.SetActive(false);

        // i points at the next spawned item to match. Entries before it already match the filtered
        // source.
        int i = 0;
        for (int k = 0; k < source.Count; k++)
        {
            var item = source[k];

            // Source entries rejected by the selector get no item.
            if (selector != null && !selector(item))
                continue;

            // Destroys items until one matches. For items [A,B,C] and source [A,C], B is destroyed
            // and A and C are kept. For items [B,A] and source [A,B], B is destroyed for A and
            // then respawned at the end.
            while (i < items.Count && items[i].Item != item)
            {
                UnityEngine.Object.Destroy(items[i].gameObject);
                items.RemoveAt(i);
            }

            if (i < items.Count)
            {
                if (items[i].Item == item)
                {
                    i++;
                    continue;
                }
            }
			
			if (prefabs.PrefabGet != null)
				prefab = prefabs.PrefabGet(item);

            var spawned = prefab.Create();
            if (item is MonoBehaviour mb)
            {
                // The first "Prefab" in the clone's name is replaced with the source object's
                // name.
                int index = spawned.name.IndexOf("Prefab");
                if (index >= 0)
                    spawned.name = spawned.name.Remove(index, "Prefab".Length).Insert(index, mb.name);
            }

            if (items.Count > 0)
                spawned.transform.SetSiblingIndex(items[items.Count - 1].transform.GetSiblingIndex() + 1);

            items.Add(spawned);

            spawned.Initialise(item);
            i++;
        }

        // Items left past the last matched source entry no longer have a source and are destroyed.
        while (i < items.Count)
        {
            UnityEngine.Object.Destroy(items[i].gameObject);
            items.RemoveAt(i);
        }
    }

    public static void ClearList<T>(List<T> items) where T : MonoBehaviour
    {
        for (int i = 0; i < items.Count; i++)
            UnityEngine.Object.Destroy(items[i].gameObject);

        items.Clear();
    }
}
