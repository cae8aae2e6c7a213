/*
 * Hides the animated object's sprite while an animator state is active by setting its alpha to
 * zero on entry. The RGB color is left unchanged.
 */
using UnityEngine;

public class alp : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SpriteRenderer sr = animator.GetComponent<SpriteRenderer>();

        if (sr != null)
        {
            Color c = sr.color;
            c.a = 0f; // completamente invisibile
            sr.color = c;
        }
    }
    /// <summary>
    /// Alpha goes back to 1 regardless of its value before the state began.
    /// </summary>
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SpriteRenderer sr = animator.GetComponent<SpriteRenderer>();

        if (sr != null)
        {
            Color c = sr.color;
            c.a = 1f; // completamente visibile
            sr.color = c;
        }
    }
}
