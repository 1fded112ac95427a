/*
 * Requests a store review through Plugin.StoreReview, resolving the implementation from the
 * service locator at each call.
 */
using Money.Core.Services;
using Plugin.StoreReview;

namespace Money.Services.Store
{
    public interface IRequestReviewService
    {
        void RequestReview();
    }

    public class PluginRequestReviewService : IRequestReviewService
    {
        public void RequestReview()
        {
            CrossStoreReview.Current.RequestReview();
        }
    }

    public static class RequestReviewService
    {
        public static void RequestReview()
        {
            // Throws KeyNotFoundException unless an IRequestReviewService was added first.
            ServiceLocator.Instance.Resolve<IRequestReviewService>().RequestReview();
        }
    }
}
