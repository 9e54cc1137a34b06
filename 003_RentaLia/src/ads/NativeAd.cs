using System;
using System.Collections;

namespace ads
{
    /// <summary>
    /// One ad of a native placement; impressions and clicks are reported by its id and placement.
    /// </summary>
    public class NativeAd
    {
        public int id;
        public string placementName;

        public NativeAd(string placementName, Hashtable json)
        {
            this.placementName = placementName;
            id = Convert.ToInt32(json["id"]);
        }
    }
}
