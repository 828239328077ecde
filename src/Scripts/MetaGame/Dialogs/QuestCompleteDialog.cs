/*
 * Announces a finished quest, then pays out and moves on when the dialog is clicked. Construct
 * takes the completed QuestModel and a zone id, and builds one reward view per entry in Rewards.
 * The click handler advances the active quest, clears the pending one, adds each reward, saves and
 * closes. It then loads the given zone, or plays the next task when the id is empty.
 */
using System.Collections.Generic;
using Quavinix;
using Quavinix.DecoratorMetaGame;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class QuestCompleteDialog : OverlayUIDialog
{
	public GameObject RewardPrefab;

	public Transform RewardsContainer;
	public TextMeshProUGUI QuestText;

	private QuestModel _completedQuest;
	private string _zoneLoadId;

	public override void Construct(params object[] data)
	{
		_completedQuest = data[0] as QuestModel;
		_zoneLoadId = data[1] as string;

		if (QuestText != null)
        {
			QuestText.text = _completedQuest.Description;
		}

        int prize = 1;
        foreach (KeyValuePair<string, int> rewardPair in _completedQuest.Rewards)
        {
	        GameObject rewardGo = Instantiate(RewardPrefab, RewardsContainer);
	        // Views are named Prize1, Prize2 and so on, in the order the Rewards pairs are
	        // enumerated.
	        rewardGo.name = string.Format("Prize{0}", prize);
	        QuestCompleteRewardView rewardView = rewardGo.GetComponent<QuestCompleteRewardView>();

	        rewardView.Init(CommonDialogUtils.GetInventoryItemSprite(rewardPair.Key), rewardPair.Value);

	        prize++;
        }
        
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		HugoPlayerDataManager _playerDataManager =
			BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;

		HugoPlayerModel player = _playerDataManager.GetPlayerModel();
			
		// The quest changes and all reward amounts are applied to the model before the single
		// SaveData, so they are persisted together.
		player.CurrentActiveQuestGUID =
			GlobalGameDataManager.MetaQuestsModel.GetNextQuestGUID(player.CurrentActiveQuestGUID);
		player.PendingCompletedQuestGUID = string.Empty;

		foreach (KeyValuePair<string, int> rewardPair in _completedQuest.Rewards)
		{
			InventoryDataModel.InventoryItemType itemType = InventoryDataModel.KeyFromString(rewardPair.Key);
			// Each reward key is parsed into an inventory item type, and its int amount is cast to
			// ulong.
			player.IncreaseAmount(itemType, (ulong) rewardPair.Value);
		}

		_playerDataManager.SaveData(true);

		UIDialogManager.CloseDialog(DialogKey);

		// Only an exact empty string takes the task branch. A null id, which is what data[1] gives
		// when it is not a string, is not equal to string.Empty and goes to LoadMeta.
		if (_zoneLoadId != string.Empty)
		{
			GlobalGameDataManager.LoadMeta(_zoneLoadId, DecoratorMetaPlayer.Instance.Scene.Key, null);
		}
		else
		{
			BaseManager<TaskManager>.Instance.PlayNextTask();
		}
	}
}
