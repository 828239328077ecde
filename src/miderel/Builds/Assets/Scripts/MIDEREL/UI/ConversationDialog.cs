/*
 * Runs a cutscene-style conversation overlay: it loads a conversation from the current scene,
 * builds animated talking-head portraits, and steps through the dialogue lines one click at a
 * time. The text box, scrim, letterbox and each portrait are moved by firing Animator triggers. A
 * bool per element records whether it was last sent in or out, so the same trigger is not fired
 * twice. Clicks are accepted only after the text animation reports completion through an
 * AnimationCallback behaviour, and SwapText writes each line's text and banner. When the lines run
 * out or a line pauses, control returns to the caller's completion action, which can resume with
 * ContinueConversation or tear everything down with RetractAllUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Quavinix;
using Quavinix.DecoratorMetaGame;

public class ConversationDialog : OverlayUIDialog
{
    /// <summary>
    /// Sound key passed to TextAudio each time a click is accepted.
    /// </summary>
    private const string AUDIO_KEY_DIALOGUE_CLICK = "DialogueClick";

    /// <summary>
    /// These must match trigger and clip names in the character Animator; the two pose slots
    /// alternate so a new pose can be loaded into the slot not currently playing.
    /// </summary>
    private const string CHARACTER_TRANSITION_TO = "transition_to";
    private const string CHARACTER_TRANSITION_FROM = "transition_from";
    private const string CHARACTER_POSE1 = "Pose_1";
    private const string CHARACTER_POSE2 = "Pose_2";

    /// <summary>
    /// Trigger names shared by the text box, scrim, letterbox and portrait animators; Idle is a
    /// state name checked on the text animator, not a trigger.
    /// </summary>
    private const string UI_INTRO = "Intro";
    private const string UI_OUTRO = "Outro";
    private const string UI_PULSE = "Pulse";
    private const string UI_SWAP = "Swap";
    private const string UI_IDLE_STATE = "Idle";

    /// <summary>
    /// Scrim is a prefab; the live copy sits on the 3D canvas in _scrimObject, with its animator in
    /// _scrimAnimator.
    /// </summary>
    public GameObject Scrim;
    private GameObject _scrimObject;
    private Animator _scrimAnimator;
    /// <summary>
    /// Each *Extended flag records whether the element was last sent its Intro (true) or Outro
    /// (false); it changes as soon as the trigger is set, not when the animation ends.
    /// </summary>
    private bool _scrimExtended;

    public Animator TextAnimator;
    public AnimationAudio TextAudio;

    private bool _textExtended;

    public Animator LetterBoxAnimator;
    private bool _letterBoxExtended;

    public Image FullScreenButton;
    /// <summary>
    /// Clicks are ignored while false; a text completion handler sets it true, and every accepted
    /// click clears it.
    /// </summary>
    private bool _clickActive;

    public TextMeshProUGUI LeftNameText;
    public TextMeshProUGUI RightNameText;
    public TextMeshProUGUI CenterNameText;
    public TextMeshProUGUI BodyText;

    public Image LeftNameBanner;
    public Image RightNameBanner;
    public Image CenterNameBanner;

    public Image LeftTail;
    public Image RightTail;

    /// <summary>
    /// Look applied through SetTalkingState to portraits that are not the current speaker, blended
    /// over CharacterFadeTime.
    /// </summary>
    public float FadedCharacterScale = 1.0f;
    public Color FadedCharacterColor = Color.white;
    public float CharacterFadeTime;

    private Action _onComplete;
    private ConversationModel _conversation;
    private List<TalkingHeadUI> _talkingHeads = new List<TalkingHeadUI>();

    /// <summary>
    /// Index of the line on screen; after a click it already points at the next line, which is why
    /// ContinueConversation reads index-1 for the line just finished.
    /// </summary>
    private int _currentLineIndex;
    private bool _manualAdvance;

    /// <summary>
    /// Portrait of the current line's speaker, or null when no portrait matches, which switches the
    /// banner to the centred style.
    /// </summary>
    private TalkingHeadUI _currentSpeaker;
    /// <summary>
    /// Kept so the next click can close a banner that SwapText opened.
    /// </summary>
    private TaskBannerDialog _taskAssignBanner;
    private TaskBannerDialog _taskCompleteBanner;

    /// <summary>
    /// The scrim is created only when none exists, so repeated Construct calls reuse it until
    /// RetractAllUI destroys it. All banners, tails and the click catcher start hidden.
    /// </summary>
    public override void Construct()
    {
        if (_scrimObject == null)
        {
            GameObject canvas = UIDialogManager.Instance.GetCanvasBase(UIDialogModel.DialogType._3D);

            _scrimObject = Instantiate(Scrim, canvas.transform);
            _scrimObject.name = Scrim.name;
            _scrimAnimator = _scrimObject.GetComponent<Animator>();
        }

        LeftNameBanner.gameObject.SetActive(false);
        RightNameBanner.gameObject.SetActive(false);
        CenterNameBanner.gameObject.SetActive(false);
        LeftTail.gameObject.SetActive(false);
        RightTail.gameObject.SetActive(false);
        FullScreenButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// If a conversation was already loaded and did not hide its UI at the end, the new one
    /// continues in the open UI via Advance instead of clearing the text and playing the intro. On
    /// the first load _conversation is null, so the intro path is taken. If the name is not found,
    /// _conversation becomes null and nothing else changes, _onComplete included.
    /// </summary>
    public void LoadConversationData(DecoratorMetaSceneSequenceConversationActionModel model, Action onComplete)
    {
        bool hideUI = false;
        if (_conversation != null)
        {
            hideUI = !_conversation.HideUIOnComplete;
        }

        _conversation = DecoratorMetaPlayer.Instance.Scene.Conversations.Find(convo => convo.Key == model.ConversationName);
        if (_conversation != null)
        {
            _currentLineIndex = 0;
            // Expects the conversation to have at least one dialogue line.
            DialogueLineModel firstLine = _conversation.DialogueLines[_currentLineIndex];
            bool hasLeftSpeaker = DecoratorMetaPlayer.Instance.Scene.DialogueCharacters.Exists(character => character.Key == _conversation.LeftTalkingHead.CharacterKey);
            bool hasRightSpeaker = DecoratorMetaPlayer.Instance.Scene.DialogueCharacters.Exists(character => character.Key == _conversation.RightTalkingHead.CharacterKey);
            // When neither side's character key is a scene character, old portraits are removed
            // and banners fall back to the centred style. Otherwise CreateTalkingHead skips a
            // missing side and reuses a portrait already built for the same key.
            if (!hasLeftSpeaker && !hasRightSpeaker)
            {
                DeleteTalkingHeads();
            }
            else
            {
                CreateTalkingHead(_conversation.LeftTalkingHead, firstLine.LeftTalkingHead);
                CreateTalkingHead(_conversation.RightTalkingHead, firstLine.RightTalkingHead);
            }

            _manualAdvance = model.ManualAdvance;

            if (hideUI)
            {
                Advance();
            }
            else
            {
                LeftNameText.text = string.Empty;
                RightNameText.text = string.Empty;
                CenterNameText.text = string.Empty;
                BodyText.text = string.Empty;

				ShowConversationUI();
            }

            _onComplete = onComplete;
        }
    }

    /// <summary>
    /// Resumes after the caller's completion action ran following a ManualAdvance or HideUI line.
    /// Requires _currentLineIndex to be at least 1, which holds once OnPointerClick has moved past
    /// a line.
    /// </summary>
    public void ContinueConversation(Action onComplete)
    {
        if (_conversation != null)
        {
            DialogueLineModel previousLine = _conversation.DialogueLines[_currentLineIndex-1];
            // A HideUI line retracted the box, so stale names, banners and tails are cleared
            // before it comes back.
            if (previousLine.OnCompleteBehavior == DialogueLineModel.OnComplete.HideUI)
            {
                LeftNameText.text = string.Empty;
                RightNameText.text = string.Empty;
                CenterNameText.text = string.Empty;
                BodyText.text = string.Empty;

                LeftNameBanner.gameObject.SetActive(false);
                RightNameBanner.gameObject.SetActive(false);
                CenterNameBanner.gameObject.SetActive(false);
                LeftTail.gameObject.SetActive(false);
                RightTail.gameObject.SetActive(false);
            }

            DialogueLineModel firstLine = _conversation.DialogueLines[_currentLineIndex];
            // If the text box is still out, it just moves on to the next line.
            if (_textExtended)
            {
                Advance();
            }
            else
            {
				// Trace: when the text animator sits in Idle, Swap fires with
				// OnTextTransitionComplete hooked and the flag becomes true. The
				// TryTransitionElement below then sees the box as already extended and calls
				// OnIntroTextTransitionComplete at once, which picks the speaker and enables
				// clicks. If the animator is not in Idle, the Intro trigger plays and the same
				// handler runs when it ends.
				if (TextAnimator.GetCurrentAnimatorStateInfo(0).IsName(UI_IDLE_STATE))
				{
					TransitionElement(TextAnimator, UI_SWAP, OnTextTransitionComplete);

					// Clears a pending Outro so it cannot fire after the Swap.
					TextAnimator.ResetTrigger(UI_OUTRO);

					_textExtended = true;
				}				

                _textExtended = TryTransitionElement(TextAnimator, _textExtended, true, UI_INTRO, OnIntroTextTransitionComplete);

				// Leaves the scrim flag false; the Intro trigger fires only if the scrim was
				// recorded as extended.
				_scrimExtended = TryTransitionElement(_scrimAnimator, _scrimExtended, false, UI_INTRO);
            }

            _onComplete = onComplete;
        }
    }

    /// <summary>
    /// Builds one portrait. It instantiates the UI prefab from the "meta" bundle on the 3D canvas,
    /// places the character model under the prefab's "Anchor" child, and loads the line's starting
    /// pose into the Pose_1 slot. Nothing happens if the key is not a scene character or a portrait
    /// for it already exists. The portrait joins _talkingHeads only when the character model loads.
    /// </summary>
    private void CreateTalkingHead(TalkingHeadUIModel setup, TalkingHeadModel modelOverride)
    {
        DialogueCharacterModel character = DecoratorMetaPlayer.Instance.Scene.DialogueCharacters.Find(c => c.Key == setup.CharacterKey);
        if (character != null)
        {
            TalkingHeadUI speaker = GetTalkingHead(setup.CharacterKey);
            if (speaker == null)
            {
                speaker = new TalkingHeadUI();

                speaker.Model = setup;

				CheckAssetExists("meta", speaker.Model.UIPrefab);
                GameObject uiObject = AssetManager.LoadAsset<GameObject>("meta", speaker.Model.UIPrefab);
                if (uiObject != null)
                {
                    GameObject canvas = UIDialogManager.Instance.GetCanvasBase(UIDialogModel.DialogType._3D);
                    speaker.UIObject = Instantiate(uiObject, canvas.transform);
                    speaker.UIObject.name = uiObject.name;
                    speaker.UIAnimator = speaker.UIObject.GetComponent<Animator>();
                    speaker.AnchorTransform = speaker.UIObject.transform.Find("Anchor");

					CheckAssetExists("meta", modelOverride.CharacterPose);
					CheckAssetExists("meta", character.CharacterObjKey);
					GameObject characterGameObj = null;
					if (AssetManager.DoesBundleContainAsset("meta", character.CharacterObjKey))
					{
						characterGameObj = AssetManager.LoadAsset<GameObject>("meta", character.CharacterObjKey);
					}
					else
					{
						// Fallback bundle name is "meta" plus the scene key lowercased with
						// underscores removed; for example, key "Garden_Day" gives
						// "metagardenday".
						string levelAssetBundleToLookIn = "meta" + DecoratorMetaPlayer.Instance.Scene.Key.Replace("_", string.Empty).ToLower();
						CheckAssetExists(levelAssetBundleToLookIn, character.CharacterObjKey);
						characterGameObj = AssetManager.LoadAsset<GameObject>(levelAssetBundleToLookIn, character.CharacterObjKey);
					}
					
                    if (characterGameObj != null)
                    {
                        speaker.CharacterObject = Instantiate(characterGameObj, speaker.AnchorTransform);
                        speaker.CharacterObject.name = characterGameObj.name;
                        speaker.CharacterAnimator = speaker.CharacterObject.GetComponentInChildren<Animator>();

                        AnimationClip poseClip = AssetManager.LoadAsset<AnimationClip>("meta", modelOverride.CharacterPose);
                        if (poseClip != null)
                        {
                            OverrideAnimation(ref speaker.CharacterAnimator, CHARACTER_POSE1, poseClip);
                            speaker.CurrentPose = modelOverride.CharacterPose;
                        }

                        _talkingHeads.Add(speaker);
                    }
                }
            }
        }
    }

	private void CheckAssetExists(string bundleId, string assetName)
	{
	}

	/// <summary>
	/// Applies one side's pose and visibility for a line, and does nothing for a key with no
	/// portrait. A new pose is applied only while the portrait is shown and the pose differs. The
	/// clip goes into the slot not in use and the matching trigger fires. With TransitionTo false,
	/// the clip replaces Pose_1 and transition_from fires; the flag then flips to true, so the next
	/// pose goes to Pose_2 with transition_to.
	/// </summary>
	public void UpdateCharacterPose(TalkingHeadModel model)
    {
        TalkingHeadUI speaker = GetTalkingHead(model.CharacterKey);
        if (speaker != null)
        {
            if (!string.IsNullOrEmpty(model.CharacterPose) && speaker.UIExtended && speaker.CurrentPose != model.CharacterPose)
            {
				CheckAssetExists("meta", model.CharacterPose);

				AnimationClip poseClip = AssetManager.LoadAsset<AnimationClip>("meta", model.CharacterPose);
                if (poseClip)
                {
                    OverrideAnimation(ref speaker.CharacterAnimator, GetPoseName(speaker.TransitionTo), poseClip);

                    TransitionElement(speaker.CharacterAnimator, GetTransitionName(speaker.TransitionTo));
                    speaker.TransitionTo = !speaker.TransitionTo;

                    speaker.CurrentPose = model.CharacterPose;
                }
            }

            // The portrait slides in when the line marks it Visible and out otherwise;
            // TryTransitionElement skips the trigger if it is already in that state.
            bool shouldShow = model.State == TalkingHeadModel.CharacterState.Visible;
            speaker.UIExtended = TryTransitionElement(speaker.UIAnimator, speaker.UIExtended, shouldShow, shouldShow ? UI_INTRO : UI_OUTRO);
        }
    }

    /// <summary>
    /// Decides whether the text box should Swap (speaker changed) or Pulse (same speaker) and
    /// returns that trigger name for Advance to fire. It also dims or highlights each portrait.
    /// </summary>
    private string UpdateCurrentSpeaker()
    {
        bool swapSpeaker = false;

        DialogueLineModel currentLine = _conversation.DialogueLines[_currentLineIndex];
        if (_talkingHeads.Count == 0)
        {
            if (_currentSpeaker != null)
            {
                _currentSpeaker = null;
            }

            // With no portraits, a speaker change is detected by comparing the centre name text
            // with the new speaker's display name.
            if (CenterNameText.text != CharacterKeyToDisplayName(currentLine.CharacterKey))
            {
                swapSpeaker = true;
            }
        }
        else
        {
            foreach (TalkingHeadUI speaker in _talkingHeads)
            {
                // If no portrait matches the line's character, _currentSpeaker keeps its previous
                // value.
                bool talking = speaker.Model.CharacterKey == currentLine.CharacterKey;
                speaker.SetTalkingState(talking, FadedCharacterScale, FadedCharacterColor, CharacterFadeTime);

                if (talking && _currentSpeaker != speaker)
                {
                    _currentSpeaker = speaker;
                    swapSpeaker = true;
                }
            }
        }

        if (swapSpeaker)
        {
            // On a speaker change every shown portrait plays Swap; otherwise only the current
            // speaker pulses.
            foreach (TalkingHeadUI speaker in _talkingHeads)
            {
                if (speaker.UIExtended)
                {
                    TransitionElement(speaker.UIAnimator, UI_SWAP);
                }
            }

            return UI_SWAP;
        }
        else if (_currentSpeaker != null)
        {
            TransitionElement(_currentSpeaker.UIAnimator, UI_PULSE);
        }

        return UI_PULSE;
    }

    /// <summary>
    /// Shows the name banner and speech tail on the current speaker's side, or the centred
    /// cinematic banner when there is no speaker portrait. Any position other than Left takes the
    /// right-hand branch.
    /// </summary>
    private void UpdateSpeakerBanner()
    {
        DialogueLineModel currentLine = _conversation.DialogueLines[_currentLineIndex];
        if (_currentSpeaker != null)
        {
            LeftNameBanner.gameObject.SetActive(_currentSpeaker.Model.Position == TalkingHeadUIModel.ScreenPosition.Left);
            RightNameBanner.gameObject.SetActive(_currentSpeaker.Model.Position == TalkingHeadUIModel.ScreenPosition.Right);

            LeftTail.gameObject.SetActive(_currentSpeaker.Model.Position == TalkingHeadUIModel.ScreenPosition.Left);
            RightTail.gameObject.SetActive(_currentSpeaker.Model.Position == TalkingHeadUIModel.ScreenPosition.Right);

            // Left
            if (_currentSpeaker.Model.Position == TalkingHeadUIModel.ScreenPosition.Left)
            {
                LeftNameText.text = CharacterKeyToDisplayName(currentLine.CharacterKey);
                LeftNameBanner.sprite = CharacterKeyToBannerSprite(currentLine.CharacterKey);

                RightNameText.text = string.Empty;
                CenterNameText.text = string.Empty;
            }
            // Right
            else
            {
                RightNameText.text = CharacterKeyToDisplayName(currentLine.CharacterKey);
                RightNameBanner.sprite = CharacterKeyToBannerSprite(currentLine.CharacterKey);

                LeftNameText.text = string.Empty;
                CenterNameText.text = string.Empty;
            }
        }
        else
        {
            LeftNameBanner.gameObject.SetActive(false);
            RightNameBanner.gameObject.SetActive(false);
            CenterNameBanner.gameObject.SetActive(true);

            LeftTail.gameObject.SetActive(false);
            RightTail.gameObject.SetActive(false);

            CenterNameText.text = CharacterKeyToDisplayName(currentLine.CharacterKey);
            CenterNameBanner.sprite = CharacterKeyToCinematicBannerSprite(currentLine.CharacterKey);

            LeftNameText.text = string.Empty;
            RightNameText.text = string.Empty;
        }
    }

    /// <summary>
    /// Opening path for a fresh conversation: the text box intro, whose completion picks the
    /// speaker and enables clicks, then portrait poses and visibility for the current line, then
    /// the banner, then the scrim, which is shown only while some portrait is out.
    /// </summary>
    private void ShowConversationUI()
    {
		_textExtended = TryTransitionElement(TextAnimator, _textExtended, true, UI_INTRO, OnIntroTextTransitionComplete);

        DialogueLineModel currentLine = _conversation.DialogueLines[_currentLineIndex];
        UpdateCharacterPose(currentLine.LeftTalkingHead);
        UpdateCharacterPose(currentLine.RightTalkingHead);

        _currentSpeaker = GetTalkingHead(currentLine.CharacterKey);
        UpdateSpeakerBanner();

        _scrimExtended = TryTransitionElement(_scrimAnimator, _scrimExtended, AnyTalkingHeadsExtended(), UI_INTRO);
    }

    /// <summary>
    /// Sends the text, scrim and every portrait out but keeps the portrait and scrim objects, so
    /// ContinueConversation or a later LoadConversationData can bring them back.
    /// </summary>
    private void HideConversationUI()
    {
        _textExtended = TryTransitionElement(TextAnimator, _textExtended, false, UI_OUTRO);
        _scrimExtended = TryTransitionElement(_scrimAnimator, _scrimExtended, false, UI_OUTRO);

        foreach (TalkingHeadUI speaker in _talkingHeads)
        {
            speaker.UIExtended = TryTransitionElement(speaker.UIAnimator, speaker.UIExtended, false, UI_OUTRO);
        }
    }

    /// <summary>
    /// Full teardown. After the outro triggers, the portraits and the scrim instance are destroyed,
    /// and the letterbox slide-out ends with the dialog closing in OnLetterBoxTransitionComplete.
    /// If the letterbox is already out, the close happens immediately.
    /// </summary>
    public void RetractAllUI()
    {
        _textExtended = TryTransitionElement(TextAnimator, _textExtended, false, UI_OUTRO);
        _scrimExtended = TryTransitionElement(_scrimAnimator, _scrimExtended, false, UI_OUTRO);

        foreach (TalkingHeadUI speaker in _talkingHeads)
        {
            speaker.UIExtended = TryTransitionElement(speaker.UIAnimator, speaker.UIExtended, false, UI_OUTRO);
        }

        DeleteTalkingHeads();

        // Nulling lets Construct build a new scrim next time.
        Destroy(_scrimObject);
        _scrimObject = null;

        SlideOutLetterBox();
    }

    /// <summary>
    /// Moves an element toward the wanted state and returns that state for the caller to store. If
    /// it is already there, no trigger fires and complete runs at once, so the completion step
    /// happens on both paths.
    /// </summary>
    private bool TryTransitionElement(Animator animator, bool isExtended, bool extended, string trigger, Action complete = null)
    {
        if (isExtended == extended)
        {
            if (complete != null)
            {
                complete();
            }
        }
        else
        {
            TransitionElement(animator, trigger, complete);
        }

        return extended;
    }

    /// <summary>
    /// The completion handler is hooked before the trigger is set; each handler in this class
    /// unhooks itself, so it runs once per transition.
    /// </summary>
    private void TransitionElement(Animator animator, string trigger, Action complete = null)
    {
        if (complete != null)
        {
            ConnectTransitionCompleteCallback(animator, complete);
        }

        animator.SetTrigger(trigger);
    }

	/// <summary>
	/// Public entry points for the letterbox bars; both route completion to
	/// OnLetterBoxTransitionComplete.
	/// </summary>
	public void SlideInLetterBox()
	{
        _letterBoxExtended = TryTransitionElement(LetterBoxAnimator, _letterBoxExtended, true, UI_INTRO, OnLetterBoxTransitionComplete);
    }

    public void SlideOutLetterBox()
    {
        _letterBoxExtended = TryTransitionElement(LetterBoxAnimator, _letterBoxExtended, false, UI_OUTRO, OnLetterBoxTransitionComplete);
    }

    /// <summary>
    /// Runs when the text box intro ends: it picks the speaker, firing Swap or Pulse on the
    /// portraits, and opens input.
    /// </summary>
    private void OnIntroTextTransitionComplete()
    {
        DisconnectTransitionCompleteCallback(TextAnimator, OnIntroTextTransitionComplete);

        UpdateCurrentSpeaker();

        _clickActive = true;
        FullScreenButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs after a Swap or Pulse of the text box; it only reopens input.
    /// </summary>
    private void OnTextTransitionComplete()
    {
        DisconnectTransitionCompleteCallback(TextAnimator, OnTextTransitionComplete);

        _clickActive = true;
        FullScreenButton.gameObject.SetActive(true);
    }

    private void OnLetterBoxTransitionComplete()
    {
        DisconnectTransitionCompleteCallback(LetterBoxAnimator, OnLetterBoxTransitionComplete);

        // Only the slide-out closes the dialog; the slide-in completion just unhooks itself.
        if (!_letterBoxExtended)
        {
            UIDialogManager.CloseDialog("ConversationDialog");
        }
    }

    /// <summary>
    /// Completion events come from the AnimationCallback behaviour on the animator; if the animator
    /// has none, handlers passed here never run.
    /// </summary>
    private void ConnectTransitionCompleteCallback(Animator animator, Action completeFunc)
    {
        if (animator != null)
        {
            AnimationCallback callback = animator.GetBehaviour<AnimationCallback>();
            if (callback)
            {
                callback.OnAnimationComplete += completeFunc;
            }
        }
    }

    /// <summary>
    /// Removing a delegate that was never added leaves the event unchanged, which the
    /// immediate-completion path of TryTransitionElement relies on.
    /// </summary>
    private void DisconnectTransitionCompleteCallback(Animator animator, Action completeFunc)
    {
        if (animator != null)
        {
            AnimationCallback callback = animator.GetBehaviour<AnimationCallback>();
            if (callback)
            {
                callback.OnAnimationComplete -= completeFunc;
            }
        }
    }

    public void PlayDialogueInteractionAudio()
    {
        if (TextAudio != null)
        {
            TextAudio.PlaySFX(AUDIO_KEY_DIALOGUE_CLICK);
        }
    }

    /// <summary>
    /// Each accepted click closes any open task banners, finishes the current line and acts on its
    /// behaviour, then turns input off.
    /// </summary>
    public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (!_clickActive)
        {
            return;
        }

        if ((_taskAssignBanner != null) && _taskAssignBanner.IsDialogShowing())
        {
            Debug.Log("Closing Assign Banner");
            UIDialogManager.CloseDialog(_taskAssignBanner.DialogKey);
            _taskAssignBanner = null;
        }

        if ((_taskCompleteBanner != null) && _taskCompleteBanner.IsDialogShowing())
        {
            Debug.Log("Closing Complete Banner");
            UIDialogManager.CloseDialog(_taskCompleteBanner.DialogKey);
            _taskCompleteBanner = null;
        }


        // The behaviour is read from the line just finished, before the index moves on.
        DialogueLineModel currentLine = _conversation.DialogueLines[_currentLineIndex];
        _currentLineIndex++;

        // Past the last line, the UI retracts only if HideUIOnComplete is set, and _onComplete
        // runs either way. Example: with 3 lines, a click on index 2 moves to 3 and ends the
        // conversation.
        if (_currentLineIndex >= _conversation.DialogueLines.Count)
        {
            if (_conversation.HideUIOnComplete)
            {
                HideConversationUI();
            }

            if (_onComplete != null) 
            {
                _onComplete();
            }
        }
        else
        {
            // AutoAdvance plays the next line directly; ManualAdvance and HideUI hand control to
            // the caller, which can resume with ContinueConversation.
            switch (currentLine.OnCompleteBehavior)
            {
            case DialogueLineModel.OnComplete.AutoAdvance:
                Advance();
                break;
            case DialogueLineModel.OnComplete.ManualAdvance:
                if (_onComplete != null) 
                {
                    _onComplete();
                }
                break;
            case DialogueLineModel.OnComplete.HideUI:
                HideConversationUI();
                if (_onComplete != null) 
                {
                    _onComplete();
                }
                break;
            }
        }

		PlayDialogueInteractionAudio();

		FunnelAnalyticsManager.FireFunnelEvent( "00900_intro_sequence_click" );

        // Cleared at the end of every accepted click, after whichever branch above has run.
        _clickActive = false;
        FullScreenButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the line at _currentLineIndex in an already open box. It updates the poses, fires Swap
    /// or Pulse on the text animator with OnTextTransitionComplete hooked, and shows or hides the
    /// scrim to match the portraits.
    /// </summary>
    public void Advance()
    {
        DialogueLineModel nextLine = _conversation.DialogueLines[_currentLineIndex];
        UpdateCharacterPose(nextLine.LeftTalkingHead);
        UpdateCharacterPose(nextLine.RightTalkingHead);

        string speakerStatus = UpdateCurrentSpeaker();
        TransitionElement(TextAnimator, speakerStatus, OnTextTransitionComplete);

        _scrimExtended = TryTransitionElement(_scrimAnimator, _scrimExtended, AnyTalkingHeadsExtended(), UI_INTRO);
	}

    /// <summary>
    /// Writes the current line into the box: the banner, the body text in the speaker's colour with
    /// "#PLAYER" replaced by the player's name, an optional task banner, and an optional scene
    /// sequence action started by name.
    /// </summary>
    public void SwapText()
    {
        DialogueLineModel currentLine = _conversation.DialogueLines[_currentLineIndex];
        Color characterTextColor = CharacterKeyToTextColor(currentLine.CharacterKey);

        UpdateSpeakerBanner();

        if (BodyText)
        {
            BodyText.text = currentLine.Text.Replace( "#PLAYER", (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel().PlayerName );
            BodyText.color = characterTextColor;
        }

		if ( currentLine.ShowTaskBanner )
		{
			ShowTaskBanner( currentLine.TaskBanner );
		}

        if (!string.IsNullOrEmpty(currentLine.SequenceName))
        {
            BaseAction currLineAction = DecoratorMetaPlayer.Instance.SequenceHandler.CreateAction(currentLine.SequenceName);
            if(currLineAction != null)
                currLineAction.PlayAction();
        }
    }

    /// <summary>
    /// false selects Pose_1 and transition_from, true selects Pose_2 and transition_to; see
    /// UpdateCharacterPose.
    /// </summary>
    private string GetPoseName(bool transitionTo)
    {
        return transitionTo ? CHARACTER_POSE2 : CHARACTER_POSE1;
    }

    private string GetTransitionName(bool transitionTo)
    {
        return transitionTo ? CHARACTER_TRANSITION_TO : CHARACTER_TRANSITION_FROM;
    }

    /// <summary>
    /// Unknown keys give an empty name, which UpdateCurrentSpeaker treats as a speaker change
    /// unless the centre text is already empty.
    /// </summary>
    private string CharacterKeyToDisplayName(string key)
    {
        string name = string.Empty;

        DialogueCharacterModel character = DecoratorMetaPlayer.Instance.Scene.DialogueCharacters.Find(c => c.Key == key);
        if (character != null)
        {
            name = character.DisplayName;
        }

        return name;
    }

    /// <summary>
    /// Colours are stored without the leading '#'; an unknown key returns new Color(), with every
    /// component zero, which is transparent black.
    /// </summary>
    private Color CharacterKeyToTextColor(string key)
    {
        Color color = new Color();

        DialogueCharacterModel character = DecoratorMetaPlayer.Instance.Scene.DialogueCharacters.Find(c => c.Key == key);
        if (character != null)
        {
            ColorUtility.TryParseHtmlString("#"+character.TextColor, out color);
        }

        return color;
    }

    /// <summary>
    /// Returns null when the character or its sprite name is missing.
    /// </summary>
    private Sprite CharacterKeyToBannerSprite(string key)
    {
        Sprite sprite = null;

        DialogueCharacterModel character = DecoratorMetaPlayer.Instance.Scene.DialogueCharacters.Find(c => c.Key == key);
        if (character != null && !string.IsNullOrEmpty(character.BannerSpriteName))
        {
			CheckAssetExists("meta", character.BannerSpriteName);
            sprite = AssetManager.LoadAsset<Sprite>("meta", character.BannerSpriteName);
        }

        return sprite;
    }

    private Sprite CharacterKeyToCinematicBannerSprite(string key)
    {
        Sprite sprite = null;

        DialogueCharacterModel character = DecoratorMetaPlayer.Instance.Scene.DialogueCharacters.Find(c => c.Key == key);
        if (character != null && !string.IsNullOrEmpty(character.CinematicBannerSpriteName))
        {
			CheckAssetExists("meta", character.CinematicBannerSpriteName);
            sprite = AssetManager.LoadAsset<Sprite>("meta", character.CinematicBannerSpriteName);
        }

        return sprite;
    }

    /// <summary>
    /// Linear search returning the first portrait with a matching key, or null.
    /// </summary>
    private TalkingHeadUI GetTalkingHead(string key)
    {
        foreach (TalkingHeadUI speaker in _talkingHeads)
        {
            if (speaker.Model.CharacterKey == key)
            {
                return speaker;
            }
        }

        return null;
    }

    /// <summary>
    /// Resets and destroys each portrait's objects, then empties the list and clears
    /// _currentSpeaker so nothing refers to a destroyed portrait.
    /// </summary>
    private void DeleteTalkingHeads()
    {
        foreach (TalkingHeadUI speaker in _talkingHeads)
        {
            speaker.Reset();

            if (speaker.CharacterObject != null)
            {
                Destroy(speaker.CharacterObject);
            }

            if (speaker.UIObject != null)
            {
                Destroy(speaker.UIObject);
            }
        }

        _talkingHeads.Clear();
        _currentSpeaker = null;
    }

    /// <summary>
    /// Decides the scrim: it is shown only while at least one portrait is extended.
    /// </summary>
    private bool AnyTalkingHeadsExtended()
    {
        foreach (TalkingHeadUI speaker in _talkingHeads)
        {
            if (speaker.UIExtended)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds a new AnimatorOverrideController over the animator's controller and copies clips
    /// across by index: the name comes from the override list and the clip from the controller's
    /// list at the same position. It then swaps anim in for the clip named stateName and installs
    /// the result, so stateName must name a clip in the controller, such as Pose_1 or Pose_2.
    /// </summary>
    private void OverrideAnimation(ref Animator animator, string stateName, AnimationClip anim)
    {
        var anims = new AnimatorOverrideController(animator.runtimeAnimatorController);

        List<string> animNames = new List<string>();
        foreach(AnimationClip a in anims.animationClips)
        {
            animNames.Add(a.name);
        }

        string[] names = animNames.ToArray();

        for (int i = 0; i < animator.runtimeAnimatorController.animationClips.Length; i++)
        {
            var a =  animator.runtimeAnimatorController.animationClips[i];
            anims[names[i]] = a;
        }

        anims[stateName] = anim;
        animator.runtimeAnimatorController = anims;
    }

	/// <summary>
	/// Chooses which task to show. Unless ManualOverride is set, a TaskComplete banner uses the
	/// first pending completed-task sequence and a NewMissionUnlocked banner uses the first pending
	/// unlock sequence, keeping the model's TaskID when that list is empty. The opened dialog is
	/// stored so the next click closes it.
	/// </summary>
	private void ShowTaskBanner( TaskBannerModel model )
	{
		DecoratorMetaTaskKeyModel taskKey = model.TaskID;

		if ( !model.ManualOverride )
		{
			HugoPlayerModel playerModel = (PlayerDataManager.Instance as HugoPlayerDataManager).GetPlayerModel();
			if ( ( model.Type == TaskBannerModel.BannerType.TaskComplete ) && ( playerModel.PendingCompletedTaskSequences.Count > 0 ) )
			{
				taskKey = GlobalGameDataManager.MetaTasksModel.FindTask( playerModel.PendingCompletedTaskSequences[ 0 ] ).TaskID;
			}
			else if ( ( model.Type == TaskBannerModel.BannerType.NewMissionUnlocked ) && ( playerModel.PendingUnlockTaskSequences.Count > 0 ) )
			{
				taskKey = GlobalGameDataManager.MetaTasksModel.FindTask( playerModel.PendingUnlockTaskSequences[ 0 ] ).TaskID;
			}
		}

		if ( model.Type == TaskBannerModel.BannerType.NewMissionUnlocked ) 
		{
            Debug.Log("Showing Assign Banner");
            _taskAssignBanner = UIDialogManager.ShowDialog<TaskBannerDialog>("TaskAssignBannerDialog", taskKey);
		}
		else if ( model.Type == TaskBannerModel.BannerType.TaskComplete ) 
		{
            Debug.Log("Showing Complete Banner");
            _taskCompleteBanner = UIDialogManager.ShowDialog<TaskBannerDialog>("TaskCompleteBannerDialog", taskKey);
		}
	}

}
