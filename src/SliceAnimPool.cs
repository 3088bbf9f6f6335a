using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses the door animations of the tower floors. Free animations rest inactive under the
/// DoorOpen prefab's parent.
/// </summary>
public class SliceAnimPool : MonoBehaviour
{
	public SliceAnimation DoorOpen;

	private readonly List<SliceAnimation> free = new List<SliceAnimation>();
	private readonly Dictionary<SliceAnimation, SliceAnimation> prefabOf = new Dictionary<SliceAnimation, SliceAnimation>();

	/// <summary>
	/// A free animation made from prefab, or a new one, bound to parent and shown.
	/// </summary>
	public SliceAnimation Create(Transform parent, SliceAnimation prefab)
	{
		SliceAnimation anim = null;
		for (int i = 0; i < free.Count; i++)
		{
			// Pooled animations destroyed with their floor are dropped.
			if (free[i] == null)
			{
				free.RemoveAt(i--);
				continue;
			}

			if (prefabOf[free[i]] == prefab)
			{
				anim = free[i];
				free.RemoveAt(i);
				break;
			}
		}

		if (anim == null)
		{
			anim = UnityExt.Instantiate(prefab, prefab.transform.parent, true, false);
			prefabOf[anim] = prefab;
		}

		anim.Initialise(this);
		anim.Bind(parent);
		anim.gameObject.SetActive(true);
		return anim;
	}

	/// <summary>
	/// Hides the animation and keeps it for reuse; returning it twice keeps it once.
	/// </summary>
	public void Return(SliceAnimation anim)
	{
		if (anim == null || free.Contains(anim))
			return;

		anim.gameObject.SetActive(false);
		free.Add(anim);
	}
}
