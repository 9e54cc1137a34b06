/*
 * Keeps each ad placement's cooldown expiry time and converts it to and from JSON for AdManager's
 * save file. The times are stored under the key ad_timestamps as an array of [placement, time
 * since epoch] pairs; if the key is missing, an empty map is loaded.
 */
using System;
using System.Collections.Generic;
using UnityCommon;
using UnityCommon.Singleton;
using UnityEngine;
using javax.json;
using UnityCommon.Util;

//This class holds important data for ads that need to be saved
public class LocalAdData {
    const string TIMESTAMPS = "ad_timestamps";
    static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
	
    SortedDictionary<string, DateTime> placementExpiryTimes = new SortedDictionary<string, DateTime>();

    protected static JsonBuilderFactory JsonFactory = new JsonBuilderFactory();

    public LocalAdData()
    {
    }

    public LocalAdData(JsonObject json)
    {
        if (true == json.containsKey(TIMESTAMPS))
        {
            placementExpiryTimes = jsonArrayToList(json.getJsonArray(TIMESTAMPS));
        }
    }
    public JsonObject toJson()
    {
        JsonObjectBuilder jsonObjectBuilder = JsonFactory.createObjectBuilder();
        jsonObjectBuilder.add(TIMESTAMPS, listToJsonArray(placementExpiryTimes));
        return jsonObjectBuilder.build();
    }

    private static JsonArray listToJsonArray(SortedDictionary<string, DateTime> dict)
    {
        JsonArrayBuilder jsonPairsBuilder = JsonFactory.createArrayBuilder();
        foreach (var pair in dict)
        {
            JsonArrayBuilder builder = JsonFactory.createArrayBuilder();
            builder.add(pair.Key);
            builder.add(pair.Value.TimeSinceEpoch());
            jsonPairsBuilder.add(builder.build());
        }

        return jsonPairsBuilder.build();
    }
    private static SortedDictionary<string, DateTime> jsonArrayToList(JsonArray contents)
    {
        var pairs = new SortedDictionary<string, DateTime>();
        for (int i = 0; i < contents.size(); i++)
        {
            JsonArray pair = contents.getJsonArray(i);
            // Reading treats the second element as milliseconds after the Unix epoch, so 60000
            // becomes one minute past it; a repeated placement name makes SortedDictionary.Add
            // throw.
            pairs.Add(pair.getString(0), epoch.AddMilliseconds(pair.getJsonNumber(1).longValue()));
        }
        return pairs;
    }

    /// <summary>
    /// Inserts or overwrites, so each placement holds a single expiry.
    /// </summary>
    public void modifyTime(String placement, DateTime time)
    {
        if (placementExpiryTimes.ContainsKey(placement))
        {
            placementExpiryTimes[placement] = time;
            return;
        }
        placementExpiryTimes.Add(placement, time);
    }

    /// <summary>
    /// An unknown placement returns epoch, which AdManager.TimerExpired treats as an expired timer,
    /// so a placement with no stored time is ready at once.
    /// </summary>
    public DateTime getTime(String placement)
    {
        if (placementExpiryTimes.ContainsKey(placement))
        {
            return placementExpiryTimes[placement];
        }
        return epoch;
    }
}
