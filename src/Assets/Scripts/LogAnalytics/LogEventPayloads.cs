/*
 * Defines analytics events as plain objects: each class names a destination table and flattens its
 * public fields into a key/value dictionary for the event stream. The base class stamps each event
 * with a time-zone field, the UTC creation time, the player ID and a platform string. Each
 * subclass starts from the base dictionary and appends its own keys. Callers build a payload, set
 * its fields and hand it on as an IGenericEventStreamDeliverable.
 */
using System;
using System.Collections.Generic;

namespace Quavinix
{
	public class LogEventPayload : IGenericEventStreamDeliverable
	{
		/// <summary>
		/// tz stays 0 unless a caller sets it; ts is captured when the object is constructed, not
		/// when the event is sent.
		/// </summary>
		public int tz = 0;
		public DateTime ts = DateTime.UtcNow;
		public string uid = string.Empty;
		public string platform = string.Empty;

		/// <summary>
		/// The player ID is read once at construction, so the payload keeps whatever ID the model
		/// held then; "Undefined" is used only when no manager instance exists.
		/// </summary>
		public LogEventPayload ()
		{
			// Check for the existance of the PlayerDataManagerInstance before accessing the uid field.
			this.uid = (BaseManager<PlayerDataManager>.Instance == null ? "Undefined" : PlayerDataManager.PlayerModel.PlayerID);
			this.platform = HugoAnalyticsHelper.GetPlatformStringForAnalytics ();
		}

		public virtual string GetEventTableName (){
			return "generic";
		}

		/// <summary>
		/// Returns a new dictionary on each call. Subclasses Add to it, and Dictionary.Add throws
		/// ArgumentException on a repeated key, so no subclass may reuse tz, ts, uid or platform.
		/// </summary>
		public virtual Dictionary<string,object> GetEventData()
		{
			Dictionary<string,object> data = new Dictionary<string,object>
			{
				{"tz", tz},
				{"ts", ts},
				{"uid", uid},
				{"platform", platform}
			};

			return data;
		}
	}

	/// <summary>
	/// Install event, table "install", adding app version, device and language fields.
	/// </summary>
	public class InstallEventPayload : LogEventPayload 
	{
		public string platform;
		public string appVersion;
		public string deviceIp;
		public string deviceId;
		public string deviceModel;
		public string deviceOs;
		public string language;

		public InstallEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "install";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("appVersion", appVersion);
			data.Add("deviceIp", deviceIp);
			data.Add("deviceId", deviceId);
			data.Add("deviceModel", deviceModel);
			data.Add("deviceOs", deviceOs);
			data.Add("language", language);

