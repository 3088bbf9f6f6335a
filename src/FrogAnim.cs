/*
 * Shows the frog's growth and colour according to the larvae evolution level. It also plays idle
 * and action animations.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using UnityEngine;

public class FrogAnim : MonoBehaviour
{
	public Animator Animator;
	public FrogLevel[] FrogLevels;
	public Material[] FrogMaterials;

	private float nextIdleTime;

	private string lastAction;

	public void Update()
	{
		// Evolve frog growth
		int evolution = Game.Instance.Larvae.Evolution;
		float evoTime = Game.Instance.Larvae.TimeSinceEvolution;

		if (Time.time > nextIdleTime)
		{
			if (GetIsIdle())
				Animator.Play("idle" + Random.Range(1, 1), 0);
			nextIdleTime = Time.time + Random.Range(1f, 10f);
		}

		// Show frog growth components correctly
		for (int i = 0; i < FrogLevels.Length; i++)
		{
			FrogLevel lvl = FrogLevels[i];
			for (int j = 0; j < lvl.Transforms.Length; j++)
			{
				Transform trans = lvl.Transforms[j];
				// Parts for every level up to the current evolution are shown. Only the newest
				// level's parts pop in, with an eased scale over the first second, while the sign
				// of x keeps mirrored parts mirrored.
				trans.gameObject.SetActive(evolution >= i);
				trans.localScale = new Vector3(Mathf.Sign(trans.localScale.x), 1, 1) * (evolution == i ? Easing.BubbleEase(0, 1, 1, 5, Mathf.InverseLerp(0, 1f, evoTime)) : 1f);
			}
		}

		// Animate colour change
		FrogLevel fromLevel = FrogLevels[Mathf.Clamp(evolution - 1, 0, FrogLevels.Length - 1)];
		FrogLevel toLevel = FrogLevels[Mathf.Clamp(evolution, 0, FrogLevels.Length - 1)];
		float colourAmt = Mathf.InverseLerp(0, 0.5f, evoTime);
		for (int i = 0; i < FrogMaterials.Length; i++)
			FrogMaterials[i].color = Color.Lerp(fromLevel.Colour, toLevel.Colour, colourAmt);
	}

	public bool GetIsIdle()
	{
		// Counts as idle once the animator has left the last requested action state.
		return !Animator.GetCurrentAnimatorStateInfo(0).IsName(lastAction);
	}
	
	public void PlayAction(string name, float ntime)
	{
		// Repeating the same action jumps straight to ntime. A new action cross-fades over 0.1.
		if (lastAction == name)
			Animator.Play(name, 0, ntime);
		else
		{
			lastAction = name;
			Animator.CrossFade(name, 0.1f, 0, ntime);
		}
	}

	[System.Serializable]
	public class FrogLevel
	{
		public Transform[] Transforms;
		public Color Colour = Color.white;
	}
}
