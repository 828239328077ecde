using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using Quavinix.DecoratorMetaGame;

/// <summary>
/// A component that moves the gameObject to a given position if there is a connected NavMeshAgent,
/// and updates the animator accordingly
/// 
/// This component is sourced from the Unity Technologies example, which was then refined to fit the needs of this project
/// </summary>
[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(Animator))]
public class LocomotionPlayer : MonoBehaviour
{
    private Animator anim;
    private NavMeshAgent agent;

    /// <summary>
    /// The actual speed of the agent.  Determined by the distance to move divided by time to move from one end to the other.
    /// </summary>
    private Vector2 smoothDeltaPosition = Vector2.zero;

    /// <summary>
    /// The velocity of the agent.
    /// </summary>
    private Vector2 velocity = Vector2.zero;

    /// <summary>
    /// Jump using the normal speed.
    /// </summary>
    public OffMeshLinkMoveMethod method = OffMeshLinkMoveMethod.Parabola;

    /// <summary>
    /// Jump using a custom curve.
    /// </summary>
    public AnimationCurve curve = new AnimationCurve();

    /// <summary>
    /// The player's jump duration.
    /// </summary>
    public float jumpDuration = 0.5f;

    /// <summary>
    /// The player's jump height.
    /// </summary>
    public float jumpHeight = 0.87f;

    /// <summary>
    /// The player's jump distance.
    /// </summary>
    public float jumpDistance = 1f;

    /// <summary>
    /// The player's jump delay.  Sampled from a random range.
    /// </summary>
    public float jumpDelay = 0.5f;

    /// <summary>
    /// When the character lands on a platform.  Sampled from a random range.
    /// </summary>
    public float landing = 0.5f;
    public bool AllowRunning;

    /// <summary>
    /// Handles setting the nav mesh agent to move manually and the motion to position and rotation.
    /// </summary>
    private IEnumerator Start()
    {
        anim = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        // The agent computes nextPosition but leaves the transform alone. OnAnimatorMove and the
        // jump coroutines copy the position across.
        agent.updatePosition = false;
        // Links are not crossed automatically, so the loop below animates each jump and then
        // completes the link itself.
        agent.autoTraverseOffMeshLink = false;
        // Polls once per frame for the life of the component.
        while (true)
        {
            if (agent.isOnOffMeshLink)
            {
                if (method == OffMeshLinkMoveMethod.NormalSpeed)
                {
                    anim.SetTrigger("Jump");
                    // Yielding on the nested coroutine waits until the jump has finished before
                    // the link is completed below.
                    yield return StartCoroutine(NormalSpeed(agent, jumpDelay));
                }
                else if (method == OffMeshLinkMoveMethod.Parabola)
                {
                    anim.SetTrigger("Jump");
                    yield return StartCoroutine(Parabola(agent, jumpHeight, jumpDuration, jumpDelay, landing));
                }
                else if (method == OffMeshLinkMoveMethod.Curve)
                {
                    anim.SetTrigger("Jump");
                    yield return StartCoroutine(Curve(agent, jumpDuration, jumpDelay));
                }
                // Snaps to the link's end before CompleteOffMeshLink, so the path resumes from the
                // landing point whichever method ran.
                agent.nextPosition = agent.currentOffMeshLinkData.endPos;
                transform.position = agent.nextPosition;
                agent.CompleteOffMeshLink();
            }
            yield return null;
        }

    }

    /// <summary>
    /// Updates the animator's forward and turning parameters.
    /// </summary>
    private void Update()
    {

        if (agent.isOnNavMesh && !agent.isOnOffMeshLink && !agent.isStopped)
        {
            // The gap between where the agent wants to be and where the transform is, taken as
            // this frame's motion.
            Vector3 worldDeltaPosition = agent.nextPosition - transform.position;

            // Map 'worldDeltaPosition' to local space
            float dx = Vector3.Dot(transform.right, worldDeltaPosition);
            float dy = Vector3.Dot(transform.forward, worldDeltaPosition);
            Vector2 deltaPosition = new Vector2(dx, dy);

            // Low-pass filter the deltaMove
            float smooth = Mathf.Min(1.0f, Time.deltaTime / 0.15f);
            smoothDeltaPosition = Vector2.Lerp(smoothDeltaPosition, deltaPosition, smooth);

            // Update velocity if delta time is safe
            if (Time.deltaTime > 1e-5f)
            {
                velocity = smoothDeltaPosition / Time.deltaTime;
            }

            // Walking needs both a speed above 0.5 units per second and more than one agent radius
            // left to travel.
            bool shouldMove = velocity.magnitude > 0.5f && agent.remainingDistance > agent.radius;

            // Update animation parameters
            anim.SetBool("move", shouldMove);
        }

        // These two are set every frame, including while stopped or on a link.
        anim.SetBool("ShouldRun", AllowRunning);
        anim.SetFloat("velocity", agent.velocity.magnitude);
    }

