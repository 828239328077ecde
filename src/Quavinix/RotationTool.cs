/*
 * Spins the object every frame at rotationDegrees per secondsToRotate, either forever or, when
 * looping is off, only until secondsToRotate have passed since Start. With randomRange set, the
 * rate uses a duration picked once in Start from minSeconds to maxSeconds.
 */
using UnityEngine;

namespace Quavinix
{
    public class RotationTool : MonoBehaviour
    {
        [SerializeField]
        private bool looping = true;
        public Vector3 rotationDegrees;
        public float secondsToRotate;
        public bool randomRange;
        [HideInInspector]
        public float minSeconds;
        [HideInInspector]
        public float maxSeconds;
        private float randomSecondsToRotate;
        private float startTime;

        public void Start()
        {
            this.randomSecondsToRotate = Random.Range(this.minSeconds, this.maxSeconds);
            this.startTime = Time.time;
        }

        public void Update()
        {
            if (!this.randomRange)
            {
                if (this.looping)
                {
                    // The rate is rotationDegrees / secondsToRotate per second, scaled by
                    // deltaTime: (0, 360, 0) over 2 seconds turns 180 degrees per second.
                    this.transform.Rotate((this.rotationDegrees * Time.deltaTime) / this.secondsToRotate);
                }
                else if (!this.looping && Time.time - this.startTime <= secondsToRotate)
                {
                    this.transform.Rotate((this.rotationDegrees * Time.deltaTime) / this.secondsToRotate);
                }
            }
            if (this.randomRange)
            {
                if (this.looping)
                {
                    this.transform.Rotate((this.rotationDegrees * Time.deltaTime) / this.randomSecondsToRotate);
                }
                else if (!this.looping && Time.time - this.startTime <= secondsToRotate)
                {
                    // The stop time still compares against secondsToRotate, not the random
                    // duration.
                    this.transform.Rotate((this.rotationDegrees * Time.deltaTime) / this.randomSecondsToRotate);
                }
            }
        }
    }
}
