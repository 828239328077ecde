/*
 * Drives the dialog shown before a match-3 board starts, opened either from the meta game or from
 * inside a running match. Construct takes a board index and a Context from its data array and
 * loads that board's JSON from its asset bundle. It then shows one, two or three goal widgets and
 * sets up the powerup toggles and the store entry. Playing needs at least one life. In Meta
 * context it consumes the selected powerups and loads the board at once; in Match3 context it
 * closes the dialog and restarts the board from the dialog-closed event. Listeners added in
 * Construct are removed in InternalCloseDialog, so each Construct should be paired with one close.
 */
using Quavinix;
using Quavinix.DecoratorMetaGame;
using Quavinix.MatchThreeGame;
using static Quavinix.MatchThreeGame.Match3;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Quavinix.InventoryDataModel;
using Color = Quavinix.MatchThreeGame.Match3.Color;

public class LevelEntryDialogView : OverlayUIDialog
{
    public Button closeButton;
    public Button playButton;

    public LevelEntryGoalView Goal1a;
    public LevelEntryGoalView Goal2a;
    public LevelEntryGoalView Goal2b;
    public LevelEntryGoalView Goal3a;
    public LevelEntryGoalView Goal3b;
    public LevelEntryGoalView Goal3c;

    public LevelEntryPowerupView rainbowPowerup;
    public LevelEntryPowerupView radialPowerup;
    public LevelEntryPowerupView linearPowerup;
    public LevelEntryPowerupView storePowerup;

    public AudioClip PlayButtonSound;

    DecoratorMetaTaskModel _taskModel;
    DecoratorMetaSubTaskModel _subtaskModel;
    BoardModel _boardModel;
    /// <summary>
    /// True when the player's CompletedBoards already holds this board's GUID; it is passed on to
    /// LoadBoard.
    /// </summary>
    bool _levelCompleted;

    private const string TasksFTUEStep = "Tasks";

    public enum Context
    {
        Meta,
        Match3,
    }

    /// <summary>
    /// Set from data[1] in Construct; it picks the container layout and how the play and close
    /// buttons behave.
    /// </summary>
    private Context _context;

    public TextMeshProUGUI LevelNumber;
    public GameObject MoveContainer;
    /// <summary>
    /// ContainerXOffset and ContainerScale are applied only in Match3 context; Meta resets the
    /// container to scale one at the zero position.
    /// </summary>
    public float ContainerXOffset;
    public Vector3 ContainerScale;
    private Vector2 DefaultOffset; 
    private string _boardKey = string.Empty;

    #region Public

    public void OnPlayButtonClicked()
    {
        HugoPlayerModel player = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();

        if (player.TotalAmount(InventoryItemType.Lives) > 0)
        {
            // Stays disabled until InternalShowDialog runs again, so a second click cannot consume
            // powerups or lives twice.
            playButton.interactable = false;
			if (_context == Context.Meta)
			{
            GlobalGameDataManager.PlayNextStepFTUEDialog(TasksFTUEStep);

            FunnelAnalyticsManager.FireFunnelEvent("02200_pregame_play_click");

            SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio(PlayButtonSound);

            List<Color> gameplayPowerups = ConsumeSelectedPowerupsAndReturnGameplayList(player);

            // Stays 0 when the board has no entry in CompletedBoards, i.e. it has never been
            // completed.
            int starsEarned = 0;
            BoardCompleteModel model;
            if( player.CompletedBoards.TryGetValue( _boardModel.GUID, out model ) ) 
            {
                starsEarned = model.Stars;
            }

            GlobalGameDataManager.LoadBoard(_boardModel, gameplayPowerups, _levelCompleted, starsEarned);			
			}
			else if (_context == Context.Match3)
			{
				M3FinaleHugo m3finalDialog = UIDialogManager.GetLoadedDialog<M3FinaleHugo>("M3FinaleHugo");
                if (m3finalDialog != null)
                {
                    m3finalDialog.PlayOutro();
                }

                SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio(PlayButtonSound);
				
				// The life cost, powerup use and restart are deferred to OnRestartMatch3, which
				// runs when OnDialogClosed fires; the Meta branch above subtracts no life here.
				UIDialogManager.CloseDialog(DialogKey);
				OnDialogClosed += OnRestartMatch3;
			}
        }
        else
        {
            // With zero lives only the out-of-lives dialog is loaded and shown; this dialog stays
            // open and its play button stays interactable.
            UIDialogManager.Instance.LoadDialog("OutOfLivesDialog");
            UIDialogManager.ShowDialog("OutOfLivesDialog");
        }
    }

