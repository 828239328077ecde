using System.Collections.Generic;
using UnityEngine;
using Quavinix;

/// <summary>
/// Sends one-shot funnel analytics events. A name goes out only if it is in neither the player's
/// FunnelAnalyticsSeen nor the static per-session set, so it is sent at most once per player and
/// once per app run. Both funnels share those two sets, so a purchase name equal to a main-funnel
/// name would be suppressed.
/// </summary>
public class FunnelAnalyticsManager : MonoBehaviour 
{
	//
	// Funnel Analytics HT
	//
	
	// We'll need a list of events we've sent this run...
	private static Dictionary<string, bool> funnelEventsSentThisSession = new Dictionary<string, bool>();
	
	// Here's where we're going to keep track of all our
	// timed funnel events.  Call RegisterStartTimestampForTimedFunnelEvent
	// to start the clock on a timed event.  Just remember, if you call it
	// twice without a FinalizeTimedFunnelEvent, the first call will be lost.
	private static Dictionary<string, float>
		timedFunnelEventStartTimestamps = new Dictionary<string, float>();

	/// <summary>
	/// Time.time is seconds since the game started. Calling this again overwrites the earlier
	/// start, so only the latest start counts.
	/// </summary>
	public static void RegisterStartTimestampForTimedFunnelEvent(string funnelEventName)
	{
		// If we don't have an entry for this start timestamp, create one.
		if (!timedFunnelEventStartTimestamps.ContainsKey(funnelEventName))
			timedFunnelEventStartTimestamps.Add(funnelEventName, 0);

		// Start (or rather, restart) the timer on this event.
		timedFunnelEventStartTimestamps[funnelEventName] = Time.time;
	}

	// If you have an event which you've logged a start-timestamp for
	// (see RegisterStartTimestampForTimedFunnelEvent), this call will
	// return the time at which the timer was started.
	public static float GetTimestampForTimedFunnelEvent(string funnelEventName)
	{
		// Assume the worst...
		float startTimestamp = -1.0f;

		// Is there a timestamp, perchance?  Woohoo!
		if (timedFunnelEventStartTimestamps.ContainsKey(funnelEventName))
			startTimestamp = timedFunnelEventStartTimestamps[funnelEventName];

		// -1 means no start was registered. A real start is never negative because Time.time
		// begins at zero.
		return startTimestamp;
	}

	// If you have an event which you've logged a start-timestamp for
	// (see RegisterStartTimestampForTimedFunnelEvent), this call will
	// use that timestamp to calculate the length of time the thing happened,
	// and log it as a funnel event.
	public static void FinalizeTimedFunnelEvent(string funnelEventName)
	{
		// Stays -1 when no start was registered, which sends control to the error branch instead
		// of firing.
		float timeElapsed = -1.0f;

		// Is there a timestamp, perchance?  Woohoo!
		if (timedFunnelEventStartTimestamps.ContainsKey(funnelEventName))
			timeElapsed = Time.time - timedFunnelEventStartTimestamps[funnelEventName];

		if (timeElapsed >= 0.0f)
		{
			// Example: started at 12.5 and finalized at 20.0 sends "7.5" under time_elapsed. The
			// start entry is kept, but the once-only check drops a repeat finalize.
			FireFunnelEvent(funnelEventName, FUNNEL_PAYLOAD_NAME_TIME_ELAPSED, timeElapsed.ToString());
		}
		else
		{
			Debug.LogError("Negative time elapsed for funnel event!");
		}
	}
	
	public static void FireFunnelEvent(string funnelEventName)
	{
		// Sends with an empty payload name and value.
		FireFunnelEvent(funnelEventName, string.Empty, string.Empty);
	}

	public static void FireFunnelEvent(string funnelEventName, string payloadName, string payloadValue)
	{
		HugoPlayerModel argHugoPlayer = GetPlayerModelSafe();

		FireFunnelEvent(argHugoPlayer, funnelEventName, payloadName, payloadValue);
	}

	public static void FireFunnelEvent(HugoPlayerModel argHugoPlayer, string funnelEventName, string payloadName, string payloadValue)
	{
		// A missing player only logs, and only outside the utility application. The event is not
		// kept for a later retry.
		if(argHugoPlayer == null)
		{
			if(!QuavinixApp.Instance.IsUtilityApplication)
				Debug.LogError("[Analytics] Tried to log Funnel events on a null / non-existing player");
		}
		else
		{
			if (null == argHugoPlayer.FunnelAnalyticsSeen)
				Debug.LogError("[Analytics] Player had a null funnel analytics dictionary!");

			if (!argHugoPlayer.FunnelAnalyticsSeen.ContainsKey(funnelEventName)
				&& !funnelEventsSentThisSession.ContainsKey(funnelEventName))
			{
				// Both sets are marked before the event is handed off, so the name counts as sent
				// even if delivery later fails.
				argHugoPlayer.FunnelAnalyticsSeen.Add(funnelEventName, true);
				funnelEventsSentThisSession.Add(funnelEventName, true);

				MiscEventPayload eventData = new MiscEventPayload();

				HugoAnalyticsHelper.PopulateGenericEventData(eventData, argHugoPlayer);

				eventData.nameMajor = FUNNEL_ANALYTICS_MAJOR_NAME;
				eventData.nameMinor = funnelEventName;
				eventData.payloadName = payloadName;
				eventData.payloadValue = payloadValue;

				HugoNetworkManager.LogEvent<MiscEventPayload>(eventData);
			}
		}
	}

