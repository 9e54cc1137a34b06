namespace ads
{
    /// <summary>
    /// One ad of a native placement; impressions and clicks are reported by its id and placement.
    /// </summary>
    public class NativeAd
    {
        public int id;
        public string placementName;
    }
}