    /// <summary>
    /// Takes one life, consumes the selected powerups and restarts the current board. It then
    /// unsubscribes itself, so a later close does not restart again.
    /// </summary>
    void OnRestartMatch3()
    {
        HugoPlayerModel player = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
        HugoPlayerDataManager playerManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
        playerManager.SubtractLives(1);
        List<Color> gameplayPowerups = ConsumeSelectedPowerupsAndReturnGameplayList(player);
        GlobalGameDataManager.RestartBoard(gameplayPowerups, _boardModel);
        OnDialogClosed -= OnRestartMatch3;
    }

    /// <summary>
    /// Each selected, non-null powerup view removes one item of its type from the inventory and
    /// adds pieces to the list. Rainbow adds one RainbowBomb, radial adds two RadialBomb and linear
    /// adds three line bombs. Example: all three selected gives six entries.
    /// </summary>
    private List<Color> ConsumeSelectedPowerupsAndReturnGameplayList(HugoPlayerModel argPlayer)
    {
        List<Color> returnVal = new List<Color>();
        if (rainbowPowerup != null && rainbowPowerup.IsPowerupSelected())
        {
            argPlayer.DecreaseAmount(InventoryItemType.Rainbow_Boost, 1);
            returnVal.Add(Color.RainbowBomb);
        }
        if (radialPowerup != null && radialPowerup.IsPowerupSelected())
        {
            argPlayer.DecreaseAmount(InventoryItemType.Radial_Boost, 1);
            returnVal.Add(Color.RadialBomb);
            returnVal.Add(Color.RadialBomb);
        }
        if (linearPowerup != null && linearPowerup.IsPowerupSelected())
        {
            // Clear Lines
            argPlayer.DecreaseAmount(InventoryItemType.Linear_Boost, 1);
            for (int i = 0; i < 3; i++)
            {
                // A result of 0 gives a horizontal bomb and any other value a vertical one, chosen
                // separately for each of the three pieces.
                int linearChoice = RandomService.Inst.Master.Next(0, 2);

                if (linearChoice == 0)
                {
                    returnVal.Add(Color.HorzBomb);
                }
                else
                {
                    returnVal.Add(Color.VertBomb);
                }
            }
        }
        return returnVal;
    }
    #endregion

    #region BaseUIDialogView

