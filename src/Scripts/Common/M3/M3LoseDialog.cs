/*
 * Shows the lose screen for a match-three board. Construct reads the HUD state and a store offer
 * id, fills the goal views, labels the failure as time or moves and prices the continue offer.
 * While the dialog is shown it listens for finished purchases. Buying the offer closes it, and
 * once closing completes the purchased moves go to the running match. Closing without buying ends
 * the game and then either reopens level entry or fires the exit event.
 */
using Quavinix;
using Quavinix.MatchThreeGame;
using TMPro;
using UnityEngine;
using static GlobalGameDataManager;

public class M3LoseDialog : OverlayUIDialog
{
	public AudioClip loseAudio;
	public TextMeshProUGUI OutOfText;
	public TextMeshProUGUI AddMovesText;
	public TextMeshProUGUI CoinsText;

	public LoseGoalView Goal1;
	public LoseGoalView Goal2;
	public LoseGoalView Goal3;

	private LoseGoalView[] _goals;
	private StoreProductModel _continueProduct;
	private int _moveAmount;
	private BoardModel _boardModel;

	private int _levelIndex = -1;

	public override void Construct(params object[] data)
	{
		_goals = new LoseGoalView[]
		{
			Goal1,
			Goal2,
			Goal3,
		};

		// data[0] must be the HUD state and data[1] the offer id. If no product matches the id,
		// the cost and moves texts keep their current values and the purchase button does nothing.
		var hudState = data[0] as HudState;
		_boardModel = hudState.Model;
		var offerId = data[1] as string;

		int i = 0;
		// Only three views exist. i carries over so the second loop hides the unused ones; for
		// example, two goals leave Goal3 hidden.
		for (; i < _boardModel.Goals.Count; i++)
		{
			_goals[i].gameObject.SetActive(true);
			_goals[i].Initialize(_boardModel.Goals[i], (int) hudState.GoalAmounts[i]);
		}

		for (; i < _goals.Length; i++)
		{
			_goals[i].gameObject.SetActive(false);
		}

		OutOfText.text = _boardModel.UsesTimer ? "Out of Time" : "Out of Moves";

		_continueProduct = BaseManager<StoreManager>.Instance.GetProductFromId(offerId);
		if (_continueProduct != null)
		{
			CoinsText.text = _continueProduct.Cost.ToString();
			AddMovesText.text = "+" + _continueProduct.Items[0].Amount.ToString();
		}

		_levelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(_boardModel.GUID);

		AudioController.Instance.PlayOneShotOnGlobalAudio(loseAudio, false);

		// Opens the shared finale dialog; the win dialog opens the same one with true and its star
		// count.
		UIDialogManager.ShowDialog("M3FinaleHugo", false, 0);
	}

	protected override void InternalShowDialog()
	{
		HugoStoreManager.OnAnyPurchaseFinalized += OnAnyPurchaseFinalized;
	}

	protected override void InternalCloseDialog()
	{
		HugoStoreManager.OnAnyPurchaseFinalized -= OnAnyPurchaseFinalized;
	}

	public void _onCloseClicked()
	{
		UIDialogManager.CloseDialog(DialogKey);

		Match3Player.Instance.OnGameOver();

		// An index of -1, or one past the playable boards, skips level entry and exits the match
		// instead.
		if (_levelIndex != -1 && _levelIndex < M3GlobalData.PlayableBoards.Count)
		{
			Updater.ExecuteDelayed(ShowLevelEntryDialog, 3);
			var finale = UIDialogManager.GetLoadedDialog<M3FinaleHugo>("M3FinaleHugo");
			if (finale != null)
			{
				finale.LifeLost();
			}
		}
		else
		{
			UIDialogManager.CloseDialog("M3FinaleHugo");
			Match3Player.FireOnExitEvent();
		}
	}

	public void _onPurchaseContinue()
	{
		if (_continueProduct != null && PlayerDataManager.Instance != null)
		{
			var playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();

			// With too few coins the player is sent to the coin store. A real purchase reports
			// back through OnAnyPurchaseFinalized.
			if (playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Coins) <
				(ulong) _continueProduct.Cost)
			{
				HugoStoreManager.Show(HugoStoreManager.Context.Coins, "lose_dialog");
			}
			else
			{
				StoreManager.RequestPurchase(_continueProduct.ProductId, "lose_dialog", true);
			}
		}
	}

	private void OnAnyPurchaseFinalized(StoreProductModel argProduct,
		HugoStoreManager.StorePurchasedFinalizedResult argResult)
	{
		// Reacts only to a successful purchase of this dialog's own offer, compared by reference.
		if (argResult == HugoStoreManager.StorePurchasedFinalizedResult.SUCCESS
		    && argProduct == _continueProduct)
		{
			UIDialogManager.CloseDialog(DialogKey);
			var finale = UIDialogManager.GetLoadedDialog<M3FinaleHugo>("M3FinaleHugo");
			if (finale != null)
			{
				finale.ExtraMovesPurchased();

				_moveAmount = argProduct.Items[0].Amount;
				// The moves are applied only after the dialog has finished closing. The handler
				// unsubscribes itself, so it runs once per purchase.
				OnDialogClosed += OnResumeMatch3;
			}
		}
	}

	private void OnResumeMatch3()
	{
		OnDialogClosed -= OnResumeMatch3;

		Match3Player.Instance.State.OnExtraMovesPurchased(_moveAmount);
	}

	private void ShowLevelEntryDialog()
	{
		UIDialogManager.ShowDialog("LevelEntryDialog", _levelIndex, LevelEntryDialogView.Context.Match3);
	}
}
