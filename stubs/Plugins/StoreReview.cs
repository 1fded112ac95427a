// Stand-in for Plugin.StoreReview (not served): the review request shows on the device's screen.
using System;

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static StoreReviewImplementation Current { get; } = new StoreReviewImplementation();
    }

    public class StoreReviewImplementation
    {
        public void RequestReview()
        {
            Console.WriteLine("[store] review requested");
        }
    }
}
