using System;
using System.Collections.Generic;

/// <summary>
/// Common base of the campaigns a session can carry.
/// </summary>
[System.Serializable]
public class BaseCampaignModel
{
}

/// <summary>
/// A time-limited campaign: the bundles it switches on and the touchpoints where it shows a dialog.
/// </summary>
[System.Serializable]
public class CampaignModel : BaseCampaignModel
{
    public string CampaignId = string.Empty;
    public DateTime startDate;
    public DateTime endDate;
    public List<string> ActiveBundles = new List<string>();
    public Dictionary<string, CampaignTouchpointModel> Touchpoints = new Dictionary<string, CampaignTouchpointModel>();
}

/// <summary>
/// A place in the game where a campaign opens a dialog, how often and how far apart (a negative repeatCount repeats without limit).
/// </summary>
[System.Serializable]
public class CampaignTouchpointModel
{
    public string touchpointId = string.Empty;
    public DateTime activeDate;
    public string dialogIdToOpen = string.Empty;
    public int repeatCount;
    public float repeatIntervalSeconds;
}

/// <summary>
/// What the player has seen of one campaign touchpoint.
/// </summary>
[System.Serializable]
public class TouchpointTrackingModel
{
    public int numberOfViews;
    public DateTime lastViewTimestamp;
}
