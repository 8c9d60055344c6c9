/*
 * Runs while an Animator state is active: on entry it draws a random delay from delayRange, counts
 * it down each update, then fires the transition and draws a new delay, so the transition repeats
 * for as long as the state stays active.
 */
using UnityEngine;

public class DelayedTransition : StateMachineBehaviour
{
    public Vector2   delayRange = new Vector2(5, 10);

    public  string   triggerName;
    public  string   stateName;
    private float    mRemainTime;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        mRemainTime = Random.Range(delayRange.x, delayRange.y);
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // A drawn delay of zero or less is never counted down, so nothing fires until the state is
        // entered again.
        if (mRemainTime > 0)
        {
            mRemainTime -= Time.deltaTime;

            if (mRemainTime <= 0)
            {
                PlayTransition(animator);

                mRemainTime = Random.Range(delayRange.x, delayRange.y);
            }
        }
    }

    public void PlayTransition(Animator animator)
    {
        // Either step, both or neither may run, depending on which names are filled in.
        if(string.IsNullOrEmpty(triggerName) == false)
        {
            animator.SetTrigger(triggerName);
        }

        if(string.IsNullOrEmpty(stateName) == false)
        {
            animator.Play(stateName);
        }
    }
}
