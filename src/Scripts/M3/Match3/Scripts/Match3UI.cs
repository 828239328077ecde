/*
 * Drives the match-three HUD. Populate binds it to its Match3View, hides the options menu and dev
 * buttons, hides restart on the first board and syncs the mute icons with the player's settings.
 * The options button toggles a tweened drop-down whose music, sound and restart buttons gain
 * listeners only once it has fully opened, and lose them as soon as it starts closing. The mute
 * buttons flip the setting and the matching audio category volume, while restart asks for quit
 * confirmation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Quavinix;

namespace Quavinix.MatchThreeGame
{
    public class Match3UI : DisposableBehaviour
    {
		public RectTransform OptionContainer;
		public VerticalLayoutGroup OptionButtonLayoutGroup;
		public Button OptionsButton;
		/// <summary>
		/// Flips as soon as an open or close tween starts, and EnableOptionButton resets it to
		/// closed.
		/// </summary>
		bool _optionsVisible = false;
		private float _introDuration = 0.5f;
		public Button MuteMusicButton;
		public Image MusicMutedIcon;
        public Button MuteSFXButton;
        public Image SFXUnmutedIcon;
        public Image SFXMutedIcon;
		public Button RestartLevelButton;
		public GameObject ShuffleContainer;
		public GameObject Dev1Button;
		public GameObject Dev2Button;
		public GameObject Dev3Button;
		public float OptionButtonAnimationDuration = 0.5f;
		protected Animator _shuffleAnimator;

		/// <summary>
		/// Hashed once, so each shuffle trigger uses the integer id.
		/// </summary>
		private static int TRIGGER_SHOW = Animator.StringToHash("Show");

        protected bool _optionButtonEnabled = true;

        public Match3View Parent { get; private set; }

        public void Populate(Match3View parent)
        {
            Parent = parent;

			_optionButtonEnabled = false;
			OptionsButton.gameObject.SetActive(false);
			OptionButtonLayoutGroup.gameObject.SetActive(false);

			// Skipped when either manager is missing, which leaves restart visibility as set in
			// the scene.
			if (BaseManager<PlayerDataManager>.Instance != null && BaseManager<GlobalGameDataManager>.Instance != null)
			{
				var playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
				// Only the board at index 0 hides restart. With no current board GUID, restart
				// stays visible.
				var isTutorial = !string.IsNullOrEmpty(playerModel.CurrentActiveBoardGUID) &&
								 GlobalGameDataManager.M3GlobalData.FindBoardIndex(playerModel.CurrentActiveBoardGUID) == 0;
				RestartLevelButton.gameObject.SetActive(!isTutorial);
			}

			_shuffleAnimator = ShuffleContainer.GetComponent<Animator>();

			if(Dev1Button)
				Dev1Button.SetActive(false);

			if(Dev2Button)
				Dev2Button.SetActive(false);

			if(Dev3Button)
				Dev3Button.SetActive(false);

			if (BaseManager<PlayerDataManager>.Instance != null && BaseManager<GlobalGameDataManager>.Instance != null)
			{
				if (MusicMutedIcon)
					MusicMutedIcon.enabled = !BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().MusicEnabled;
				if (SFXMutedIcon)
                    SFXMutedIcon.enabled = !BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().SFXEnabled;
                if (SFXUnmutedIcon)
                    SFXUnmutedIcon.enabled = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().SFXEnabled;
			}
		}

		protected override void CustomDispose()
        {
            Parent = null;
			OptionsButton.gameObject.SetActive(false);
			OptionsButton = null;

            ShuffleContainer.SetActive(false);
            ShuffleContainer = null;
            _shuffleAnimator = null;
		}

		public void EnableOptionButton(bool enabled)
		{
			if(OptionsButton)
				OptionsButton.gameObject.SetActive(enabled);

			if(OptionContainer)
				OptionContainer.gameObject.SetActive(enabled);

            _optionButtonEnabled = enabled;
            // Any enable or disable treats the drop-down as closed, so the next options press
            // opens it.
            _optionsVisible = false;

            if (enabled)
            {
                if (OptionContainer)
                {
                    var rect = OptionContainer.GetComponent<RectTransform>();
                    // Slides the container in from x = 150 to 0 over _introDuration with ease-out.
                    // The rect is fetched again while the container still exists.
                    LeanTween.value(150, 0, _introDuration)
                             .setOnUpdate((value) =>
                             {
                                 if (rect != null)
                                 {
                                     rect.anchoredPosition = new Vector2(value, rect.anchoredPosition.y);
                                 }
                                 else if (OptionContainer)
                                 {
                                     rect = OptionContainer.GetComponent<RectTransform>();
                                 }
                             }).setEase(LeanTweenType.easeOutCubic);
                }
            }
            else
            {
                // Disabling the options also dismisses any open quit confirmation.
                UIDialogManager.CloseDialog("QuitConfirmationDialog");
            }
		}

		public void ShowShuffle()
		{
			_shuffleAnimator.SetTrigger(TRIGGER_SHOW);
		}

		public void _OptionButtonPressed()
		{
			var rect = OptionButtonLayoutGroup.GetComponent<RectTransform>();
			var canvasGroup = OptionButtonLayoutGroup.GetComponent<CanvasGroup>();

			// The menu moves between y = -15 and -95, while layout spacing moves between -95 and
			// 0.
			float rectStartY = -15;
			float rectEndY = -95;
			float verticalLayoutOffset = -95;

			if (!_optionsVisible)
			{
				OptionButtonLayoutGroup.gameObject.SetActive(true);
				if(Dev1Button)
					Dev1Button.SetActive(false);
				if(Dev2Button)
					Dev2Button.SetActive(false);
				if(Dev3Button)
					Dev3Button.SetActive(false);
				// The listeners are added in OptionButtonPressOpen only once this tween completes,
				// so they are not active while the menu is still sliding in.
				LeanTween.value(0f, 1f, OptionButtonAnimationDuration)
						.setOnUpdate((value) =>
						{
							rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, Mathf.Lerp(rectStartY, rectEndY, value));
							OptionButtonLayoutGroup.spacing = verticalLayoutOffset * (1f - value);
							canvasGroup.alpha = value;
						})
					.setEase(LeanTweenType.easeOutCubic)
						.setOnComplete(OptionButtonPressOpen);

				_optionsVisible = !_optionsVisible;
			}
			else
			{
				// Removing the listeners before the close tween stops them from responding as soon
				// as closing starts.
				MuteMusicButton.onClick.RemoveListener(_MuteMusic);
				MuteSFXButton.onClick.RemoveListener(_MuteSFX);
				RestartLevelButton.onClick.RemoveListener(_ForceGameOver);

				LeanTween.value(0f, 1f, OptionButtonAnimationDuration)
						.setOnUpdate((value) =>
						{
							rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, Mathf.Lerp(rectEndY, rectStartY, value));
							OptionButtonLayoutGroup.spacing = verticalLayoutOffset * value;
							// Alpha fades 1.2 times faster than the tween and reaches 0 at a value
							// of about 0.83, before the menu has finished sliding back.
							canvasGroup.alpha = Mathf.Clamp01(1f - (value * 1.2f));
						})
					.setEase(LeanTweenType.easeInCubic)
						.setOnComplete(OptionButtonPressClose);

				_optionsVisible = !_optionsVisible;
			}
		}

		void OptionButtonPressOpen()
		{
			MuteMusicButton.onClick.AddListener(_MuteMusic);
            MuteSFXButton.onClick.AddListener(_MuteSFX);
			RestartLevelButton.onClick.AddListener(_ForceGameOver);
		}

		void OptionButtonPressClose()
		{
			// The group is deactivated only after the close tween ends, so the slide and fade stay
			// visible.
			OptionButtonLayoutGroup.gameObject.SetActive(false);
		}


		public void _MuteMusic()
		{
			Debug.Log("OnMusicButtonPressed");
            // The setting is toggled on the player model and then read back, so the icon and
            // volume follow the stored value.
            BaseManager<PlayerDataManager>.Instance.ToggleMusicEnabled();
            var musicEnabled = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().MusicEnabled;
            if (MusicMutedIcon)
					MusicMutedIcon.enabled = !musicEnabled;

            AudioController.SetCategoryVolume("Music", musicEnabled ? 1 : 0);
		}

		public void _MuteSFX()
		{
			Debug.Log("OnSFXButtonPressed");
            BaseManager<PlayerDataManager>.Instance.ToggleSFXEnabled();
            var sfxEnabled = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel().SFXEnabled;
            // SFX uses two icons, so the muted and unmuted icons are always set opposite each
            // other.
            if (SFXMutedIcon)
                SFXMutedIcon.enabled = !sfxEnabled;
            if (SFXUnmutedIcon)
                SFXUnmutedIcon.enabled = sfxEnabled;

            AudioController.SetCategoryVolume("SFX", sfxEnabled ? 1 : 0);
		}

		public void _ForceGameOver()
		{
			// Passes the player's OnPlayerQuit to the confirmation dialog as its confirm action
			// rather than quitting here.
			System.Action onConfirmAction = Match3Player.Instance.OnPlayerQuit;
			UIDialogManager.ShowDialog("QuitConfirmationDialog", onConfirmAction);
		}


        public void _Restart()
        {
        }

        public void _Quit()
        {
        }

		public void _Dev1Pressed()
		{
            var dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
            // Adds 4 Slingshot_Boost items. The dev buttons are hidden by Populate and again
            // whenever the menu opens.
            dataManager.GetPlayerModel().IncreaseAmount(InventoryDataModel.InventoryItemType.Slingshot_Boost, 4);
		}

		public void _Dev2Pressed()
		{
			// Uses the Match3View stored by Populate, so Populate must have run first.
			Parent.State.DevOnlyForceLose();
		}

		public void _Dev3Pressed()
		{
			Parent.State.DevOnlyForceWin();
		}
    }
}
