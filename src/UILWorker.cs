using UnityEngine;
using UnityEngine.UI;

public class UILWorker : MonoBehaviour {
    public Image Resource;

    public Animator Animator;
    
    public void SetWalker(bool walking) {
        string state = walking ? "walk" : "idle";
        // This checks the next state, so a crossfade already heading to the same state isn't
        // restarted every call.
        if (!Animator.GetNextAnimatorStateInfo(0).IsName(state)) {
            Animator.CrossFade(state, 0.2f);
        }
    }
}
