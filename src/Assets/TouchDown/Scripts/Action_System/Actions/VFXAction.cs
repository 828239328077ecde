/*
 * Spawns a copy of a prefab at a camera anchor, parents it there and destroys it after the model's
 * TimeToLive. A non-blocking action completes right away; a blocking one completes after the same
 * TimeToLive, even when the prefab is missing and only an error is logged.
 */
using Quavinix.DecoratorMetaGame;
using UnityEngine;
using Quavinix;
using System;

public class VFXAction : BaseAction
{
    private GameObject _spawnedObject;
    public VFXAction(DecoratorMetaSceneSequenceVFXActionModel data)
    {
        _data = data;
    }

    public override void Internal_PlayAction()
    {
        var actionData = _data as DecoratorMetaSceneSequenceVFXActionModel;
        GetToggle().SetValue(false);

        GameObject targetObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(actionData.TargetObjectKey, null, null, string.Empty);
        if (targetObject != null)
        {
            GameObject targetParent = DecoratorMetaPlayer.Instance.View.Factory.RequestCameraAnchorGoInstance(actionData.TargetAnchor);

            // The copy is placed at the anchor's world position with no rotation and then
            // parented, so it follows the anchor afterwards.
            GameObject spawnedObject = UnityEngine.Object.Instantiate(targetObject, targetParent.transform.position, Quaternion.identity);
            spawnedObject.transform.SetParent(targetParent.transform);

            _spawnedObject = spawnedObject;
            _spawnedObject.SetActive(true);

            Updater.ExecuteDelayed(OnCleanupSpawnedObject, actionData.TimeToLive);
        }
        else {
            Debug.LogErrorFormat("[Action System] {0} action could not find object prefab to spawn [Prefab Key]: {1}", actionData.Key, actionData.TargetObjectKey);
        }

        if (!_data.isBlocking)
        {
            OnActionComplete();
        }
        else {        
            Updater.ExecuteDelayed(OnActionComplete, actionData.TimeToLive);
        }
    }

    public override void OnActionComplete()
    {
        base.OnActionComplete();
    }

    public void OnCleanupSpawnedObject()
    {
        // The null check makes a repeated cleanup call do nothing.
        if (_spawnedObject != null)
        {
            GameObject.Destroy(_spawnedObject);
            _spawnedObject = null;
        }
    }
}
