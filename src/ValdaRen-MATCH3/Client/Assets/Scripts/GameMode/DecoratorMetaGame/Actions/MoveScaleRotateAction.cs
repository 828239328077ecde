/*
 * Eases a scene object's position, rotation and scale toward an end object's transform over the
 * model's Duration. The constructor resolves the target, start and end objects by key. If the
 * target has a NavMeshAgent below it, the agent's own object becomes the target and look-at
 * rotation is enabled. Playing queues the eases on a TransformEasingToggle gated by a start
 * toggle, snaps the target to the start object, then opens the gate. A duration of zero or less
 * sets the end state directly. Blocking actions complete when the ease finishes; non-blocking ones
 * complete at once while the ease runs on.
 */
using Quavinix.DecoratorMetaGame;
using Quavinix;
using UnityEngine;

public class MoveScaleRotateAction : BaseAction
{
    private GameObject startTargetGameObject;
    private GameObject endTargetGameObject;

    private GameObject targetObject;
    /// <summary>
    /// Gate passed to the easing toggle; setting it to true starts all queued eases.
    /// </summary>
    private BoolToggle m_startToggle = new BoolToggle(false);
    private TransformEasingToggle m_easeToggle;

    /// <summary>
    /// Set when the target is driven by a NavMeshAgent; only then is the flattened look-at rotation
    /// used while easing.
    /// </summary>
    private bool isCharacterRotation;

	public MoveScaleRotateAction(DecoratorMetaSceneSequenceMoveScaleRotateActionModel data)
	{
		_data = data;
        targetObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.TargetObjectKey);
        startTargetGameObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.StartObjectKey);
        endTargetGameObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.EndObjectKey);

        UnityEngine.AI.NavMeshAgent _agent = targetObject != null ? targetObject.GetComponentInChildren<UnityEngine.AI.NavMeshAgent>() : null;
        if (_agent != null)
        {
            // The outer object is moved to the world origin, and from here on only the agent's
            // object is moved.
            targetObject.transform.position = Vector3.zero;
            targetObject = _agent.gameObject;
            isCharacterRotation = true;
        }
	}

	public override void Internal_PlayAction()
	{
        base.Internal_PlayAction();
        DecoratorMetaSceneSequenceMoveScaleRotateActionModel actionData = _data as DecoratorMetaSceneSequenceMoveScaleRotateActionModel;
        // Without an end object or a target there is nothing to ease toward, so the action ends at
        // once; a missing start object only skips the snap.
        if (endTargetGameObject == null || targetObject == null)
        {
            OnActionComplete();
            return;
        }

        // A fresh gate for each play keeps it separate from the gate of an earlier play's ease.
        m_startToggle = new BoolToggle(false);

        m_easeToggle = new TransformEasingToggle(targetObject.transform, actionData.Duration, actionData.EaseType, m_startToggle);

        //Only jump to start position if there is a prewarm duration
        if (startTargetGameObject && actionData.Duration > 0)
        {
            targetObject.transform.SetPositionAndRotation(startTargetGameObject.transform.position, startTargetGameObject.transform.rotation);
        }

        if (actionData.Duration > 0)
        {
            if (actionData.ShouldMove)
                m_easeToggle.EaseWorldPosition(endTargetGameObject.transform.position);

            if (actionData.ShouldRotate)
                if (actionData.LookAtRotate && isCharacterRotation)
                {
                    GameObject temp = new GameObject();
                    temp.transform.SetPositionAndRotation(targetObject.transform.position, targetObject.transform.rotation);
                    Vector3 lookAt = new Vector3(endTargetGameObject.transform.position.x, targetObject.transform.position.y, endTargetGameObject.transform.position.z);
                    temp.transform.LookAt(lookAt);
                    m_easeToggle.EaseWorldRotation(temp.transform.rotation);
                }
                else
                {
                    m_easeToggle.EaseWorldRotation(endTargetGameObject.transform.rotation);
                }
            if (actionData.ShouldScale)
                m_easeToggle.EaseScale(endTargetGameObject.transform.localScale);

            m_easeToggle.ChangedEvent += EaseComplete;

            // Opening the gate starts the queued move, rotate and scale eases together.
            m_startToggle.SetValue(true);
        }
        else
        {
            SetToFinalPosition();
        }
        
        // A duration of zero or less has already set the end state. Non-blocking actions complete
        // here even while their ease continues.
        if (actionData.Duration <= 0 || !actionData.isBlocking)
            OnActionComplete();
	}

    /// <summary>
    /// Called on every toggle change; only the change to true means the ease has finished.
    /// </summary>
    private void EaseComplete(Toggle obj)
    {
        if (!obj.Value)
            return;

        // Applies the end values once more, so the final transform matches the end object exactly.
        SetToFinalPosition();

        // Non-blocking actions already completed in Internal_PlayAction, so they do not complete
        // again here.
        if (_data.isBlocking)
            OnActionComplete();
    }

    /// <summary>
    /// Sets the final transform directly. Each property comes from the end object when its flag is
    /// set and otherwise keeps the target's current value; look-at replaces the rotation with a yaw
    /// toward the end point.
    /// </summary>
    private void SetToFinalPosition()
    {
        DecoratorMetaSceneSequenceMoveScaleRotateActionModel actionData = _data as DecoratorMetaSceneSequenceMoveScaleRotateActionModel;
        if (endTargetGameObject != null || targetObject != null)
        {
            var pos = actionData.ShouldMove ? endTargetGameObject.transform.position : targetObject.transform.position;
            var scale = actionData.ShouldScale ? endTargetGameObject.transform.localScale : targetObject.transform.localScale;
            var rot = actionData.ShouldRotate ? endTargetGameObject.transform.rotation : targetObject.transform.rotation;

            if (actionData.LookAtRotate)
            {
                GameObject temp = new GameObject();
                temp.transform.SetPositionAndRotation(targetObject.transform.position, targetObject.transform.rotation);
                Vector3 lookAt = new Vector3(endTargetGameObject.transform.position.x, targetObject.transform.position.y, endTargetGameObject.transform.position.z);
                temp.transform.LookAt(lookAt);
                rot = temp.transform.rotation;
            }

            targetObject.transform.SetPositionAndRotation(pos, rot);

            targetObject.transform.localScale = scale;
            // Warp moves the agent's own position to match, so the agent continues from the new
            // spot.
            var _agent = targetObject.gameObject.GetComponent<UnityEngine.AI.NavMeshAgent>();
            if (_agent && actionData.ShouldMove)
            {
                _agent.Warp(pos);
            }
        }
    }

    /// <summary>
    /// Replaces the end object after construction; the change applies from the next play or final
    /// snap onward.
    /// </summary>
    public void SetEndTargetObject(GameObject endObject)
    {
        endTargetGameObject = endObject;
    }


    public override void OnActionComplete()
    {
        base.OnActionComplete();
    }
}