    /// <summary>
    /// data[0] must be the zero-based board index and data[1] a Context, both unboxed without
    /// checks. Example: index 4 shows level number 5.
    /// </summary>
    public override void Construct(params object[] data)
    {
        HugoPlayerModel player = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();

        int boardIndex = (int)data[0];
        string guid  = GlobalGameDataManager.M3GlobalData.FindPlayableBoardGuid( boardIndex );
        Match3GlobalModel.BoardInfo boardInfo = GlobalGameDataManager.M3GlobalData.FindBoardInfo(guid);
        // A missing board info falls back to the "m3bzone01" bundle. Missing info or an empty name
        // also falls back to the "Demo_Amber" key.
        string bundle = boardInfo == null ? "m3bzone01" : boardInfo.Bundle;

        if (boardInfo == null)
        {
            _boardKey = "Demo_Amber";
        }
        else if (boardInfo.Name == string.Empty)
        {
            _boardKey = "Demo_Amber";
        }
        else
        {
            _boardKey = boardInfo.Name;
        }
        // Uses the looked-up guid even when no board info was found for it.
        _levelCompleted = player.CompletedBoards.ContainsKey( guid );
        _context = (Context)data[1];

        AssetManager.LoadBundle(bundle);
        _boardModel = AssetManager.LoadJson<BoardModel>(bundle, _boardKey);
        closeButton.onClick.AddListener(OnCloseButtonClicked);
        playButton.onClick.AddListener(OnPlayButtonClicked);

        TextMeshProUGUI text = playButton.GetComponentInChildren<TextMeshProUGUI>();
		if ( _context == Context.Meta)
		{
			MoveContainer.transform.localScale = Vector3.one;
			RectTransform rectTransform = MoveContainer.GetComponent<RectTransform>();
			if (rectTransform != null)
			{
				rectTransform.anchoredPosition = Vector2.zero;
			}
		}
		else if(_context == Context.Match3)
		{
			MoveContainer.transform.localScale = ContainerScale;
			RectTransform rectTransform = MoveContainer.GetComponent<RectTransform>();
			if (rectTransform != null)
			{
				rectTransform.anchoredPosition = new Vector2(ContainerXOffset, 0);
			}
		}
        

        // All six goal views are hidden first, and then only the set matching the goal count is
        // shown. A count of zero or more than three leaves every goal hidden.
        Goal1a.gameObject.SetActive(false);
        Goal2a.gameObject.SetActive(false);
        Goal2b.gameObject.SetActive(false);
        Goal3a.gameObject.SetActive(false);
        Goal3b.gameObject.SetActive(false);
        Goal3c.gameObject.SetActive(false);

        if (_boardModel != null)
        {
            if( _boardModel.Goals.Count == 1 )
            {
                Goal1a.gameObject.SetActive(true);
                Goal1a.Initialize(_boardModel.Goals[0]);
            }
            if( _boardModel.Goals.Count == 2 )
            {
                Goal2a.gameObject.SetActive(true);
                Goal2b.gameObject.SetActive(true);
                Goal2a.Initialize(_boardModel.Goals[0]);
                Goal2b.Initialize(_boardModel.Goals[1]);

            }
            if( _boardModel.Goals.Count == 3 )
            {
                Goal3a.gameObject.SetActive(true);
                Goal3b.gameObject.SetActive(true);
                Goal3c.gameObject.SetActive(true);
                Goal3a.Initialize(_boardModel.Goals[0]);
                Goal3b.Initialize(_boardModel.Goals[1]);
                Goal3c.Initialize(_boardModel.Goals[2]);
            }
        }

        // These three arrays are parallel by index: entry i of each belongs to the same powerup,
        // so their orders must match.
        InventoryItemType[] types = { InventoryItemType.Rainbow_Boost, InventoryItemType.Radial_Boost, InventoryItemType.Linear_Boost };
        HugoStoreManager.Context[] contexts = { HugoStoreManager.Context.Rainbows, HugoStoreManager.Context.Radials, HugoStoreManager.Context.Linears };
        LevelEntryPowerupView[] levelPowerups = { rainbowPowerup, radialPowerup, linearPowerup };

        for (int i = 0; i < levelPowerups.Length; ++i)
        {
            // Unlike ConsumeSelectedPowerupsAndReturnGameplayList, this loop does not skip null
            // powerup views.
            levelPowerups[i].Initialize(player, contexts[i], types[i]);
        }

        // The store entry is optional and takes no item type, only the Bundles store context.
        if (storePowerup != null)
        {
            storePowerup.Initialize(player, HugoStoreManager.Context.Bundles);
        }

        if (LevelNumber != null)
            LevelNumber.text = (boardIndex + 1).ToString();

        // Advances the same FTUE step that a Meta-context play click advances again.
        GlobalGameDataManager.PlayNextStepFTUEDialog(TasksFTUEStep);
    }

    /// <summary>
    /// Shuts down every powerup view and removes the listeners that Construct added, so
    /// constructing the dialog again does not register them twice.
    /// </summary>
    protected override void InternalCloseDialog()
    {
        LevelEntryPowerupView[] levelPowerups = { rainbowPowerup, radialPowerup, linearPowerup };

        for (int i = 0; i < levelPowerups.Length; ++i)
        {
            levelPowerups[i].Shutdown();
        }

        if (storePowerup != null)
        {
            storePowerup.Shutdown();
        }

        closeButton.onClick.RemoveListener(OnCloseButtonClicked);
        playButton.onClick.RemoveListener(OnPlayButtonClicked);
    }

    protected override void InternalShowDialog()
    {
        // Re-enables the play button that OnPlayButtonClicked disables on a click that has lives.
        playButton.interactable = true;
    }

    #endregion

    #region Private
    /// <summary>
    /// In Meta context this only plays the close sound and closes the dialog. In Match3 context it
    /// also plays the finale outro and fires the match exit event through DialogClosed once the
    /// dialog is closed.
    /// </summary>
    public void OnCloseButtonClicked()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

		if (_context == Context.Match3)
		{
			M3FinaleHugo m3finalDialog = UIDialogManager.GetLoadedDialog<M3FinaleHugo>("M3FinaleHugo");
            if (m3finalDialog != null)
            {
                m3finalDialog.PlayOutro();
            }

			OnDialogClosed += DialogClosed;
		}

		UIDialogManager.CloseDialog(DialogKey);
    }

	/// <summary>
	/// Unsubscribes itself before firing the exit event, so the event fires only once per close.
	/// </summary>
	private void DialogClosed ()
	{
		if (_context == Context.Match3)
		{
			OnDialogClosed -= DialogClosed;            
			Match3Player.FireOnExitEvent();
		}
	}
    #endregion
}
