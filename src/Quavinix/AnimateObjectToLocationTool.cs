/*
 * Moves one chosen object to one chosen target when given a text command such as "A to B in 1.25".
 * AnimateToLocation splits the text into two names and a number of seconds, finds the objects by
 * exact name in the two lists, and starts the PlayMovingAnimation coroutine. That coroutine steps
 * the object from its start position toward the target once per frame, shaping the motion with
 * animCurve.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;

namespace Quavinix
{
    public class AnimateObjectToLocationTool : MonoBehaviour
    {
        /// <summary>
        /// Maps progress from 0 to 1 onto the Lerp factor, so the curve's value at 1 decides where
        /// the object finishes.
        /// </summary>
        [SerializeField]
        public AnimationCurve animCurve;
        [SerializeField]
        public GameObject[] objects;
        [SerializeField]
        public GameObject[] targets;

        /// <summary>
        /// Substring throws if " to " or " in " is missing, and float.Parse throws if the text
        /// after " in " is not a number.
        /// </summary>
        public void AnimateToLocation(string animationInfo)
        {
            GameObject animatedObject = null;
            GameObject targetObject = null;
            float seconds = 0f;
            // string is formatted like the following
            // "MovieAnimationObject to DestinationObject in 1.25"
            // or
            // "SpaceTallApple to AppleTargetPos in 2.15"

            int firstTokenSpace = animationInfo.IndexOf(" to ");
            // Adding 3 lands on the space after "to", which Trim removes. For "A to B in 1.25"
            // this gives 4, and " in " is found at 6.
            int firstEndToken = firstTokenSpace + 3;
            int lastTokenSpace = animationInfo.IndexOf(" in ");
            int lastEndToken = lastTokenSpace + 3;

            string animatedObjectString = animationInfo.Substring(0, firstTokenSpace);
            string animatedObjectStringTrimmed = animatedObjectString.Trim();

            // With the example above, this takes the 2 characters from index 4, which is " B".
            string targetObjectString = animationInfo.Substring(firstEndToken, lastTokenSpace - firstEndToken);
            string targetObjectStringTrimmed = targetObjectString.Trim();

            string secondsString = animationInfo.Substring(lastEndToken);
            string trimmedSeconds = secondsString.Trim();

            // The invariant culture keeps "." as the decimal separator whatever the machine's
            // locale.
            seconds = float.Parse(trimmedSeconds, CultureInfo.InvariantCulture);

            bool matchFoundForAnimated = false;
            bool matchFoundForTarget = false;

            // The loop does not stop at the first hit, so if two objects share a name, the later
            // one is used.
            foreach (GameObject item in objects)
            {
                if (animatedObjectStringTrimmed.Equals(item.name))
                {
                    matchFoundForAnimated = true;
                    animatedObject = item;
                }

            }

            foreach (GameObject item in targets)
            {
                if (targetObjectStringTrimmed.Equals(item.name))
                {
                    matchFoundForTarget = true;
                    targetObject = item;
                }
            }


            if (!matchFoundForAnimated || !matchFoundForTarget)
            {
                Debug.LogWarning("A match could not be found. Make sure the names typed in the anim event perfectly match on of the game objects in the Editor lists");
            }


            StartCoroutine(this.PlayMovingAnimation(animatedObject, targetObject, seconds));

        }

        public IEnumerator PlayMovingAnimation(GameObject animatedObject, GameObject targetObject, float secondsToMove)
        {
            // A zero duration moves the object in this same call, with no waiting.
            if (secondsToMove == 0)
            {
                // snap straight there
                animatedObject.transform.position = targetObject.transform.position;
            }
            else if (secondsToMove > 0)
            {
                float elapsedFrame = 0.0f;
                // Time is counted in frames, so 1.25 seconds gives 75 frames.
                float framesToMove = secondsToMove * 60;
                Vector3 startPosition = animatedObject.transform.position;

                // divide journey distance by number of frames
                // to get move distance per frame
                float journeyDistance = Vector3.Distance(startPosition, targetObject.transform.position);
                float fracDist = journeyDistance / framesToMove;

                // The bound is inclusive, so 75 frames means 76 steps, and the last step reaches
                // progress 1.
                while (elapsedFrame <= framesToMove)
                {
                    // find move distance for current frame
                    // divide by journey distance to get percentage
                    // pass percentage into animation curve
                    // and pass animation curve value into position lerp
                    float moveDistance = journeyDistance > 0f ? (fracDist * elapsedFrame) / journeyDistance : 1f;
                    // The progress works out to elapsedFrame / framesToMove. The target is read
                    // again every frame, so a moving target is followed.
                    float animaEval = animCurve.Evaluate(moveDistance);

                    // move the object
                    animatedObject.transform.position = Vector3.Lerp(startPosition, targetObject.transform.position, animaEval);

                    // advance next frame
                    elapsedFrame++;

                    // wait for the next frame
                    yield return new WaitForEndOfFrame();

                }
            }
        }
    }
}
