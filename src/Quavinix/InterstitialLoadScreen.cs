/*
 * Loading screen that plays its mask intro over the current scene, then runs a task list into
 * which it inserts steps to unload the source scene and its bundles, free unused assets, load the
 * destination scene and load the destination bundles. TransitionInPlace runs only the given tasks,
 * with no scene swap. Once the list empties it sets full progress, plays the outro, unloads the
 * interstitial scene and calls the completion callback. Its private methods stand in for the base
 * class's private ones of the same name in every call made from this class.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Quavinix
{
public class InterstitialLoadScreen : AppLoadScreen
{
    /// <summary>
    /// Set by TransitionInPlace; when true, no scene or bundle steps are added and the source scene
    /// is not unloaded at the end.
    /// </summary>
    bool _transitionInPlace;

    public override void TransitionScene(string srcContextKey, string destBundleKey, string destSceneKey, string destContextKey, string srcSceneKey = "", List<ITask> taskList = null, Action OnComplete = null)
    {
        _sourceContextKey = srcContextKey;
        _destSceneKey = destSceneKey;
        _destBundleKey = destBundleKey;
        _destContextKey = destContextKey;
        _sourceSceneKey = srcSceneKey;
        _onComplete = OnComplete;
        _taskList = taskList;

        UpdateProgress(0f);

        // Unlike the base class, no destination scene is loaded first; a task inserted into the
        // list loads it later.
        PlayMaskIntro();
    }

    public void TransitionInPlace(List<ITask> taskList = null, Action OnComplete = null)
    {
        _sourceContextKey = string.Empty;
        _destSceneKey = string.Empty;
        _destBundleKey = string.Empty;
        _destContextKey = string.Empty;
        _sourceSceneKey = string.Empty;
        _onComplete = OnComplete;
        _taskList = taskList;

        UpdateProgress(0f);

        _transitionInPlace = true;

        PlayMaskIntro();
    }

    private void OnIntroSceneLoaded(ITask task)
    {
        AssetManager.UnloadBundle("interstitialloadscene");

        PlayMaskIntro();
    }

    private void PlayMaskIntro()
    {
        // The intro starts only when the Animator has an AnimationCallback behaviour; without one
        // nothing is subscribed and the task list is not run.
        if (MaskAnimator != null)
        {
            _animCallback = MaskAnimator.GetBehaviour<AnimationCallback>();

            if (_animCallback != null)
            {
                _pendingProcesses++;
                _animCallback.OnAnimationComplete += OnMaskIntroComplete;

                MaskAnimator.SetTrigger("Intro");
            }
        }
    }

    private void OnMaskIntroComplete()
    {
        _animCallback.OnAnimationComplete -= OnMaskIntroComplete;

        // by now any mask delay we need should be in place
        UIDialogManager.CloseAllOpenDialogs();

        if (_taskList == null)
        {
            _taskList = new List<ITask>();
        }

        if (!_transitionInPlace)
        {
            // Each insert grows the list, so a list of two or more tasks gets all four steps and a
            // list of zero or one gets none. For example, tasks A and B become A, unload scene,
            // unload source bundles, unload assets, load scene, B, and then the destination bundle
            // load is appended.
            if (_taskList.Count > 1)
            {

                ActionTask actionTask = new ActionTask("Unload Scene", (ActionTask obj) =>
                {
                    UnloadScene();

                    // Reports success to the task chain right after the unload is requested.
                    obj.ExecutionComplete(true);
                }, true);

                _taskList.Insert(1, actionTask);
            }

            if (_taskList.Count > 2)
            {
                UnloadBundlesTask unloadBundle = new UnloadBundlesTask("Src Bundles Load", _sourceContextKey);
                _taskList.Insert(2, unloadBundle);
            }

            if (_taskList.Count > 3)
            {
                ActionTask actionTask = new ActionTask("Unload Assets", (ActionTask obj) =>
                {
                    UnloadUnusedAssets();

                    obj.ExecutionComplete(true);
                }, true);

                _taskList.Insert(3, actionTask);
            }

            // Load the scene after we have function to load from new bundle
            if (_taskList.Count > 4)
            {
                LoadSceneTask loadSceneTask = new LoadSceneTask("Load Scene", _destSceneKey, _destBundleKey, LoadSceneMode.Additive);
                _taskList.Insert(4, loadSceneTask);
            }

            LoadBundlesTask bundle = new LoadBundlesTask("Dest Bundles Load", _destContextKey);
            _taskList.Add(bundle);
        }

        // For example, the seven tasks above give 8, so progress after the first task is (8 - 6) /
        // 8 = 0.25.
        totalTasks = _taskList.Count + 1;

        // Start the list over
        ProcessNextTask();
    }

    private void ProcessNextTask()
    {
        if (_taskList.Count > 0)
        {
            _taskList[0].FinishedEvent += OnCurrentTaskComplete;
            _taskList[0].Start();
        }
        else
        {
            _taskList.Clear();
            _taskList = null;

            OnCheckComplete();
        }
    }

    private void OnCurrentTaskComplete(ITask task)
    {
        // Every finished task is removed and the next one started, whatever its finishing state.
        if (_taskList != null && _taskList.Count > 0)
        {
            _taskList.RemoveAt(0);
        }

        UpdateProgress((float)(totalTasks - _taskList.Count) / totalTasks);

        ProcessNextTask();
    }

    private void OnCheckComplete()
    {
        if (!_transitionInPlace)
        {
            // Requests the source scene unload again, now after all tasks have run.
            AssetManager.UnloadSceneAsync(_sourceSceneKey, null);
        }

        UpdateProgress(1f);
        OnStartOutroAnimation();
    }

    private void OnStartOutroAnimation()
    {
        if (MaskAnimator != null)
        {
            _animCallback = MaskAnimator.GetBehaviour<AnimationCallback>();

            if (_animCallback != null)
            {
                _animCallback.OnAnimationComplete += OnOutroAnimationComplete;
                MaskAnimator.SetTrigger("Outro");
            }
            else
            {
                // Without an Animator or callback, the outro is skipped and only the source scene
                // unload is requested. The interstitial unload and _onComplete are reached only
                // through OnOutroAnimationComplete.
                UnloadScene();
            }
        }
        else
        {
            UnloadScene();
        }
    }

    private void OnOutroAnimationComplete()
    {
        _animCallback.OnAnimationComplete -= OnOutroAnimationComplete;

        UnloadInterstitial();

        // _onComplete runs right after the interstitial unload is requested, without waiting for
        // it to finish.
        OnAppSceneUnloaded();
    }

    private void UnloadScene()
    {
        // An empty key, as set by TransitionInPlace, skips the unload.
        if (_sourceSceneKey != string.Empty)
        {
            AssetManager.UnloadSceneAsync(_sourceSceneKey, null);
        }
    }

    private void UnloadInterstitial()
    {
        // Freeing unused assets is passed as the unload's completion callback.
        AssetManager.UnloadSceneAsync("InterstitialLoadScene", GlobalGameDataManager.UnloadUnusedAssets);
    }

    private void UnloadUnusedAssets()
    {
        Resources.UnloadUnusedAssets();
    }

    private void OnAppSceneUnloaded()
    {
        if (_onComplete != null)
        {
            _onComplete();
        }
    }
}
}
