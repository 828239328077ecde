/*
 * Builds and runs the main meta-screen overlay: the lives, coin and crystal counters, and buttons
 * for play, replay, tasks, settings, inbox and the daily bonus. Construct fetches the player data
 * manager and calls CreateUI, which instantiates each prefab once, finds its text and button
 * components and wires the handlers. Update then refreshes the counters every frame from the
 * player model. Showing the dialog recomputes the current level index and, once the daily-bonus
 * level requirement is met, subscribes to the daily bonus cache so the button's visibility follows
 * it; closing unsubscribes. Button handlers play a sound and open a dialog or store screen by
 * name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Advertisements;
using TMPro;

using Quavinix;

public class MetaUIDialog : OverlayUIDialog {
	public GameObject SettingsPrefab;
	public GameObject InboxPrefab;
	public GameObject PlayButtonPrefab;
	public GameObject ReplayButtonPrefab;
	public GameObject TasksButtonPrefab;
	public GameObject LivesPrefab;
	public GameObject CoinsPrefab;
	public GameObject CrystalsPrefab;
	public GameObject TopButtonPanelPrefab;
	public GameObject BottomButtonPanelPrefab;
	public GameObject DailyBonusButtonprefab;

	private GameObject _settings;
	private GameObject _inbox;
	private GameObject _play;
	private GameObject _replay;
	private GameObject _tasks;
	private GameObject _lives;
	private GameObject _coins;
	private GameObject _crystals;
	private GameObject _topButtonPanel;
	private GameObject _bottomButtonPanel;

	private TextMeshProUGUI[] _livesInfo;
	private TextMeshProUGUI _livesCount;
	private TextMeshProUGUI _livesTimer;
	private TextMeshProUGUI _coinsCount;
	private TextMeshProUGUI _crystalsCount;

	/// <summary>
	/// Length in minutes of the repeating _endTime window.
	/// </summary>
	private double _interval = 5.0;

	private Button _playButton;
	private Button _replayButton;
	private Button _tasksButton;
	private Button _livesButton;
	private Button _coinsButton;
	private Button _crystalsButton;
	private Button _settingsButton;
	private InboxButton _inboxButton;
	private Button _dailyBonusButton;
	private Animator _notifAnimator;

	/// <summary>
	/// Read by TransitionUI to decide whether Extend or Retract has anything to animate.
	/// </summary>
	private bool _isRetracted	= true;
	private DateTime _endTime;

	/// <summary>
	/// Callback held between TransitionUI starting an animation and the animator reporting that it
	/// finished.
	/// </summary>
	private Action _onTransitionComplete;

	private bool _initialized;

	private HugoPlayerDataManager _playerDataManager;

    /// <summary>
    /// Zero-based index of the player's active board. It is overwritten by
    /// HasMetLevelRequirementForDailyBonus and by the show and cache-update handlers. The play
    /// button label shows it plus one.
    /// </summary>
    private int _levelIndex;

	/// <summary>
	/// Runs every frame, so the counters pick up inventory changes without any event. The lives
	/// timer text comes from the data manager, not from _endTime.
	/// </summary>
	public void Update()
	{
		if (_endTime.Subtract(DateTime.Now).Seconds <= 0)
		{
			_endTime = DateTime.Now.AddMinutes(_interval);
		}
		UpdateLivesTimer();
		UpdateLivesCount();
		UpdateCoinsCount();
		UpdateCrystalsCount();
	}

	public override void Construct () {
		_isFullscreen = false;
		_playerDataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;

		CreateUI();

		UpdateCoinsCount();
		UpdateLivesTimer();
		UpdateLivesCount();
		_endTime = DateTime.Now.AddMinutes(_interval);
	}

	private void CreateUI()
	{
   		// This guard keeps repeated Construct calls from instantiating the prefabs a second time.
   		if(!_initialized)
   		{
   			_initialized = true;

   			// The two panels are created first because every other element is parented under one
   			// of them. Counters, replay, settings, daily bonus and inbox go in the top panel; play
   			// and tasks go in the bottom one.
   			_topButtonPanel = Instantiate(TopButtonPanelPrefab,transform);
   			_topButtonPanel.name = "TopButtons";
   			_bottomButtonPanel = Instantiate(BottomButtonPanelPrefab,transform);
   			_bottomButtonPanel.name = "BottomButtons";
   			_lives = Instantiate(LivesPrefab, _topButtonPanel.transform);
   			_coins = Instantiate(CoinsPrefab, _topButtonPanel.transform);
   			_crystals = Instantiate(CrystalsPrefab, _topButtonPanel.transform);

   			_play = Instantiate(PlayButtonPrefab, _bottomButtonPanel.transform);
			_replay = Instantiate(ReplayButtonPrefab, _topButtonPanel.transform);
   			_tasks = Instantiate(TasksButtonPrefab, _bottomButtonPanel.transform);
   			_settings = Instantiate(SettingsPrefab,_topButtonPanel.transform);
			_dailyBonusButton = Instantiate(DailyBonusButtonprefab, _topButtonPanel.transform).GetComponent<Button>();
   			_inbox = Instantiate(InboxPrefab, _topButtonPanel.transform);

   			// The lives prefab holds several text fields, told apart by GameObject name. If a name
   			// is missing, the matching field stays null and its update method does nothing. The
   			// true argument includes inactive children.
   			_livesInfo = _lives.GetComponentsInChildren<TextMeshProUGUI>(true);
   			foreach (TextMeshProUGUI text in _livesInfo)
   			{
   				if (text.gameObject.name == "Timer")
   				{
   					_livesTimer = text;
   				}
   				if (text.gameObject.name == "NumLives")
   				{
   					_livesCount = text;
   				}
   			}

   			_coinsCount = _coins.GetComponentInChildren<TextMeshProUGUI>(true);
   			_crystalsCount = _crystals.GetComponentInChildren<TextMeshProUGUI>(true);

   			_playButton = _play.GetComponent<Button>();
   			_replayButton = _replay.GetComponentInChildren<Button>(true);
   			_tasksButton = _tasks.GetComponent<Button>();
   			// The play button's animator doubles as the task notification: UpdateTaskNotif fires
   			// Intro and OnPlayPressed fires Outro.
   			_notifAnimator = _playButton.GetComponent<Animator>();
   			_livesButton = _lives.GetComponentInChildren<Button>(true);
   			_coinsButton = _coins.GetComponentInChildren<Button>(true);
   			_crystalsButton = _crystals.GetComponentInChildren<Button>(true);
   			_settingsButton = _settings.GetComponentInChildren<Button>(true);
   			_inboxButton = _inbox.GetComponentInChildren<InboxButton>(true);

   			// Each listener is added only if the prefab actually carries the component.
   			if (_playButton)
   			{
   				_playButton.onClick.AddListener(OnPlayPressed);
   			}
   			if (_replayButton)
			{
				_replayButton.onClick.AddListener(OnReplayPressed);
			}
   			if (_tasksButton)
   			{
   				_tasksButton.onClick.AddListener(OnTasksPressed);
   			}
   			if (_livesButton)
   			{
   				_livesButton.onClick.AddListener(OnLivesPressed);
   			}
   			if (_coinsButton)
   			{
   				_coinsButton.onClick.AddListener(OnCoinsPressed);
   			}
   			if (_crystalsButton)
   			{
   				_crystalsButton.onClick.AddListener(OnCrystalsPressed);
   			}
   			if (_settingsButton)
   			{
   				_settingsButton.onClick.AddListener(OnSettingsPressed);
   			}
   			if (_inboxButton)
   			{
   				_inboxButton.Init(OnInboxPressed);
   			}
   			if (_dailyBonusButton)
			{
				_dailyBonusButton.onClick.AddListener(OnDailyBonusPressed);
			}

			// Shown only when the level requirement is met and the cache has a reward. The
			// requirement check also sets _levelIndex, which the play button label below relies
			// on.
			_dailyBonusButton.gameObject.SetActive(HasMetLevelRequirementForDailyBonus() && HugoApp.dailyBonusRewardCache.HasRewardToDisply());

			if(_playButton != null) {

                var playText = _playButton.GetComponentInChildren<TextMeshProUGUI>();
				if(playText != null) {

					// Displayed one-based, so index 0 shows 1.
					playText.text = (_levelIndex + 1).ToString();
				}

			}
		}
	}

    /// <summary>
    /// Runs when the cache changes while the dialog is shown. If the requirement is not met, the
    /// button's visibility is left as it was.
    /// </summary>
    private void DailyBonusRewardCache_OnCacheUpdated(DailyBonusRewardCache obj)
	{

	    _levelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(_playerDataManager.GetPlayerModel().CurrentActiveBoardGUID);

	    if (HasMetLevelRequirementForDailyBonus())
	    {
	        _dailyBonusButton.gameObject.SetActive(HugoApp.dailyBonusRewardCache.HasRewardToDisply());
	    }
    }

	public void UpdateCoinsCount()
	{
		if (_coinsCount)
		{
		    ulong coinAmount = _playerDataManager.GetPlayerModel().TotalAmount(InventoryDataModel.InventoryItemType.Coins);
			_coinsCount.SetText(coinAmount.ToString());
		}
	}

	public void UpdateCrystalsCount()
	{
		if (_crystalsCount)
		{
		    ulong crystalAmount = _playerDataManager.GetPlayerModel().TotalAmount(InventoryDataModel.InventoryItemType.Crystals);
			_crystalsCount.SetText(crystalAmount.ToString());
		}
	}

	public void UpdateLivesTimer()
	{
		if (_livesTimer && _playerDataManager && _playerDataManager.GetPlayerModel() != null)
		{
			HugoPlayerModel playerModel = _playerDataManager.GetPlayerModel();
			TimeSpan timeRemaining = _playerDataManager.GetTimeRemainingLivesRefresh();
			ulong totalLives = playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Lives);
			// Five or more lives show Full. Otherwise the label shows minutes and zero-padded
			// seconds, so 4 minutes 5 seconds reads 4:05. Only the TimeSpan minutes component is
			// used, which ranges from 0 to 59.
			if (totalLives >= 5UL)
			{
				_livesTimer.SetText("Full");
			}
			else
			{
				_livesTimer.SetText(string.Format("{0}:{1}", timeRemaining.Minutes, timeRemaining.Seconds.ToString("00")));
			}
		}
	}

	public void UpdateLivesCount()
	{
		if (_livesCount)
		{
		    ulong livesAmount = _playerDataManager.GetPlayerModel().TotalAmount(InventoryDataModel.InventoryItemType.Lives);
			_livesCount.SetText(livesAmount.ToString());
		}
	}

	public void UpdateTaskNotif()
	{
		if((BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel().IsPendingUITasks())
		{
			if (_notifAnimator != null)
				_notifAnimator.SetTrigger("Intro");
		}
	}

	/// <summary>
	/// Subscribes only when the level requirement is met. A player below it gets no cache updates
	/// until the dialog is shown again at a qualifying level.
	/// </summary>
	protected override void InternalShowDialog ()
	{
	    _levelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(_playerDataManager.GetPlayerModel().CurrentActiveBoardGUID);

	    if (HasMetLevelRequirementForDailyBonus())
	    {
	        _dailyBonusButton.gameObject.SetActive(HugoApp.dailyBonusRewardCache.HasRewardToDisply());

	        DailyBonusRewardCache.OnCacheUpdated += DailyBonusRewardCache_OnCacheUpdated;
	    }
	}

	protected override void InternalCloseDialog ()
	{
		// Removing a handler that was never added has no effect on a C# event, so this runs the
		// same whether or not showing subscribed.
		DailyBonusRewardCache.OnCacheUpdated -= DailyBonusRewardCache_OnCacheUpdated;
	}

	public void OnDailyBonusPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		UIDialogManager.ShowDialog("DailyBonusDialog", HugoApp.dailyBonusRewardCache);
	}

	public void OnPlayPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

		FunnelAnalyticsManager.FireFunnelEvent("02100_meta_play_button_click");
        // Opens level entry for the current board index in the Meta context, then plays the
        // notification's outro.
        UIDialogManager.ShowDialog<LevelEntryDialogView> ("LevelEntryDialog", _levelIndex, LevelEntryDialogView.Context.Meta, null);
        if(_notifAnimator != null)
        	_notifAnimator.SetTrigger("Outro");
	}

	public void OnReplayPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		UIDialogManager.ShowDialog("ReplayDialog");
	}

	public void OnTasksPressed()
	{
		FunnelAnalyticsManager.FireFunnelEvent("01900_task_button_click");
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		UIDialogManager.ShowDialog("TaskDialog");
	}

	public void OnSettingsPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		UIDialogManager.ShowDialog("SettingsDialog");
	}

	public void OnInboxPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		// The inbox opens when there is a Facebook login or pending gifts. With no stored Facebook
		// ID, the connect prompt opens instead. Otherwise a login is attempted, and
		// OnFacebookLoggedIn opens the inbox only on success.
		if((bool)BaseManager<FacebookManager>.Instance.IsLoggedIn || BaseManager<GiftingManager>.Instance.GiftCount > 0)
		{
			UIDialogManager.ShowDialog("InboxDialog");
		}
		else if(string.IsNullOrEmpty(PlayerDataManager.PlayerModel.FacebookID))
		{
			UIDialogManager.ShowDialog("ConnectToFacebookDialog");
		}
		else
		{
			BaseManager<FacebookManager>.Instance.LogIn(OnFacebookLoggedIn);
		}
	}

	public void OnLivesPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		HugoStoreManager.Show(HugoStoreManager.Context.Hearts, "meta_hearts");
	}

	public void OnCoinsPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		HugoStoreManager.Show(HugoStoreManager.Context.Coins, "meta_coins");
	}

	public void OnCrystalsPressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		UIDialogManager.ShowDialog("CrystalsDialog");
	}

	/// <summary>
	/// Empty override, so a click on the dialog itself does nothing here.
	/// </summary>
	public override void OnPointerClick(PointerEventData eventData)
	{
	}

	/// <summary>
	/// Only Extend while retracted or Retract while extended plays an animation. Any other request,
	/// including an unknown name, calls onComplete at once. Removing before adding keeps a single
	/// OnActionComplete subscription on the animation callback however often this runs.
	/// </summary>
	public void TransitionUI(string animation, Action onComplete)
	{
		Animator anim = GetComponent<Animator>();
		if ((animation == "Extend" && _isRetracted) || (animation == "Retract" && !_isRetracted)) {
			_onTransitionComplete = onComplete;
			AnimationCallback animWrapper = anim.GetBehaviour<AnimationCallback>();
			if(animWrapper)
			{
				animWrapper.OnAnimationComplete -= OnActionComplete;
				animWrapper.OnAnimationComplete += OnActionComplete;
			}
			anim.SetTrigger(animation == "Extend"?"Intro_Left":"Outro_Left");
		} else {
			onComplete();
		}
	}

	/// <summary>
	/// Invokes the callback saved by the last TransitionUI call that started an animation.
	/// </summary>
	public void OnActionComplete()
	{
		_onTransitionComplete();
	}

	private void OnFacebookLoggedIn(bool loggedIn)
	{
		if(loggedIn)
		{
			UIDialogManager.ShowDialog("InboxDialog");
		}
	}

	/// <summary>
	/// Also stores the active board's index into _levelIndex as a side effect. With a requirement
	/// of 10, index 9 returns false and index 10 returns true.
	/// </summary>
	private bool HasMetLevelRequirementForDailyBonus()
	{
		var p_manager = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager);
		_levelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(p_manager.GetPlayerModel().CurrentActiveBoardGUID);

		FTUEModel dailyBonusFTUEModel = GlobalGameDataManager.GlobalCommonData.FTUEModels.Find(p => p.Key == "DailyBonus");
		return _levelIndex >= dailyBonusFTUEModel.LevelRequirement;
	}
}
