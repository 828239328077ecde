/*
 * Wraps Unity Ads rewarded video: it starts the ad service, loads watch-to-earn limits from a JSON
 * asset, decides whether an ad may show, and passes the show result to one pending callback.
 * LoadData must run before CanShowAd or the getters, because _adModel stays null until then.
 */
using UnityEngine;
using System;
using UnityEngine.Advertisements;

namespace Quavinix
{
	public class AdsManager : BaseManager <AdsManager>
	{
		private static string APP_ID = "YOUR_UNITY_ADS_GAME_ID";
		public enum WatchResult
		{
			Watched,
			Skipped,
			Failed
		}

		/// <summary>
		/// Only one pending callback is held, so a second ShowAd before the first finishes replaces
		/// it.
		/// </summary>
		private Action<WatchResult> _onComplete;
		private WatchToEarnModel _adModel;


        protected override void CustomDispose()
        {
        }

		public static void Initialize()
		{
			Advertisement.Initialize(APP_ID, true);
		}

		public void LoadData()
		{
			_adModel = new WatchToEarnModel();
			// When the asset is absent, the default model keeps zeros, so ViewableAdCount 0 blocks
			// ads for any nonnegative count.
			if(AssetManager.DoesBundleContainAsset("commondata", "WatchToEarnData"))
			{
				_adModel = AssetManager.LoadJson<WatchToEarnModel>("commondata", "WatchToEarnData");
			}
		}

		public bool CanShowAd(int viewedAdsCount, DateTime lastAdTimestamp)
		{
			// An ad needs all three checks to pass: the ad is ready, the count is under the limit
			// (-1 means no limit), and more than AdResetInterval seconds have passed; with 60 and
			// a last ad 30 seconds ago, this returns false.
			return (Advertisement.IsReady() && 
			        (_adModel.ViewableAdCount ==-1 || viewedAdsCount < _adModel.ViewableAdCount) && 
			        (DateTime.Now - lastAdTimestamp).TotalSeconds > _adModel.AdResetInterval);
		}

		public void ShowAd (Action<WatchResult> callback = null)
		{
			this._onComplete = callback;
			ShowOptions options = new ShowOptions ();
			options.resultCallback = OnShowAdComplete;
			Advertisement.Show ("rewardedVideo", options);
		}

		public int GetViewableAdCount()
		{
			return _adModel.ViewableAdCount;
		}

		public ulong GetAdWatchReward()
		{
			return _adModel.AdWatchReward;
		}

		private void OnShowAdComplete(ShowResult result)
		{
			if(_onComplete != null)
			{
				switch (result) 
				{
				case ShowResult.Finished:
					Log.Show(Log.ADS_CHANNEL, "Unity Ad shown");
					_onComplete(WatchResult.Watched);
					break;
				
				case ShowResult.Skipped:
					Log.Show(Log.ADS_CHANNEL, "Unity Ad skipped");
					_onComplete(WatchResult.Skipped);	
					break;

				case ShowResult.Failed:
					Log.Show(Log.ADS_CHANNEL, "Unity Ad failed to show");
					_onComplete(WatchResult.Failed);
					break;
				}
				// The callback is cleared after it runs, so a later result cannot call it again.
				_onComplete = null;
			}


		}
	}

	/// <summary>
	/// Watch to earn data model.
	/// </summary>
	public class WatchToEarnModel
	{
		public int ViewableAdCount;
		public int AdResetInterval;
		public ulong AdWatchReward;
	}
}
