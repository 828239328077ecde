using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An overlay dialog that is to be used by the UIDialogManager class.
/// It contains necessary methods as well as properties needed to show and animate
/// the overlay dialog
/// </summary>
public class OverlayUIDialog  : MonoBehaviour,  IPointerClickHandler
{
    [HideInInspector]
    public string DialogKey = string.Empty;
    protected bool _isFullscreen =  true;

    public Action OnTransitionComplete;
    public Action OnDialogClosed;
    protected bool _isShowing;

    /// <summary>
    /// Called when instantiating the dialog
    /// If there are no passed arguements, this function can be overloaded without passing arguements
    /// </summary>
    /// <param name="data">Data.</param>
    public virtual void Construct(params object[] data)
    {

    }

    public virtual void Construct()
    {
    }

    public void ShowDialog()
    {
        // The guard keeps a second call from replaying the sound. With DialogKey "Popup", the
        // sound is "SFX_Popup_Show".
        if(!IsDialogShowing())
        {
            GenericAudioPlayer.PlaySFX("SFX_" + DialogKey + "_Show");
            // The flag is set before SetActive, so code run from OnEnable already sees the dialog
            // as showing.
            _isShowing = true;
            gameObject.SetActive(true);
            InternalShowDialog();
        }
    }

    /// <summary>
    /// There is no guard, so closing an already closed dialog still raises OnDialogClosed again.
    /// </summary>
    public void CloseDialog()
    {
        _isShowing = false;
        gameObject.SetActive(false);
        InternalCloseDialog();

        if (OnDialogClosed != null)
        {
            OnDialogClosed();
        }
    }

	protected virtual void InternalShowDialog()
	{

	}
	protected virtual void InternalCloseDialog()
	{

	}

    public bool IsDialogShowing ()
    {
        // activeSelf ignores parents. Both the object and the flag must be on.
        return gameObject.activeSelf && _isShowing;
    }


    public bool IsFullscreen()
    {
        return _isFullscreen;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {

    }

    // called in the animation event
    public virtual  void OnTransitionAnimationComplete()
    {
        if (OnTransitionComplete != null)
        {
            OnTransitionComplete();
        }
    }

	public void OnOutroAnimationComplete()   // Event receive from 'Event' track in the 'Idle_out' animation.
    {
        Animator animator = GetComponent<Animator>();
        if (animator)
        {
            // Only forwards when layer 0 is currently in "Idle_Out". Without an Animator, nothing
            // happens.
            bool isIn = animator.GetCurrentAnimatorStateInfo(0).IsName("Idle_Out"); // Ensures that this is a close animation

            if (isIn)        // Should be true if the animator is TIED to the object.
            {
                Quavinix.BaseManager<UIDialogManager>.Instance.DialogOutroComplete (this);
            }
        }
    }
}
