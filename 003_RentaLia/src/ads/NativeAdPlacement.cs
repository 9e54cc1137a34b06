using System.Collections;
using System.Collections.Generic;
using UnityCommon.Util;

namespace ads
{
    /// <summary>
    /// A native ad placement as the mediator reports it, {"placement": name, "ads": [{"id": n}, ...]}.
    /// Empty or unreadable JSON gives a placement with no ads.
    /// </summary>
    public class NativeAdPlacement
    {
        public string placementName = string.Empty;
        public List<NativeAd> ads = new List<NativeAd>();

        public NativeAdPlacement(string json)
        {
            Hashtable table = MiniJsonExtensions.hashtableFromJson(json);
            if (table == null)
            {
                return;
            }
            placementName = table["placement"] as string ?? string.Empty;
            ArrayList list = table["ads"] as ArrayList;
            if (list == null)
            {
                return;
            }
            foreach (object entry in list)
            {
                Hashtable ad = entry as Hashtable;
                if (ad != null)
                {
                    ads.Add(new NativeAd(placementName, ad));
                }
            }
        }
    }
}
