/*
 * Lists every playable board as a ReplayLevelChunk and scrolls toward the player's current board.
 * Construct instantiates one chunk per board and finds the current board's index. Each show
 * initializes the chunks by position from the same board list. Closing destroys the chunks, so
 * Construct must run again before a later show has any chunks.
 */
using System.Collections.Generic;
using Quavinix;
using UnityEngine;
using UnityEngine.UI;

public class ReplayDialog : OverlayUIDialog
{
	public GameObject LevelChunkPrefab;
	public GameObject LevelContainer;
	public ScrollRect LevelScrollRect;

	private int _activeLevelIndex = 0;

	List<ReplayLevelChunk> _levelChunks = new List<ReplayLevelChunk>();

	public override void Construct()
	{
		foreach (string levelEntry in GlobalGameDataManager.M3GlobalData.PlayableBoards)
		{
			GameObject chunkObject = Instantiate(LevelChunkPrefab, LevelContainer.transform);
			ReplayLevelChunk chunk = chunkObject.GetComponent<ReplayLevelChunk>();

			_levelChunks.Add(chunk);
		}

		var playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
		_activeLevelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex(playerModel.CurrentActiveBoardGUID);
	}

	protected override void InternalShowDialog()
	{
		for (int i = 0; i < _levelChunks.Count; i++)
		{
			// Chunk i matches PlayableBoards[i] because Construct created the chunks in the same
			// order.
			_levelChunks[i].Initialize(GlobalGameDataManager.M3GlobalData.PlayableBoards[i]);
		}

		// Boards are grouped in fours. For example, active index 13 with 40 boards gives
		// levelGroup 3-1=2 and totalGroups 10-3=7, so the position is 1-2/7, about 0.71, where 1
		// is the top.
		int levelGroup = Mathf.FloorToInt(_activeLevelIndex / 4f) - 1;
		int totalGroups = Mathf.CeilToInt(_levelChunks.Count / 4f) - 3;

		// Forces a layout pass so the content size includes the freshly initialized chunks before
		// the normalized scroll position is set.
		Canvas.ForceUpdateCanvases();

		LevelScrollRect.verticalNormalizedPosition = 1 - (((float) levelGroup) / totalGroups);
	}

	protected override void InternalCloseDialog()
	{
		foreach(ReplayLevelChunk chunk in _levelChunks)
		{
			Destroy(chunk.gameObject);
		}

		_levelChunks.Clear();
	}

	public void OnClosePressed()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
		UIDialogManager.CloseDialog(DialogKey);
	}
}
