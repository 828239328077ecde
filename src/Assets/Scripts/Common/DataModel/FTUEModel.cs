/*
 * Serializable data for one first-time tutorial entry: its key, the keys of prerequisite entries,
 * a level requirement, a dialog asset, and per-step settings with board cells given by row and
 * column plus enter and exit sound keys.
 */
using System;

using System.Collections.Generic;
using Newtonsoft.Json;

using UnityEngine;

[System.Serializable]
public class FTUEModel
{
	[System.Serializable]
	public class FTUEDialogStepModel
	{
		public bool HasBlockers;
		public List<FTUECellCoord> Moves = new List<FTUECellCoord>();
		public String OnEnterSFXKey = String.Empty;
		public String OnExitSFXKey = String.Empty;
	}

	[System.Serializable]
	public class FTUECellCoord
	{
		public int Row;
		public int Col;
	}

	public string Key;

	public List<string> FTUEPrerequisites;
	public int LevelRequirement;
	public List<FTUEDialogStepModel> StepsData;
	public FTUEItemModel DialogData;
}
