/*
 * Plays an open or close animation on a pooled object parented to a slice, optionally holding it
 * on its first frame for a delay. It hands itself back to its SliceAnimPool once the clip ends or
 * two seconds after the start time.
 */
using UnityEngine;

public class SliceAnimation : MonoBehaviour
{
    public Animator                            Animator;

    public string                              OpenState  = "Open";
    public string                              CloseState = "Close";

    public bool                                DestroyOnDisable = true;
    private Transform                          slice;
    private SliceAnimPool                      pool;

    private float                              startTime = -1.0f;
    
    public float AnimationLerp
    {
        get
        {
            // Rises from 0 at startTime to 1 one second later.
            return Mathf.InverseLerp(0.0f, 1.0f, Time.time - startTime);
        }
    }

    public void Initialise(SliceAnimPool _pool)
    {
        pool = _pool;
    }

    public Transform BoundTo
    {
        get
        {
            return slice;
        }
    }

    /// <summary>
    /// Rebinding to the current slice does nothing. Unbinding returns the object to the pool and
    /// reparents it under the parent of the pool's DoorOpen object.
    /// </summary>
    public void Bind(Transform _slice)
    {
        if (slice == _slice)
        {
            return;
        }

        slice = _slice;

        if (slice == null)
        {
            startTime = -1.0f;

            pool.Return(this);

            transform.SetParent(pool.DoorOpen.transform.parent, false);
        }
        else
        {
            transform.SetParent(slice, false);
        }
    }

    public void OpenIn(float delay)
    {
        startTime = Time.time + delay;

        Animator.Play(OpenState, 0, 0.0f);
        // A delay freezes the animator on the clip's first frame; Update restores the speed once
        // startTime passes.
        Animator.speed = delay > 0.0f ? 0 : 1;
    }

    public void CloseIn(float delay)
    {
        startTime = Time.time + delay;

        Animator.Play(CloseState, 0, 0.0f);
        Animator.speed = delay > 0.0f ? 0 : 1;
    }

    public void Update()
    {
        if (Animator.speed == 0.0f && Time.time > startTime)
        {
            Animator.speed = 1.0f;
        }

        if (Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f || Time.time > startTime + 2.0f)
        {
            Bind(null);
        }
    }
}
