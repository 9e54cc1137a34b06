namespace ads
{
    /// <summary>
    /// A native ad placement as the mediator reports it in JSON. Nothing in the game reads its
    /// contents, so none are kept.
    /// </summary>
    public class NativeAdPlacement
    {
        public NativeAdPlacement(string json)
        {
        }
    }
}
