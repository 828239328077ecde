/*
 * Routes game log messages to the Unity console by channel, prefixing each message with the
 * channel name in bold and colour using rich-text tags. Channel colours and mute state live in a
 * settings object that the static methods reach through Instance. Initialize resets that object
 * and registers the standard channels. Show and Warning pass through ShouldLog, which applies the
 * include list or, when that list is empty, the working mute list, and they drop messages while no
 * Instance exists. Error, Assertion and Exception skip that filter and still print before the
 * manager exists, using the colours passed in.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityDebug = UnityEngine.Debug;

namespace Quavinix
{
  [Serializable]
  public class Log : BaseManager <Log>
  {
    #region Common Channels
    /// <summary>
    /// Initialize registers all of these except DATA_MANAGER_CHANNEL; for an unregistered channel,
    /// the LogChannelInfo overloads still pass its colours directly.
    /// </summary>
    public static LogChannelInfo AUDIO_CHANNEL = new LogChannelInfo("Audio", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo DATA_MANAGER_CHANNEL = new LogChannelInfo("DataManager", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo STORE_MANAGER_CHANNEL = new LogChannelInfo("StoreManager", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo QUAVINIX_APP_CHANNEL = new LogChannelInfo("QuavinixApp", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo NETWORK_MANAGER_CHANNEL = new LogChannelInfo("NetworkManager", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo REST_TASK_CHANNEL = new LogChannelInfo("RESTTask", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo HUGO_APP_CHANNEL = new LogChannelInfo("HugoApp", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo SESSION_TASK_CHANNEL = new LogChannelInfo("SessionTask", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo PLAYER_DATA_CHANNEL = new LogChannelInfo("PlayerDataManager", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo MATCH3_STATE_CHANNEL = new LogChannelInfo("Match3State", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo EFFECTS_VIEW_CHANNEL = new LogChannelInfo("EffectsView", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo SEQUENCE_ACTION_CHANNEL = new LogChannelInfo("SequenceAction", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo ANALYTICS_CHANNEL = new LogChannelInfo("Analytics", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo UI_CHANNEL = new LogChannelInfo("UI", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo ADS_CHANNEL = new LogChannelInfo("Ads", LogChannelColor.Cyan, LogChannelColor.Grey);
    public static LogChannelInfo APPS_FLYER_CHANNEL = new LogChannelInfo("AppsFlyer", LogChannelColor.Cyan, LogChannelColor.Grey);
    #endregion Common Channels

    #region Colors
    /// <summary>
    /// GetTextFormatted writes member names verbatim into rich-text color tags. Cyan is declared
    /// first, so it is the zero value. Default shares White's value, so both produce no colour tag.
    /// </summary>
    public enum LogChannelColor
    {
      // Named HTML colors
      Cyan,
      Black,
      Blue,
      Brown,
      DarkBlue,
      Green,
      Grey,
      LightBlue,
      Lime,
      Magenta,
      Maroon,
      Navy,
      Olive,
      Orange,
      Purple,
      Red,
      Silver,
      Teal,
      White,
      Yellow,
      // Aliases
      Default = White
    }
    #endregion Colors

    #region Helper Classes
    [Serializable]
    public class LogSettingsData
    {
      /// <summary>
      /// When true, ShouldLog appends each channel name to playedChannelList the first time it sees
      /// it, whether or not the message is then shown.
      /// </summary>
      public bool AddChannelOnPlay;
      /// <summary>
      /// These dictionaries are used as string sets: only keys are checked, and values are stored
      /// as empty strings. ShouldLog reads only workingMutedList, so initialization copies
      /// mutedList into it.
      /// </summary>
      public Dictionary<string, string> mutedList = new Dictionary<string, string>();
      /// <summary>
      /// When non-empty, this acts as an allow list: ShouldLog shows only the channels named here
      /// and ignores mutes entirely.
      /// </summary>
      public Dictionary<string, string> includeList = new Dictionary<string, string>();
      public Dictionary<string, string> workingMutedList = new Dictionary<string, string>();

      /// <summary>
      /// Registered channels by name. The first registration of a name wins, and
      /// GetChannelColorInfo prefers these colours over those passed to a log call.
      /// </summary>
      public Dictionary<string, LogChannelInfo> channelInfo = new Dictionary<string, LogChannelInfo>();
      public List<string> playedChannelList = new List<string>();
    }

    [Serializable]
    public class LogChannelInfo
    {
      public string channelName = string.Empty;
      /// <summary>
      /// StringEnumConverter makes Json.NET write the colour as its name rather than its integer
      /// value.
      /// </summary>
      [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
      public LogChannelColor headerColor = LogChannelColor.White;
      [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
      public LogChannelColor messageColor = LogChannelColor.Grey;
      /// <summary>
      /// The parameter defaults give a Grey header while the field initialiser gives White; the
      /// constructor always overwrites both fields.
      /// </summary>
      public LogChannelInfo(string channelname, LogChannelColor header = LogChannelColor.Grey, LogChannelColor message = LogChannelColor.Grey)
      {
        channelName = channelname;
        headerColor = header;
        messageColor = message;
      }
    }
    #endregion Helpers Classes

    #region Variables
    /// <summary>
    /// Initialize replaces this object wholesale, so any reference taken to the old settings stops
    /// reflecting the live state.
    /// </summary>
    LogSettingsData _settingsData = new LogSettingsData();
    #endregion Variables

    public Log() {}

		public static void AddChannelInfo(string channel, LogChannelColor headercolor, LogChannelColor messagecolor)
		{
			// Checked here too, so no LogChannelInfo is allocated for a name that is already
			// registered; an existing registration keeps its colours.
			if (!Instance._settingsData.channelInfo.ContainsKey(channel))
			{
				var info = new LogChannelInfo(channel, headercolor, messagecolor);
				AddChannelInfo(info);
			}
		}

		public static void AddChannelInfo(LogChannelInfo info)
    {
      if (!Instance._settingsData.channelInfo.ContainsKey(info.channelName))
      {
        Instance._settingsData.channelInfo.Add(info.channelName, info);
      }
    }

    //MUTE and UNMUTE Channels
    public static void MuteChannel(string channel)
    {
      // Muting is idempotent, and the name need not be registered in channelInfo.
      if (!Instance._settingsData.workingMutedList.ContainsKey(channel))
      {
        Instance._settingsData.workingMutedList.Add(channel, string.Empty);
      }
    }

    public static void MuteChannel(LogChannelInfo info)
    {
      MuteChannel(info.channelName);
    }

    public static void UnmuteChannel(string channel)
    {
      if (Instance._settingsData.workingMutedList.ContainsKey(channel))
      {
        Instance._settingsData.workingMutedList.Remove(channel);
      }
    }

    public static void UnmuteChannel(LogChannelInfo info)
    {
      UnmuteChannel(info.channelName);
    }

    public static void UnmuteAllChannels()
    {
      // Only registered channel names are unmuted; a name muted without being registered stays
      // muted.
      var keys = new List<string>();
      foreach(var pair in Instance._settingsData.channelInfo)
      {
        keys.Add(pair.Key);
      }
      foreach (var key in keys)
      {
        UnmuteChannel(key);
      }
    }

    public static void MuteAllChannels()
    {
      // Mutes only the channels registered at this moment; channels added later start unmuted.
      var keys = new List<string>();
      foreach (var pair in Instance._settingsData.channelInfo)
      {
        keys.Add(pair.Key);
      }
      foreach (var key in keys)
      {
        MuteChannel(key);
      }
    }

		public static void Initialize()
    {
			// CustomInitialize runs against the settings object that exists before the reset on
			// the next line, so anything it writes into _settingsData is replaced.
			Instance.CustomInitialize();
      // Empties all registrations, both mute lists, the include list and the played list before
      // the standard channels are added.
      Instance._settingsData = new LogSettingsData();
      // Setup Standard channels
      AddChannelInfo(AUDIO_CHANNEL);
      AddChannelInfo(STORE_MANAGER_CHANNEL);
      AddChannelInfo(QUAVINIX_APP_CHANNEL);
      AddChannelInfo(NETWORK_MANAGER_CHANNEL);
      AddChannelInfo(REST_TASK_CHANNEL);
      AddChannelInfo(HUGO_APP_CHANNEL);
      AddChannelInfo(SESSION_TASK_CHANNEL);
      AddChannelInfo(PLAYER_DATA_CHANNEL);
      AddChannelInfo(MATCH3_STATE_CHANNEL);
      AddChannelInfo(EFFECTS_VIEW_CHANNEL);
      AddChannelInfo(SEQUENCE_ACTION_CHANNEL);
      AddChannelInfo(ANALYTICS_CHANNEL);
      AddChannelInfo(UI_CHANNEL);
      AddChannelInfo(ADS_CHANNEL);
      AddChannelInfo(APPS_FLYER_CHANNEL);

      // Mute the channels from the muted list
      foreach(var pair in Instance._settingsData.mutedList)
      {        
        // Copies each name into the working mute set, because ShouldLog consults only
        // workingMutedList.
        MuteChannel(pair.Key);
      }      
    }

		// Override anything you need in Derived classes
		protected virtual void CustomInitialize() {
			// The base hook copies mutedList into the working mute set; an override that does not
			// call base loses this step.
			foreach (var pair in Instance._settingsData.mutedList)
			{
				MuteChannel(pair.Key);
			}
		}

		protected override void CustomDispose()
    {

    }

    /// <summary>
    /// Example: with includeList {UI} and UI also in workingMutedList, a UI message is shown and an
    /// Audio message is not. With includeList empty, only channels in workingMutedList are
    /// suppressed.
    /// </summary>
    bool ShouldLog(string channel)
    {
			// Recording happens before filtering, so suppressed channels are listed too.
			// List.Contains scans the whole list on every call.
			if (Instance._settingsData.AddChannelOnPlay && !Instance._settingsData.playedChannelList.Contains(channel))
			{
				Instance._settingsData.playedChannelList.Add(channel);
			}
			
			if(Instance._settingsData.includeList.Count > 0)
      {
        if(Instance._settingsData.includeList.ContainsKey(channel) == true)
        {
          return true;
        }
			}
			else if (Instance._settingsData.workingMutedList.ContainsKey(channel) == false)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Example: ("Audio", Cyan, true) gives &lt;b&gt;&lt;color=Cyan&gt;Audio
    /// &lt;/color&gt;&lt;/b&gt;. White, or its alias Default, adds no colour tag. The trailing
    /// space inside the tags separates the header from the message.
    /// </summary>
    static string GetTextFormatted(string text, LogChannelColor channelColor=LogChannelColor.White, bool shouldBold=false)
    {
      var output = string.Empty;
      if(shouldBold == true)
      {
        output += "<b>";
      }
      if(channelColor != LogChannelColor.White)
      {
        output += "<color=";        
        output += channelColor.ToString();
        output += ">";
      }

      output = output + text + " ";

      if(channelColor != LogChannelColor.White)
      {
        output += "</color>";
      }
      if(shouldBold == true)
      {
        output += "</b>";
      }
      return output;
    }

    static string GetLogText(string channel, string message, LogChannelInfo colorInfo)
    {
      // The channel name is bold in the header colour; the message is plain in the message colour.
      return GetTextFormatted(channel, colorInfo.headerColor, true) + GetTextFormatted(message, colorInfo.messageColor);
    }

    /// <summary>
    /// A registered channel's stored colours win over the arguments; for example, Show("UI", msg,
    /// null, Red) still uses UI_CHANNEL's colours. An unregistered name gets a temporary info built
    /// from the arguments, and that info is not added to channelInfo.
    /// </summary>
    static LogChannelInfo GetChannelColorInfo(string channel, LogChannelColor channelColor, LogChannelColor dataColor)
    {
      if (Instance._settingsData.channelInfo.ContainsKey(channel))
      {
        return Instance._settingsData.channelInfo[channel];
      }
      return new LogChannelInfo(channel, channelColor, dataColor);
    }

    // Errors and exceptions are shown even before the Log manager exists (then with the given colours).
    static string FormatLogText(string channel, string message, LogChannelColor channelColor, LogChannelColor dataColor)
    {
      LogChannelInfo colorInfo = (Instance != null) ? GetChannelColorInfo(channel, channelColor, dataColor) : new LogChannelInfo(channel, channelColor, dataColor);
      return GetLogText(channel, message, colorInfo);
    }

    #region LOG full functions
    public static void Show(string channel, string message, UnityEngine.Object context = null, LogChannelColor channelColor = LogChannelColor.White, LogChannelColor dataColor = LogChannelColor.Grey)
    {
      // Messages are dropped silently while Instance is null or when ShouldLog rejects the
      // channel.
      if (Instance != null && Instance.ShouldLog(channel))
        Debug.Log(FormatLogText(channel, message, channelColor, dataColor), context);
    }

    public static void Show(LogChannelInfo info, string message, UnityEngine.Object context = null)
    {
      Log.Show(info.channelName, message, context, info.headerColor, info.messageColor);
    }

    public static void ShowFormat(string channel, string message, params object[] args)
    {
      // string.Format throws FormatException when placeholders and args do not match. The message
      // goes out with no context object and with White and Grey as fallback colours.
      Show(channel, string.Format(message, args));
    }

    public static void ShowFormat(LogChannelInfo info, string message, params object[] args)
    {
      // Only the name is forwarded, so the info's own colours apply only if a channel with that
      // name is registered.
      ShowFormat(info.channelName, message, args);
    }

    public static void Error(string channel, System.Object message, UnityEngine.Object context = null, LogChannelColor channelColor = LogChannelColor.White, LogChannelColor dataColor = LogChannelColor.Grey)
    {
      // Not filtered by ShouldLog, so errors print even for muted or excluded channels. A null
      // message throws NullReferenceException at ToString.
      Debug.LogError(FormatLogText(channel, message.ToString(), channelColor, dataColor), context);
    }

    public static void Error(LogChannelInfo info, string message, UnityEngine.Object context = null)
    {
      Log.Error(info.channelName, message, context, info.headerColor, info.messageColor);
    }

    public static void Warning(string channel, string message, UnityEngine.Object context = null, LogChannelColor channelColor = LogChannelColor.White, LogChannelColor dataColor = LogChannelColor.Grey)
    {
      if (Instance != null && Instance.ShouldLog(channel))
        Debug.LogWarning(FormatLogText(channel, message, channelColor, dataColor), context);
    }

    public static void Warning(LogChannelInfo info, string message, UnityEngine.Object context = null)
    {
      Log.Warning(info.channelName, message, context, info.headerColor, info.messageColor);
    }

    public static void Assertion(string channel, string message, UnityEngine.Object context = null, LogChannelColor channelColor = LogChannelColor.White, LogChannelColor dataColor = LogChannelColor.Grey)
    {
      // Goes to the error log, not an assert, and like Error it ignores mutes and the include
      // list.
      Debug.LogError(FormatLogText(channel, message, channelColor, dataColor), context);
    }

    public static void Assertion(LogChannelInfo info, string message, UnityEngine.Object context = null)
    {
      Log.Assertion(info.channelName, message, context, info.headerColor, info.messageColor);
    }

    public static void Exception(string channel, Exception exception, UnityEngine.Object context = null, LogChannelColor channelColor = LogChannelColor.White, LogChannelColor dataColor = LogChannelColor.Grey)
    {
      // Exception.ToString includes the type, message, inner exceptions and stack trace, so the
      // whole trace is coloured as message text.
      Debug.LogError(FormatLogText(channel, exception.ToString(), channelColor, dataColor), context);
    }

    public static void Exception(LogChannelInfo info, Exception exception, UnityEngine.Object context = null)
    {
      Log.Exception(info.channelName, exception, context, info.headerColor, info.messageColor);
    }
    #endregion LOG full functions
  }
}
