/*
 * Drives an Animator, replaying a random idle state on layer 1 every 1 to 10 seconds.
 */
using UnityEngine;

public class HydraAnim : MonoBehaviour
{
	private Animator animator;

	private float nextIdleTime;

	public void Awake()
	{
		animator = GetComponent<Animator>();
	}

	public void OnEnable()
	{
		animator.SetFloat("Random", Random.value * 2f);
	}

	public void Update()
	{
		if (Time.time > nextIdleTime)
		{
			// The integer Random.Range excludes its upper bound, so this picks idle1 or idle2.
			animator.Play("idle" + Random.Range(1, 3), 1);
			nextIdleTime = Time.time + Random.Range(1f, 10f);
		}
	}

	public void PlaySpawn()
	{
		animator.Play("spawn", 0);
	}

	public void PlayAction(string name)
	{
		animator.CrossFade(name, 0.1f, 0);
	}
}