	/// <summary>
	/// Same flow as FireFunnelEvent but tagged "funnel_purchase". It uses the same dedupe sets as
	/// the main funnel.
	/// </summary>
	public static void FirePurchaseFunnelEvent(string funnelEventName, string payloadName, string payloadValue)
	{
		HugoPlayerModel argHugoPlayer = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();

		if(argHugoPlayer == null)
		{
			if(!QuavinixApp.Instance.IsUtilityApplication)
				Debug.LogError("[Analytics] Tried to log Purchase Funnel events on a null / non-existing player");
		}
		else
		{
			if (null == argHugoPlayer.FunnelAnalyticsSeen)
				Debug.LogError("[Analytics] Player had a null purchase funnel analytics dictionary!");

			if (!argHugoPlayer.FunnelAnalyticsSeen.ContainsKey(funnelEventName)
				&& !funnelEventsSentThisSession.ContainsKey(funnelEventName))
			{
				argHugoPlayer.FunnelAnalyticsSeen.Add(funnelEventName, true);
				funnelEventsSentThisSession.Add(funnelEventName, true);

				MiscEventPayload eventData = new MiscEventPayload();

				HugoAnalyticsHelper.PopulateGenericEventData(eventData, argHugoPlayer);

				eventData.nameMajor = PURCHASE_FUNNEL_ANALYTICS_MAJOR_NAME;
				eventData.nameMinor = funnelEventName;
				eventData.payloadName = payloadName;
				eventData.payloadValue = payloadValue;

				HugoNetworkManager.LogEvent<MiscEventPayload>(eventData);
			}
		}
	}

	/// <summary>
	/// Returns null when no player data manager exists or it is not a HugoPlayerDataManager.
	/// </summary>
	private static HugoPlayerModel GetPlayerModelSafe()
	{
		HugoPlayerModel playerModel = null;

		HugoPlayerDataManager dataManager = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
		if(dataManager != null)
			playerModel = dataManager.GetPlayerModel();

		return playerModel;
	}

	private const string FUNNEL_ANALYTICS_MAJOR_NAME = "funnel";

	public const string FUNNEL_PAYLOAD_NAME_OBJECT_CLICKED = "object_clicked";
	public const string FUNNEL_PAYLOAD_NAME_TIME_ELAPSED = "time_elapsed";

	public const string FUNNEL_PAYLOAD_VALUE_PLAY_BUTTON = "PLAY";
	public const string FUNNEL_PAYLOAD_VALUE_FB_BUTTON = "FB";

	/// <summary>
	/// The zero-padded numeric prefixes make string order match the listed step order. Keep the
	/// five-digit width when inserting a step between two others.
	/// </summary>
	public const string FUNNEL_EVENT_APP_LOAD = "00100_app_load";
	public const string FUNNEL_EVENT_USER_CREATED = "00200_user_created";
	public const string FUNNEL_EVENT_SESSION_CREATED = "00300_session_created";
	public const string FUNNEL_EVENT_LOAD_META_START = "00400_load_meta_start";
	public const string FUNNEL_EVENT_LOAD_META_FINISH = "00500_load_meta_finish";
	public const string FUNNEL_EVENT_INTRO_CLICK = "00600_intro_click";
	public const string FUNNEL_EVENT_META_INIT = "00700_meta_init";
	public const string FUNNEL_EVENT_INTRO_SEQUENCE_START = "00800_intro_sequence_start";
	public const string FUNNEL_EVENT_INTRO_SEQUENCE_CLICK = "00900_intro_sequence_click";
	public const string FUNNEL_EVENT_INTRO_SEQUENCE_FINISH = "01000_intro_sequence_finish";
	public const string FUNNEL_EVENT_MATCH_LOAD_START = "01100_match_load_start";
	public const string FUNNEL_EVENT_MATCH_LOAD_FINISH = "01200_match_load_finish";
	public const string FUNNEL_EVENT_MATCH_DATA_LOAD_START = "01300_match_data_load_start";
	public const string FUNNEL_EVENT_MATCH_DATA_LOAD_FINISH = "01400_match_data_load_finish";
	public const string FUNNEL_EVENT_MATCH_SWAP = "01500_match_swap";
	public const string FUNNEL_EVENT_MATCH_SUCCESS = "01600_match_success";
	public const string FUNNEL_EVENT_META_UI_ANIM_START = "01700_meta_ui_anim_start";
	public const string FUNNEL_EVENT_META_UI_ANIM_FINISH = "01800_meta_ui_anim_finish";
	public const string FUNNEL_EVENT_TASK_BUTTON_CLICK = "01900_task_button_click";
	public const string FUNNEL_EVENT_TASK_CLICK = "02000_task_click";
	public const string FUNNEL_EVENT_META_PLAY_BUTTON_CLICK = "02100_meta_play_button_click";
	public const string FUNNEL_EVENT_PREGAME_PLAY_CLICK = "02200_pregame_play_click";

	private const string PURCHASE_FUNNEL_ANALYTICS_MAJOR_NAME = "funnel_purchase";

	/// <summary>
	/// Prefixes restart at 00100 here. The full names still differ from the main funnel, which the
	/// shared dedupe sets rely on.
	/// </summary>
	public const string PURCHASE_FUNNEL_EVENT_STORE_OPEN = "00100_store_open";
	public const string PURCHASE_FUNNEL_EVENT_IAP_CLICK = "00200_iap_click";
	public const string PURCHASE_FUNNEL_EVENT_IAP_CONFIRM = "00300_iap_confirm";
	public const string PURCHASE_FUNNEL_EVENT_NATIVE_CONFIRM = "00400_iap_native_confirm";
}
