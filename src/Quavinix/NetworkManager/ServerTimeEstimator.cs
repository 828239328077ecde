/*
 * Estimates the current server time by taking the creation timestamp of the last started session
 * and adding the real time the client has run since it arrived. The constructor subscribes to the
 * session-start event, whose handler sets both anchors and the flag. InvalidateCurrentEstimate
 * clears them until the next session.
 */
using System;
using UnityEngine;
using Quavinix;

public class ServerTimeEstimator
{
    private float clientSessionStartTimestamp;

    private DateTime serverSessionStartTimestamp;

    private bool hasReceivedServerTimestamp;

    public ServerTimeEstimator()
    {
        this.serverSessionStartTimestamp = DateTime.MinValue;
        this.clientSessionStartTimestamp = float.MinValue;
        this.hasReceivedServerTimestamp = false;
        SessionEndpointModel.OnAnyUserSessionStarted += this.HandleOnAnyUserSessionStarted;
    }

    private void HandleOnAnyUserSessionStarted(SessionEndpointModel.Response sessionPayload)
    {
        string serverTimestampString = sessionPayload.created;
        // DateTime.Parse uses the current culture and throws on a string it cannot read.
        this.serverSessionStartTimestamp = DateTime.Parse(serverTimestampString);
        // realtimeSinceStartup keeps counting while the game is paused or time-scaled, so elapsed
        // time tracks the wall clock.
        clientSessionStartTimestamp = Time.realtimeSinceStartup;
        hasReceivedServerTimestamp = true;
    }

    public void InvalidateCurrentEstimate()
    {
        this.serverSessionStartTimestamp = DateTime.MinValue;
        this.clientSessionStartTimestamp = float.MinValue;
        this.hasReceivedServerTimestamp = false;
    }

    public bool HasAppropriateTimeEstimate()
    {
        return this.hasReceivedServerTimestamp;
    }

    /// <summary>
    /// Example: a server start of 12:00:00 received at realtime 100 s gives 12:01:30 at realtime
    /// 190 s. Without a timestamp it returns DateTime.MinValue, so callers check
    /// HasAppropriateTimeEstimate first.
    /// </summary>
    public DateTime GetEstimatedServerTime()
    {
        DateTime estimatedTime = DateTime.MinValue;

        if (hasReceivedServerTimestamp)
        {
            float timeElapsedSinceClientSessionStart = Time.realtimeSinceStartup - clientSessionStartTimestamp;
            TimeSpan timeElapsedTimeSpan = TimeSpan.FromSeconds(timeElapsedSinceClientSessionStart);
            estimatedTime = serverSessionStartTimestamp + timeElapsedTimeSpan;
        }
        return estimatedTime;
    }
}
