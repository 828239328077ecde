/*
 * Plays a tutorial overlay driven by an Animator inside a prefab loaded from the model's bundle.
 * Construct instantiates the prefab. Each PlayNextStep raises the step count and fires a "Step{n}"
 * trigger, or fires "Outro" once the steps run out and marks the tutorial complete. Animator
 * callbacks clear the animating flag and run the caller's step callback, or close the dialog after
 * the outro. Taps advance steps that need no board input, and a tap during the outro closes the
 * dialog.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Quavinix
{
	public class FTUEStepDialog : OverlayUIDialog
	{
		/// <summary>
		/// Index of the current entry in the model's steps; it stays zero until the first advance.
		/// </summary>
		int _stepNumber;

		Animator _objAnimator;

		FTUEModel _model;

		/// <summary>
		/// Set while a step or outro animation plays; taps do not advance the steps while it is
		/// true.
		/// </summary>
		bool isAnimating;

		System.Action _onStepComplete;

		GameObject _instance;
		bool hasCompletedOutro;

		public override void Construct(params object[] data)
		{
			isAnimating = false;
			_model = data[0] as FTUEModel;

			GameObject prefab = AssetManager.LoadAsset(_model.DialogData.BundleID, _model.DialogData.AssetName);

			_instance = GameObject.Instantiate(prefab, transform, false);
			_objAnimator = _instance.GetComponent<Animator>();
			hasCompletedOutro = false;
		}

		protected override void InternalShowDialog()
		{
			if(_objAnimator)
			{	
				_stepNumber = 0;
				hasCompletedOutro = false;
			}
		}

		protected override void InternalCloseDialog()
		{
			if(_objAnimator)
			{
				// Both possible handlers are removed, so no callback reaches this dialog after its
				// prefab instance is destroyed.
				var callback = _objAnimator.GetBehaviour<AnimationCallback>();
				if(callback != null)
				{
					callback.OnAnimationComplete -= OnAnimationDone;
					callback.OnAnimationComplete -= OnOutroDone;
				}
			}
			
			GameObject.DestroyObject(_instance);
			_objAnimator = null;
			_model = null;
			_stepNumber = 0;
		}

		public bool PlayNextStep(FTUEModel model, System.Action completeCallback = null)
		{
			// Only requests for the model this dialog was built with are handled; any other
			// returns false so the caller can tell.
			if (model.Key == _model.Key)
			{
				//Bring this dialog to the front
				Transform parent = transform.parent;
				// Detaching and reattaching moves the transform to the parent's last sibling,
				// which the UI draws on top.
				transform.SetParent(null);
				transform.SetParent(parent);
				
				if(_objAnimator)
				{
					_stepNumber++;

					// Example with three steps: stepNumber goes to 1 and then 2, firing Step1 and
					// Step2. At 3 this check fails and the outro plays.
					if(_model.StepsData != null && _stepNumber < _model.StepsData.Count)
					{
						isAnimating = true;
						if(_model.StepsData[_stepNumber - 1].OnExitSFXKey != string.Empty)
						{
							// Plays the exit sound of the step just left, which is why the index
							// is minus one.
							GenericAudioPlayer.PlaySFX(_model.StepsData[_stepNumber - 1].OnExitSFXKey);
						}
						_onStepComplete = completeCallback;
						_objAnimator.GetBehaviour<AnimationCallback>().OnAnimationComplete += OnAnimationDone;
						_objAnimator.SetTrigger(string.Format("Step{0}", _stepNumber));
					}
					else
					{
						isAnimating = true;

						GlobalGameDataManager.MarkFTUEComplete(_model.Key);
						_objAnimator.GetBehaviour<AnimationCallback>().OnAnimationComplete += OnOutroDone;
						_objAnimator.SetTrigger(string.Format("Outro"));
					}
				}

				return true;
			}

			return false;
		}

		public FTUEModel.FTUEDialogStepModel GetStepMatches()
		{
			// Returns a blank step model once the index passes the last step, so callers get a
			// value instead of an out-of-range error.
			return _model.StepsData.Count > _stepNumber ? _model.StepsData[_stepNumber] : new FTUEModel.FTUEDialogStepModel();
		}

		public void OnAnimationDone()
		{
			isAnimating = false;
			// Unsubscribed first so the callback fires once per step, since the handler is added
			// anew for each step.
			_objAnimator.GetBehaviour<AnimationCallback>().OnAnimationComplete -= OnAnimationDone;

			if(_onStepComplete != null)
			{
				_onStepComplete();
			}
			_onStepComplete = null;
		}

		public void OnOutroDone()
		{
			hasCompletedOutro = true;
			if (_objAnimator)
			{
				var callback = _objAnimator.GetBehaviour<AnimationCallback>();
				if (callback != null)
				{
					callback.OnAnimationComplete -= OnOutroDone;
					callback.OnAnimationComplete -= OnAnimationDone;
				}
			}

			UIDialogManager.CloseDialog("FTUEStepDialog");
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			if (!isAnimating)
			{
				// With no steps left, this tap plays the outro through PlayNextStep.
				if(_model.StepsData == null || ((_model.StepsData != null && _model.StepsData.Count == 0) || (_model.StepsData != null && _model.StepsData.Count <= _stepNumber)))
				{
					PlayNextStep(_model);
					return;
				}
				
				// A step with blockers or moves is left for the board to advance; only empty steps
				// advance on a plain tap.
				var boardEntry = _model.StepsData[_stepNumber];
				//If this is an empty step then go to the next step, otherwise let the board listen for taps and progress the steps.
				if(!boardEntry.HasBlockers && boardEntry.Moves.Count == 0)
				{
					PlayNextStep(_model);
				}
			}

			//If we're on outro then we can close when they click the screen.
			if (!hasCompletedOutro && IsOnOutro())
			{
				// A tap while the Animator is in the Outro state closes the dialog without waiting
				// for the animation; hasCompletedOutro stops later taps from closing it again.
				OnOutroDone();
			}
		}

		public bool IsOnOutro()
		{
			bool inOutro = false;

			if(_objAnimator)
			{
				// Only the base layer is checked.
				inOutro = _objAnimator.GetCurrentAnimatorStateInfo(0).IsName("Outro");
			}

			return inOutro;
		}
	}
}