			return data;
		}
	}

	/// <summary>
	/// Daily reward grant, table "bonus": a two-level name, the item and its quantity.
	/// </summary>
	public class DailyBonusEventPayload : LogEventPayload 
	{
		public string nameMajor;
		public string nameMinor;
		public string item;
		public int quantity;

		public DailyBonusEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "bonus";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("nameMajor", nameMajor);
			data.Add("nameMinor", nameMinor);
			data.Add("item", item);
			data.Add("quantity", quantity);

			return data;
		}
	}

	/// <summary>
	/// Session snapshot, table "session": device fields plus zone, progress, free and paid coins,
	/// lives and an offline flag. String fields start empty, so they reach the dictionary as empty
	/// rather than null unless a caller assigns null.
	/// </summary>
	public class SessionEventPayload : LogEventPayload 
	{
		public string appVersion = string.Empty;
		public string deviceIp = string.Empty;
		public string deviceId = string.Empty;
		public string deviceModel = string.Empty;
		public string deviceOs = string.Empty;
		public string country = string.Empty;
		public int zone;
		public int completedLevels;
		public int freeCoins;
		public int paidCoins;
		public int lives;
		public bool offline;

		public SessionEventPayload()
        {
		}

		public override string GetEventTableName()
		{
			return "session";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("appVersion", appVersion);
			data.Add("deviceIp", deviceIp);
			data.Add("deviceId", deviceId);
			data.Add("deviceModel", deviceModel);
			data.Add("deviceOs", deviceOs);
			data.Add("country", country);
			data.Add("zone", zone);
			data.Add("completedLevels", completedLevels);
			data.Add("freeCoins", freeCoins);
			data.Add("paidCoins", paidCoins);
			data.Add("lives", lives);
			data.Add("offline", offline);

			return data;
		}
	}

	/// <summary>
	/// Level start, table "levelStart": lives, level position, board ID, progress, replay flag and
	/// which of the three boosts were chosen.
	/// </summary>
	public class LevelStartEventPayload : LogEventPayload 
	{
		public int lives;
		public int linearLevel;
		public string boardGuid;
		public int completedLevels;
		public bool replay;
		public bool boostRainbow;
		public bool boostRadial;
		public bool boostLinear;

		public LevelStartEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "levelStart";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("lives", lives);
			data.Add("linearLevel", linearLevel);
			data.Add("boardGuid", boardGuid);
			data.Add("completedLevels", completedLevels);
			data.Add("replay", replay);
			data.Add("boostRainbow", boostRainbow);
			data.Add("boostRadial", boostRadial);
			data.Add("boostLinear", boostLinear);

			return data;
		}
	}

	/// <summary>
	/// Level end, table "levelEnd": the start fields plus outcome, score, stars, boost counts and
	/// move usage. coins is a ulong, so consumers see an unsigned 64-bit value where the other
	/// numbers are int.
	/// </summary>
	public class LevelEndEventPayload : LogEventPayload 
	{
		public int lives;
		public int linearLevel;
		public string boardGuid;
		public int completedLevels;
		public ulong coins;
		public bool replay;
		public bool aborted;
		public int score;
		public int stars;
		public int boostSlingshot;
		public int boostShuffle;
		public bool timed;
		public bool win;

		public int movesUsed;	
		public int movesAvailable;
		public int extraMoves;

		public LevelEndEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "levelEnd";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("lives", lives);
			data.Add("linearLevel", linearLevel);
			data.Add("boardGuid", boardGuid);
			data.Add("completedLevels", completedLevels);
			data.Add("coins", coins);
			data.Add("replay", replay);
			data.Add("aborted", aborted);
			data.Add("score", score);
			data.Add("stars", stars);
			data.Add("boostSlingshot", boostSlingshot);
			data.Add("boostShuffle", boostShuffle);
			data.Add("timed", timed);
			data.Add("win", win);
			data.Add("movesUsed", movesUsed);
			data.Add("movesAvailable", movesAvailable);
			data.Add("extraMoves", extraMoves);

			return data;
		}
	}

	/// <summary>
	/// Task start, table "taskStart": where the task sits (zone, task, subtask) and the player's
	/// lives, progress and remaining currency.
	/// </summary>
	public class TaskStartEventPayload : LogEventPayload 
	{
		public int zone;
		public int task;
		public int subTask;
		public int lives;
		public int completedLevels;
		public int completedTasks;
		public int currencyRemaining;

		public TaskStartEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "taskStart";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("zone", zone);
			data.Add("task", task);
			data.Add("subTask", subTask);
			data.Add("lives", lives);
			data.Add("completedLevels", completedLevels);
			data.Add("completedTasks", completedTasks);
			data.Add("currencyRemaining", currencyRemaining);

			return data;
		}
	}

	/// <summary>
	/// Written to "taskComplete" with exactly the fields of TaskStartEventPayload, so start and end
	/// rows line up column for column.
	/// </summary>
	public class TaskEndEventPayload : LogEventPayload 
	{
		public int zone;
		public int task;
		public int subTask;
		public int lives;
		public int completedLevels;
		public int completedTasks;
		public int currencyRemaining;

		public TaskEndEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "taskComplete";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("zone", zone);
			data.Add("task", task);
			data.Add("subTask", subTask);
			data.Add("lives", lives);
			data.Add("completedLevels", completedLevels);
			data.Add("completedTasks", completedTasks);
			data.Add("currencyRemaining", currencyRemaining);

			return data;
		}
	}

	/// <summary>
	/// Task dialog open, table "taskDialogOpen": counts of active and completed tasks, completed
	/// levels and remaining currency.
	/// </summary>
	public class TaskDialogOpenEventPayload : LogEventPayload 
	{
		public int activeTasks;
		public int completedLevels;
		public int completedTasks;
		public int currencyRemaining;

		public TaskDialogOpenEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "taskDialogOpen";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("activeTasks", activeTasks);
			data.Add("completedLevels", completedLevels);
			data.Add("completedTasks", completedTasks);
			data.Add("currencyRemaining", currencyRemaining);

			return data;
		}
	}

	/// <summary>
	/// Counterpart of TaskDialogOpenEventPayload with identical fields, written to
	/// "taskDialogClose".
	/// </summary>
	public class TaskDialogCloseEventPayload : LogEventPayload 
	{
		public int activeTasks;
		public int completedLevels;
		public int completedTasks;
		public int currencyRemaining;

		public TaskDialogCloseEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "taskDialogClose";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("activeTasks", activeTasks);
			data.Add("completedLevels", completedLevels);
			data.Add("completedTasks", completedTasks);
			data.Add("currencyRemaining", currencyRemaining);

			return data;
		}
	}

	/// <summary>
	/// Redeem event, table "redeem": package and trigger, placement context, coin split, lives,
	/// balance and board position. boardGuid has no default, unlike the other string fields here.
	/// </summary>
	public class RedeemEventPayload : LogEventPayload 
	{
		public string package = string.Empty;
		public string trigger = string.Empty;
		public int zone;
		public int task;
		public int level;
		public int completedLevels;
		public int freeCoins;
		public int paidCoins;
		public int lives;
		public int balance;
		public int linearLevel;
		public string boardGuid;

		public RedeemEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "redeem";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("zone", zone);
			data.Add("task", task);
			data.Add("level", level);
			data.Add("completedLevels", completedLevels);
			data.Add("freeCoins", freeCoins);
			data.Add("paidCoins", paidCoins);
			data.Add("package", package);
			data.Add("lives", lives);
			data.Add("balance", balance);
			data.Add("trigger", trigger);
			data.Add("linearLevel", linearLevel);
			data.Add("boardGuid", boardGuid);

			return data;
		}
	}

	/// <summary>
	/// Gift event, table "gift": recipient, action, item and quantity, with string fields starting
	/// empty.
	/// </summary>
	public class GiftEventPayload : LogEventPayload 
	{
		public string recipient = string.Empty;
		public string action = string.Empty;
		public string item = string.Empty;
		public int quantity;

		public GiftEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "gift";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("recipient", recipient);
			data.Add("action", action);
			data.Add("item", item);
			data.Add("quantity", quantity);

			return data;
		}
	}

	/// <summary>
	/// Offer event, table "offer": placement context plus the item, quantity, purchase and redeem
	/// flags and an asset ID.
	/// </summary>
	public class OfferEventPayload : LogEventPayload 
	{
		public int zone;
		public int task;
		public int level;
		public int completedLevels;
		public string item = string.Empty;
		public int quantity;
		public bool purchase;
		public bool redeem;
		public string assetId = string.Empty;

		public OfferEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "offer";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("zone", zone);
			data.Add("task", task);
			data.Add("level", level);
			data.Add("completedLevels", completedLevels);
			data.Add("item", item);
			data.Add("quantity", quantity);
			data.Add("purchase", purchase);
			data.Add("redeem", redeem);
			data.Add("assetId", assetId);

			return data;
		}
	}

	/// <summary>
	/// Purchase event, table "purchase": the RedeemEventPayload fields plus a float price.
	/// </summary>
	public class PurchaseEventPayload : LogEventPayload 
	{
		public int zone;
		public int task;
		public int level;
		public int completedLevels;
		public int freeCoins;
		public int paidCoins;
		public string package = string.Empty;
		public float price;
		public int lives;
		public int balance;
		public string trigger = string.Empty;
		public int linearLevel;
		public string boardGuid;

		public PurchaseEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "purchase";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("zone", zone);
			data.Add("task", task);
			data.Add("level", level);
			data.Add("completedLevels", completedLevels);
			data.Add("freeCoins", freeCoins);
			data.Add("paidCoins", paidCoins);
			data.Add("price", price);
			data.Add("package", package);
			data.Add("lives", lives);
			data.Add("balance", balance);
			data.Add("trigger", trigger);
			data.Add("linearLevel", linearLevel);
			data.Add("boardGuid", boardGuid);

			return data;
		}
	}

	/// <summary>
	/// Social profile event, table "facebook". numFriends is written under the key num_friends, the
	/// only field in this class whose key differs from its name.
	/// </summary>
	public class FacebookEventPayload : LogEventPayload 
	{
		public string fbid;
		public string first_name;
		public string last_name;
		public string gender;
		public string email;
		public int numFriends;
		public string trigger;

		public FacebookEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "facebook";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("fbid", fbid);
			data.Add("first_name", first_name);
			data.Add("last_name", last_name);
			data.Add("gender", gender);
			data.Add("email", email);
			data.Add("num_friends", numFriends);
			data.Add("trigger", trigger);

			return data;
		}
	}

	/// <summary>
	/// Catch-all event, table "misc": a two-level name and one name/value pair, all strings
	/// starting empty.
	/// </summary>
	public class MiscEventPayload : LogEventPayload 
	{
		public string nameMajor = string.Empty;
		public string nameMinor = string.Empty;
		public string payloadName = string.Empty;
		public string payloadValue = string.Empty;

		public MiscEventPayload()
		{
		}

		public override string GetEventTableName()
		{
			return "misc";
		}

		public override Dictionary<string, object> GetEventData()
		{
			Dictionary<string, object> data = base.GetEventData();
			data.Add("nameMajor", nameMajor);
			data.Add("nameMinor", nameMinor);
			data.Add("payloadName", payloadName);
			data.Add("payloadValue", payloadValue);

			return data;
		}
	}
}
