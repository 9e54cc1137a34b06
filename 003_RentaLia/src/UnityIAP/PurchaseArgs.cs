using UnityEngine.Purchasing;

namespace UnityIAP
{
    /// <summary>
    /// The store's answer for one product, handed to the bundles that sell it.
    /// </summary>
    public class PurchaseArgs
    {
        public Product product;
        public bool failure;
        public PurchaseFailureReason reasonForFailure;
    }
}
