/*
 * Buffers named, UTC-timestamped events and posts them to the events endpoint in batches of at
 * most 50, with one request in flight at a time. New events go to the back buffer.
 * PostLogEventStream moves a batch into the front buffer and posts it, and
 * OnLogEventStreamComplete then either drops the batch or returns it to the back buffer.
 * Initialize reloads the back buffer from a device file, and Dispose writes both buffers back to
 * that file.
 */
using System.IO;
using System.Collections.Generic;

using UnityEngine;

using Quavinix;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System;

public class EventSender
{
  private const int BACK_BUFFER_MAX_SIZE = 1000;
  private const int FRONT_BUFFER_MAX_SIZE = 50;
  private const string BUFFERED_STATS_FILE_NAME = "BufferedEventList.json";
  
  // Helper constants
  private const string EVENT_NAME_KEY = "name";
  private const string EVENT_DATA_KEY = "data";
  private const string EVENT_TIMESTAMP_KEY = "timestamp";

  // LogEvent related
  bool isWaitingForResponse = false;

  public List<Dictionary<string, object>> EventFrontBuffer = new List<Dictionary<string, object>>();
  public List<Dictionary<string, object>> EventBackBuffer = new List<Dictionary<string, object>>();    

  public EventSender()
  {

  }

  public void Initialize()
  {
		isWaitingForResponse = false;

		string fullPath = DataManager.GetFullDevicePath(BUFFERED_STATS_FILE_NAME);
    if (File.Exists(fullPath))
    {
      string serializedJsonData = File.ReadAllText(fullPath);

      Dictionary<string, object>[] eventList = null;
      try
      {
        eventList = JsonConvert.DeserializeObject<Dictionary<string, object>[]>(serializedJsonData, new JsonSerializerSettings()
        {
          TypeNameHandling = TypeNameHandling.None
        });
      }
      catch (JsonException)
      {
        // An unreadable buffer file is discarded
      }
      // A file containing JSON null also yields null, which leaves the current buffer in place.
      // Otherwise, the loaded list replaces any events logged before Initialize.
      if (eventList != null)
      {
        EventBackBuffer = new List<Dictionary<string, object>>(eventList);
      }
    }
  }

  public void Dispose()
  {
    // Events still in flight are folded back so that they are saved rather than lost.
    EventBackBuffer.AddRange(EventFrontBuffer);
    EventFrontBuffer.Clear();

    if (EventBackBuffer.Count > BACK_BUFFER_MAX_SIZE)
    {
      // The trim keeps 1001 entries, dropping the oldest first; for example, 1200 entries lose the
      // first 199. In LogEvent the trim comes before the add, so the buffer can hold 1002.
      EventBackBuffer.RemoveRange(0, EventBackBuffer.Count - (BACK_BUFFER_MAX_SIZE + 1));
    }

    string fullPath = DataManager.GetFullDevicePath(BUFFERED_STATS_FILE_NAME);
    string jsonString = JsonConvert.SerializeObject(EventBackBuffer, Formatting.Indented, new JsonSerializerSettings()
    {
      TypeNameHandling = TypeNameHandling.Auto
    });
    File.WriteAllText(fullPath, jsonString);
  }

  public void LogEvent<T>(T record) where T : LogEventPayload, IGenericEventStreamDeliverable
  {
    LogEvent(record.GetEventTableName(), record.GetEventData());
  }

  public void LogEvent(string eventTable, Dictionary<string, object> eventData)
  {
    var newEvent = new Dictionary<string, object>();
		newEvent.Add (EVENT_NAME_KEY, eventTable);
		// PostLogEventStream later serializes this as yyyy-MM-dd HH:mm:ss, so neither sub-second
		// precision nor a UTC marker is sent.
		newEvent.Add (EVENT_TIMESTAMP_KEY, DateTime.UtcNow);
		newEvent.Add (EVENT_DATA_KEY, eventData);
    
    if (EventBackBuffer.Count > BACK_BUFFER_MAX_SIZE)
    {
      EventBackBuffer.RemoveRange(0, EventBackBuffer.Count - (BACK_BUFFER_MAX_SIZE + 1));
    }

    EventBackBuffer.Add(newEvent);
    
    // Stream buffered events out again
    Updater.ExecuteNextFrame(() => {
      // Each logged event schedules a post attempt. Events that arrive while a request is pending
      // wait until a later LogEvent call triggers another attempt.
      PostLogEventStream ();
    });
  }

  public void OnLogEventStreamComplete (ITask task)
	{

    // On success, the sent events are dropped from the front buffer.
    if (task.FinishingState == TaskUtil.FinishingState.Successful)
    {
      EventFrontBuffer.Clear();
    }
    else
    { // else, the post failed. move the front buffer entries back to the back buffer to be resent
      // Failed events are appended to the end, where PostLogEventStream takes from first, so they
      // are retried in the next batch.
      EventBackBuffer.AddRange(EventFrontBuffer);
      EventFrontBuffer.Clear();
    }

    isWaitingForResponse = false;      
	}

  public void PostLogEventStream ()
	{
    if (NetworkManager.ValidUser == true && EventBackBuffer.Count > 0 && !isWaitingForResponse)
    {
      // Set before posting so that only one request is in flight; OnLogEventStreamComplete clears
      // it.
      isWaitingForResponse = true;

      // transfer subsection from the back buffer into the event buffer
      while (EventBackBuffer.Count > 0 && EventFrontBuffer.Count < FRONT_BUFFER_MAX_SIZE)
      {
        // Takes events from the end, newest first, so the batch is in reverse order of logging.
        EventFrontBuffer.Add(EventBackBuffer[EventBackBuffer.Count - 1]);
        EventBackBuffer.RemoveAt(EventBackBuffer.Count - 1);
      }
      string jsonObj = JsonConvert.SerializeObject(EventFrontBuffer, new JsonConverter[] { new IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" } });

      NetworkManager.POST<GenericResponse>(NetworkManager.NetworkEndpoints.Events(), NetworkManager.APITokenType.Session_Token, jsonObj, 3, OnLogEventStreamComplete);
		}
	}
}
