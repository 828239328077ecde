/*
 * Runs a loading screen transition. TransitionScene loads the destination scene additively and
 * plays an intro mask animation, then the given ITask list runs one task at a time, moving the
 * progress bar and caption as each finishes. _pendingProcesses gates the outro: the intro adds
 * two, and the end of the intro and the end of the task list each remove one. Only at zero do the
 * outro animation and the unloading of the source scene run, followed by the completion callback.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Quavinix
{
public class AppLoadScreen : MonoBehaviour
{
    public GameObject SplashScreenAnchor;
    public Animator MaskAnimator;
    public TextMeshProUGUI UpdateText;
    public Slider ProgressBar;

    /// <summary>
    /// Captions picked by progress: the progress fraction times the number of entries selects one.
    /// </summary>
    private string[] LoadingTexts = new string[]
    {
        "Loading Session Bundles",
        "Starting Session",
        "Unloading Source Bundles",
        "Loading Destination Bundles",
        "Loading Meta Bundles",
        "Loading Scene",
        "Loading Meta",
        "Creating Meta"
    };

    protected float Progress = 0f;
    protected Action _onComplete;
    protected List<ITask> _taskList = null;
    protected AnimationCallback _animCallback;

    /// <summary>
    /// Count of outstanding steps that must finish before the outro starts.
    /// </summary>
    protected int _pendingProcesses = 0;
    protected int totalTasks =0;

    protected string _sourceContextKey = string.Empty;
    protected string _destBundleKey = string.Empty;
    protected string _destSceneKey = string.Empty;
    protected string _destContextKey = string.Empty;
    protected string _sourceSceneKey = string.Empty;

    public virtual void TransitionScene(string srcContextKey, string destBundleKey, string destSceneKey, string destContextKey, string srcSceneKey = "", List<ITask> taskList = null, Action OnComplete = null)
    {
        _sourceContextKey = srcContextKey;
        _destSceneKey = destSceneKey;
        _destBundleKey = destBundleKey;
        _destContextKey = destContextKey;
        _sourceSceneKey = srcSceneKey;
        _onComplete = OnComplete;
        _taskList = taskList;

        if (_taskList == null)
        {
            _taskList = new List<ITask>();
        }
        
        UpdateProgress(0f);

        LoadSceneTask loadSceneTask = new LoadSceneTask("Load Scene", _destSceneKey, _destBundleKey, LoadSceneMode.Additive);
        // The intro starts only once the destination scene has loaded.
        loadSceneTask.FinishedEvent += OnIntroSceneLoaded;
        loadSceneTask.Start();
    }

    private void OnIntroSceneLoaded(ITask task)
    {
        PlayMaskIntro();
    }

    private void PlayMaskIntro()
    {
        // Rises by two on every call: once here and once in whichever branch below runs, whether
        // the mask animation plays or is skipped.
        _pendingProcesses++;
        _animCallback = null;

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

        if (_animCallback == null)
        {
            _pendingProcesses++;
            // Without an Animator or its AnimationCallback behaviour, the intro is skipped and
            // completion is handled at once.
            OnMaskIntroComplete();
        }
    }

    private void OnMaskIntroComplete()
    {
        if (_animCallback != null)
        {
            _animCallback.OnAnimationComplete -= OnMaskIntroComplete;
        }

        // Plus one so task progress alone never reaches 1. For example, 3 tasks give 4, and after
        // the first finishes progress is (4 - 2) / 4 = 0.5.
        totalTasks = _taskList.Count + 1;

        ProcessNextTask();

        // Releases the intro's share of the counter; the task list's share is released in
        // OnTasksComplete.
        OnMetaSceneCreated();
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

            OnTasksComplete();
        }
    }

    private void OnCurrentTaskComplete(ITask task)
    {
        // A failed task is logged but not removed, and no next task starts, so the counter stays
        // above zero and the outro does not run.
        if (task.FinishingState == TaskUtil.FinishingState.Failure)
        {
            Log.Show(Log.HUGO_APP_CHANNEL, "AppLoadScreen Task Failed: " + task.Name + " (" + task.GetType().ToString() + ")", null);
        }
        else
        {
            _taskList.RemoveAt(0);
            UpdateProgress((float)(totalTasks - _taskList.Count) / totalTasks);

            ProcessNextTask();
        }
    }


    private void OnTasksComplete()
    {
        UIDialogManager.Initialize();

        OnMetaSceneCreated();
    }

    private void OnMetaSceneLoaded()
    {
        UIDialogManager.Initialize();
    }

    private void OnMetaSceneCreated()
    {
        _pendingProcesses--;

        if (_pendingProcesses <= 0)
        {
            UpdateProgress(1f);
            OnStartOutroAnimation();
        }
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

        UnloadScene();
    }

    private void UnloadScene()
    {
        // Unloads the source scene; _onComplete runs from the unload callback.
        AssetManager.UnloadSceneAsync(_sourceSceneKey, OnAppSceneUnloaded);
    }

    private void OnAppSceneUnloaded()
    {
        if (_onComplete != null)
        {
            _onComplete();
        }
    }

    public void UpdateProgress(float percent)
    {
        Progress = Math.Min(1f, percent);
        ProgressBar.value = Progress;
        // For example, 0.5 × 8 entries gives index 4, while 1.0 gives 8, which is clamped to the
        // last index, 7.
        float textIndex = Progress * LoadingTexts.Length;
        UpdateText.text = LoadingTexts[Math.Min(LoadingTexts.Length - 1, (int)textIndex)];
    }
}
}
