/*
 * Holds campaigns keyed by campaign id and answers which campaign owns a touchpoint or an asset
 * bundle, using the network manager's estimated server time to decide whether a campaign window is
 * open. TryToShowDialogForTouchpoint finds the first campaign containing the touchpoint and checks
 * the campaign and touchpoint dates. If the player's tracker allows another view by count and
 * interval, it records the view and opens the dialog. IsBundleExpired reuses the bundle lookup and
 * falls back to the device's UTC clock when no server estimate exists. GenerateDebugCampaign fills
 * the container with one sample campaign and logs it as JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Quavinix;

[System.Serializable]
public class CampaignContainerModel
{
    /// <summary>
    /// Keyed by CampaignId; Dictionary.Add throws on a repeated key, so calling
    /// GenerateDebugCampaign twice on one container throws.
    /// </summary>
    public Dictionary<string, CampaignModel> Campaigns = new Dictionary<string, CampaignModel>();

    public CampaignContainerModel()
    {

    }

    #region PublicMethods
    /// <summary>
    /// Builds a campaign that started a day ago and ends in thirty days, with two active bundles
    /// and one touchpoint that may show three times at least sixty seconds apart. It adds the
    /// campaign under its id and logs the container as indented JSON, with type names only where
    /// the runtime type differs from the declared one.
    /// </summary>
    public void GenerateDebugCampaign()
    {
        CampaignModel newCampaign = new CampaignModel();
        newCampaign.startDate = DateTime.UtcNow - TimeSpan.FromDays(1);
        newCampaign.endDate = DateTime.UtcNow + TimeSpan.FromDays(30);
        newCampaign.CampaignId = "test_easter_campaign";

        newCampaign.ActiveBundles.Add("storesale_easter");
        newCampaign.ActiveBundles.Add("commondialogs_easter");

        CampaignTouchpointModel saleTouchpoint = new CampaignTouchpointModel();
        saleTouchpoint.touchpointId = "meta_entry_with_no_sequence";
        saleTouchpoint.activeDate = DateTime.UtcNow - TimeSpan.FromDays(1);
        saleTouchpoint.dialogIdToOpen = "FlashSaleDialog";
        saleTouchpoint.repeatCount = 3;
        saleTouchpoint.repeatIntervalSeconds = 60f;

        // Touchpoints are keyed by touchpointId, which TryToShowDialogForTouchpoint relies on when
        // it indexes by the requested id.
        newCampaign.Touchpoints.Add(saleTouchpoint.touchpointId, saleTouchpoint);

        this.Campaigns.Add(newCampaign.CampaignId, newCampaign);

        Debug.Log(JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        }));
    }

    public void TryToShowDialogForTouchpoint(string argTouchpointID, BasePlayerModel argPlayerModel)
    {
        CampaignModel activeCampaign = GetCampaignWithTouchpoint(argTouchpointID);
        // Without a server time estimate nothing is shown, so the dialog cannot open until a
        // session has supplied a timestamp.
        if (activeCampaign != null && BaseManager<NetworkManager>.Instance.ServerTimeEstimator.HasAppropriateTimeEstimate())
        {
            CampaignTouchpointModel touchpointModel = activeCampaign.Touchpoints[argTouchpointID];
            DateTime estimatedServerTime = BaseManager<NetworkManager>.Instance.ServerTimeEstimator.GetEstimatedServerTime();

            // All three bounds are strict: at the estimated time the campaign must have started,
            // the touchpoint must be active, and the campaign must not have ended.
            if (activeCampaign.startDate < estimatedServerTime &&
                touchpointModel.activeDate < estimatedServerTime &&
                activeCampaign.endDate > estimatedServerTime)
            {
                // Tracker entries are per campaign and touchpoint, e.g.
                // test_easter_campaign_meta_entry_with_no_sequence, so the same touchpoint id in
                // another campaign is counted separately.
                string trackerKey = String.Format("{0}_{1}", activeCampaign.CampaignId, touchpointModel.touchpointId);
                if (!argPlayerModel.campaignTouchpointTracker.ContainsKey(trackerKey))
                {
                    argPlayerModel.campaignTouchpointTracker.Add(trackerKey, new TouchpointTrackingModel());
                }

                TouchpointTrackingModel trackingData = argPlayerModel.campaignTouchpointTracker[trackerKey];
                // A negative repeatCount removes the view limit; with repeatCount 3, views are
                // allowed while numberOfViews is 0, 1 or 2, and the fourth attempt is refused.
                if (trackingData.numberOfViews < touchpointModel.repeatCount || touchpointModel.repeatCount < 0)
                {
                    // The gap must exceed the interval: with 60 seconds, after a view at 12:00:00
                    // an attempt at exactly 12:01:00 is refused and one at 12:01:01 shows.
                    if ((estimatedServerTime - trackingData.lastViewTimestamp).TotalSeconds > touchpointModel.repeatIntervalSeconds)
                    {
                        // Count and timestamp are updated in place on the entry in the player's
                        // tracker dictionary before the dialog opens.
                        trackingData.numberOfViews += 1;
                        trackingData.lastViewTimestamp = estimatedServerTime;
                        UIDialogManager.ShowDialog(touchpointModel.dialogIdToOpen);
                    }
                }
            }
        }
    }
    #endregion PublicMethods

    /// <summary>
    /// Returns the first campaign in dictionary enumeration order whose Touchpoints contain the id,
    /// or null if none does; campaign dates are not checked here.
    /// </summary>
    public CampaignModel GetCampaignWithTouchpoint(string argTouchpointID)
    {
        CampaignModel campaignWithTouchpoint = null;
        foreach (CampaignModel campaignModel in Campaigns.Values)
        {
            if (campaignModel.Touchpoints.ContainsKey(argTouchpointID))
            {
                campaignWithTouchpoint = campaignModel;
                break;
            }
        }
        return campaignWithTouchpoint;
    }

    /// <summary>
    /// Same scan over ActiveBundles, matching the full bundle id exactly; null when no campaign
    /// lists it.
    /// </summary>
    public CampaignModel GetCampaignForBundle(string argFullBundleId)
    {
        CampaignModel campaignContainingBundleId = null;
        foreach (CampaignModel campaignModel in Campaigns.Values)
        {
            if (campaignModel.ActiveBundles.Contains(argFullBundleId))
            {
                campaignContainingBundleId = campaignModel;
                break;
            }
        }
        return campaignContainingBundleId;
    }

    /// <summary>
    /// A bundle not listed by any campaign is reported as not expired.
    /// </summary>
    public bool IsBundleExpired(string argFullBundleId)
    {
        bool isExpired = false;
        CampaignModel campaignModel = GetCampaignForBundle(argFullBundleId);
        if (campaignModel != null)
        {
            // Falls back to device UTC time when there is no server estimate, whereas the
            // touchpoint check does nothing in that case.
            DateTime estimatedServerTimestamp = DateTime.UtcNow;
            if (BaseManager<NetworkManager>.Instance.ServerTimeEstimator.HasAppropriateTimeEstimate())
            {
                estimatedServerTimestamp = BaseManager<NetworkManager>.Instance.ServerTimeEstimator.GetEstimatedServerTime();
            }

            // Expired means outside the window; a timestamp exactly equal to startDate or endDate
            // counts as not expired.
            isExpired = campaignModel.startDate > estimatedServerTimestamp ||
                        campaignModel.endDate < estimatedServerTimestamp;
        }
        return isExpired;
    }
}
