/*
 * Fires an Animator trigger by name, for example from an animation event.
 */
using UnityEngine;

namespace Quavinix
{
    public class NestedAnimatorScript : MonoBehaviour
    {
        public Animator NestedAnimator;

        public void TriggerAnimation (string animationTrigger)
        {
            NestedAnimator.SetTrigger(animationTrigger);
        }
    }
}
