/*
 * Serializable container for shared game data: lists of dialogs, tutorial entries, bundle
 * contexts, task contexts and local push notifications, plus daily-bonus wait bounds. Each getter
 * scans its list from the start and returns the first entry whose Key matches exactly. On a miss
 * it logs the key and returns null, so callers must handle null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix
{
	[System.Serializable]
	public class CommonDataModel
	{
		[System.Serializable]
		public class BundleContextModel
		{
			public string Key = string.Empty;
			public List<string> BundleNames = new List<string>();
		}

		[System.Serializable]
		public class TaskContextModel
		{
			public string Key = string.Empty;
			public Task Task = new Task("Task", true, 1f);
		}

		/// <summary>
		/// Lower and upper wait bounds for the daily bonus; by default the maximum is twice the
		/// minimum.
		/// </summary>
		public double										DailyBonusMinWaitTimeForReward = 86400d;
		public double										DailyBonusMaxWaitTimeForReward = 172800d;
		public List<UIDialogModel>							DialogModels = new List<UIDialogModel>();
		public List<FTUEModel>								FTUEModels = new List<FTUEModel>();
		public List<BundleContextModel>						BundleContextModels = new List<BundleContextModel>();
		public List<TaskContextModel>						TaskContextModels = new List<TaskContextModel>();
		public List<LocalPushNotificationModel>				PushNotificationsToSchedule = new List<LocalPushNotificationModel>();

		public UIDialogModel GetDialogModel(string dialogKey)
		{
			foreach (UIDialogModel dm in DialogModels)
			{
				// Duplicate keys can exist, but only the first is ever returned.
				if (dm.Key == dialogKey)
				{
					return dm;
				}
			}

			// A miss is logged rather than thrown.
			Log.ShowFormat("CommonDataModel", "Trying to retrieve a dialog that doesn't exist, key:{0}", dialogKey);
			return null;
		}

		public FTUEModel GetFTUEModel(string stepKey)
		{
			foreach (FTUEModel step in FTUEModels)
			{
				if (step.Key == stepKey)
				{
					return step;
				}
			}

			Log.ShowFormat("CommonDataModel", "Trying to retrieve a FTUE dialog model that doesn't exist, key:{0}", stepKey);
			return null;
		}

		public BundleContextModel GetBundleContextModel(string contextKey)
		{
			foreach (BundleContextModel bcm in BundleContextModels)
			{
				if (bcm.Key == contextKey)
				{
					return bcm;
				}
			}

			Log.ShowFormat("CommonDataModel", "Trying to retrieve a bundle context that doesn't exist, key:{0}", contextKey);
			return null;
		}

		public TaskContextModel GetTaskContextModel(string contextKey)
		{
			foreach (TaskContextModel tcm in TaskContextModels)
			{
				if (tcm.Key == contextKey)
				{
					return tcm;
				}
			}

			Log.ShowFormat("CommonDataModel", "Trying to retrieve a task context that doesn't exist, key:{0}", contextKey);
			return null;
		}

	}
}
