/*
 * Plays a sound effect as a sequence action. The asset is requested once at construction; each
 * play registers its audio item under the SFX category and plays it, and completion removes the
 * audio item again.
 */
using Quavinix.DecoratorMetaGame;
using UnityEngine;
using Quavinix;

public class SFXAction : BaseAction
{
    public const string SFX_PREFIX = "SFX_";
    private GameObject _sfxObject;
    public SFXAction(DecoratorMetaSceneSequenceSFXActionModel data)
    {
        _data = data;
        _sfxObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.TargetObjectKey, null, null, string.Empty); 
    }

    public override void Internal_PlayAction()
    {
        GetToggle().SetValue(false);

        if (_sfxObject == null)
        {
            // Without an asset the action still completes, deferred to the next frame.
            Updater.ExecuteNextFrame(OnActionComplete);
            return;
        }

        BundledAudioItem item = _sfxObject.GetComponent<BundledAudioItem>();
        item.CategoryName = "SFX";

        // Add this to the category incase it has not been added yet
        item.AddToCategory();
        AudioObject instance = AudioController.Play(item.AudioItem.Name);
        // A blocking action waits for the clip's timeUntilEnd; if Play returned no instance, it
        // completes at once.
        if (_data.isBlocking && instance != null)
        {
            Updater.ExecuteDelayed(OnActionComplete, instance.timeUntilEnd);
        }
        else
        {
            OnActionComplete();
        }
    }

    public override void OnActionComplete()
    {
        if (_sfxObject != null)
        {
            BundledAudioItem item = _sfxObject.GetComponent<BundledAudioItem>();
            if (item != null) item.RemoveAudioItem();   
        }

        base.OnActionComplete();
    }
}
