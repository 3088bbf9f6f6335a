/*
 * Keeps one UIFactorySlice per slime floor, cloning a hidden prefab each frame up to the highest
 * unlocked floor. It reports Milk and Soil as its first two desired resources.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISlimeFactory : UIWorld
{
    public UIFactorySlice SlicePrefab;

    public List<UIFactorySlice> Slices = new List<UIFactorySlice>();

    public void Awake()
    {
        SlicePrefab.gameObject.SetActive(false);
    }

    public void Update()
    {
        base.Update();

        WSlimeTower tower = Game.Slime;
        // Every unlocked floor gets a slice; RequireSlice also creates slices for any lower
        // floors, locked or not.
        for (int i = 0; i < tower.SlimeMetas.Length; i++)
        {
            SlimeMeta meta = tower.SlimeMetas[i];
            if (!meta.Unlocked)
                continue;

            RequireSlice(i);
        }
    }

    public UIFactorySlice RequireSlice(int floorId)
    {
        // Slices are created in floor order until floorId is covered, stopping early at the first
        // floor with no meta.
        while (floorId >= Slices.Count)
        {
            SlimeMeta meta = Game.Slime.GetSlimeMeta(Slices.Count);
            if (meta == null)
                break;
            
            UIFactorySlice slice = UnityExt.Instantiate( SlicePrefab, SlicePrefab.transform.parent, false, true);
            // Each clone takes the prefab's sibling index, which places it just before the prefab.
            slice.transform.SetSiblingIndex(SlicePrefab.transform.GetSiblingIndex());
            slice.gameObject.SetActive(true);

            slice.Initialise(this, meta);
            Slices.Add(slice);
        }

        return Slices[floorId];
    }
    public UIFactorySlice GetSlice(int floorId)
    {
        if (floorId < 0) Debug.LogError("Attempted to get floor " + floorId);

        // Returns null instead of throwing for floors with no slice yet.
        return floorId < Slices.Count ? Slices[floorId] : null;
    }


    public override Currency GetDesiredResource(int resourceId)
    {
        // Resource 0 is Milk and 1 is Soil; any other id defers to the base class.
        return resourceId == 0 ? Currency.Milk :
            resourceId == 1 ? Currency.Soil :
                base.GetDesiredResource(resourceId);
    }
}
