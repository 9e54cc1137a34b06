/*
 * Tracks a countdown against WCGameServer's estimated server clock, storing only an end time and a
 * total length. Every derived value is recomputed on each read from TimeRemaining, which clamps
 * EndTime minus the current server time into 0..TimeLength. Setting either the length or the end
 * time recomputes the other from the current server time.
 */
using System;
using UnityEngine;

[System.Serializable]
internal class GameServerTimer
{
    public DateTime EndTime;
    public TimeSpan TimeLength;

    public GameServerTimer()
    {
        EndTime = new DateTime(0);
        TimeLength = new TimeSpan(0);
    }

    public GameServerTimer(TimeSpan span)
    {
        EndTime = new DateTime(0);
        TimeLength = new TimeSpan(0);
        SetLengthFromNow(span);
    }

    public DateTime StartTime { get { return EndTime - TimeLength; } }

    public TimeSpan TimeRemaining
    {
        get
        {
			TimeSpan timeLeft = EndTime - WCGameServer.Instance.CurentEstimatedServerTime;
            if (timeLeft.Ticks < 0)
            {
                return new TimeSpan(0);
            }
            else
            {
                // Capping at the full length means a server clock estimate that moves backwards
                // cannot push TimeRemaining above TimeLength or TimeRunning below zero.
                if (timeLeft.Ticks > TimeLength.Ticks)
                    return TimeLength;
                else
                    return timeLeft;
            }
        }
    }

    public TimeSpan TimeRunning
    {
        get
        {
            return TimeLength - TimeRemaining;
        }
    }

    public float PercentLeft
    {
        get
        {
            // A zero-length timer would divide by zero, so it reports 0 left, making
            // PercentComplete 1.
            if (TimeLength.Ticks == 0)
                return 0;

            double ret = TimeRemaining.TotalSeconds / TimeLength.TotalSeconds;
            if (ret < 0.0)
                ret = 0.0;
            else if (ret > 1.0)
                ret = 1.0;

            return (float)ret;
        }
    }

    public float PercentComplete
    {
        get { return 1f - PercentLeft; }
    }

    public bool IsDone
    {
        get { return (TimeRemaining.Ticks == 0); }
    }

    public void SetLengthFromNow(TimeSpan span)
    {
        EndTime = WCGameServer.Instance.CurentEstimatedServerTime + span;
        TimeLength = span;
    }

    public void SetEndTime(DateTime time)
    {
        this.EndTime = time;
        this.TimeLength = EndTime - WCGameServer.Instance.CurentEstimatedServerTime;

        //ensure time length is always positive
        if (this.TimeLength.Ticks < 0)
            TimeLength = new TimeSpan(0);
    }
}