    /// <summary>
    /// Maps the motion to the right position and rotation.
    /// </summary>
    void OnAnimatorMove()
    {
        if (agent != null && !agent.isOnOffMeshLink && agent.isOnNavMesh)
        {
            float distance = agent.remainingDistance;
            // Outside the stopping distance, the transform follows the agent's simulated position.
            if (distance > agent.stoppingDistance)
            {
                agent.isStopped = false;
                transform.position = agent.nextPosition;
            }
            else if (!agent.pathPending)
            {
                agent.isStopped = true;
                // Maximum acceleration lets speed change at once, and the transform snaps exactly
                // onto the destination.
                agent.acceleration = float.MaxValue;
                transform.position = agent.destination;
            }
        }
    }

    /// <summary>
    /// Normal speed of the jump.
    /// </summary>
    IEnumerator NormalSpeed(NavMeshAgent agent, float jumpDelay)
    {
        OffMeshLinkData data = agent.currentOffMeshLinkData;
        // Raised by baseOffset so the transform ends at the agent's offset height above the link
        // end.
        Vector3 endPos = data.endPos + Vector3.up * agent.baseOffset;
        float delayTime = 0;
        // Waits jumpDelay seconds, summed over frames, after the Jump trigger before moving.
        while (delayTime < jumpDelay)
        {
            delayTime += Time.deltaTime;
            yield return null;
        }

        while (agent.transform.position != endPos)
        {
            // The agent's simulated position is kept equal to the transform, because
            // updatePosition is off.
            agent.transform.position = Vector3.MoveTowards(agent.transform.position, endPos, agent.speed * Time.deltaTime);
            agent.nextPosition = transform.position;
            yield return null;
        }
    }

    /// <summary>
    /// Use a for the jump height, duration, delay before jumping, and the duration for landing after reaching the end.
    /// </summary>
    IEnumerator Parabola(NavMeshAgent agent, float height, float duration, float delay, float landing)
    {
        OffMeshLinkData data = agent.currentOffMeshLinkData;
        Vector3 startPos = agent.transform.position;
        Vector3 endPos = data.endPos + Vector3.up * agent.baseOffset;
        float delayTime = 0; 
        while (delayTime < delay)
        {
            delayTime += Time.deltaTime;
            yield return null;
        }
        float normalizedTime = 0.0f;
        while (normalizedTime < 1.0f)
        {
            // yOffset = 4h·t(1−t) is 0 at both ends and h at t=0.5. With h=0.87, t=0.25 gives
            // 0.6525 above the straight line.
            float yOffset = height * 4.0f * (normalizedTime - normalizedTime * normalizedTime);
            transform.position = Vector3.Lerp(startPos, endPos, normalizedTime) + yOffset * Vector3.up;
            // Time advances after placement, so the last frame lands short of t=1. The caller's
            // snap to the link end covers the rest.
            normalizedTime += Time.deltaTime / duration;
            agent.nextPosition = transform.position;
            yield return null;
        }

        float landingTime = 0;
        // Holds in place for `landing` seconds after touch-down before the link is completed.
        while (landingTime < landing)
        {
            landingTime += Time.deltaTime;
            yield return null;
        }
    }
    /// <summary>
    /// Uses a curve to determine the jump parabola.
    /// </summary>
    IEnumerator Curve(NavMeshAgent agent, float duration, float delay)
    {
        OffMeshLinkData data = agent.currentOffMeshLinkData;
        Vector3 startPos = agent.transform.position;
        Vector3 endPos = data.endPos + Vector3.up * agent.baseOffset;
        float delayTime = 0;
        while (delayTime < delay)
        {
            delayTime += Time.deltaTime;
            yield return null;
        }
        float normalizedTime = 0.0f;
        while (normalizedTime < 1.0f)
        {
            // The curve gives the height above the straight line for normalized time 0 to 1, so
            // its keys should span that range.
            float yOffset = curve.Evaluate(normalizedTime);
            agent.transform.position = Vector3.Lerp(startPos, endPos, normalizedTime) + yOffset * Vector3.up;
            normalizedTime += Time.deltaTime / duration;
            agent.nextPosition = transform.position;
            yield return null;
        }
    }
}
