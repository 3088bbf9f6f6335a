using UnityEngine;
using UnityEngine.UI;

public class UILWorker : MonoBehaviour {
    public Image Resource;

    public Animator Animator;
    
    public void SetWalker(bool walking) {
        string state = walking ? "walk" : "idle";
        // This checks the state a crossfade heads to, or else the current one, so neither a
        // crossfade to the same state nor the state already playing is restarted every call.
        var info = Animator.IsInTransition(0) ? Animator.GetNextAnimatorStateInfo(0) : Animator.GetCurrentAnimatorStateInfo(0);
        if (!info.IsName(state)) {
            Animator.CrossFade(state, 0.2f);
        }
    }
}
