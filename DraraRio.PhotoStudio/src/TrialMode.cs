/*
 * Reports whether the app runs under a trial license, caching the first LicenseInformation answer
 * in static fields, and opens the Marketplace detail page for purchase.
 */
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;


namespace DraraRio.PhotoStudio
{
    public class TrialMode
    {
        private const bool DebugForceTrial = false;
        private static bool isCached = false;
        private static bool isTrialMode = true;

        public static bool IsTrialMode()
        {
            if (isCached) return isTrialMode;
            LicenseInformation x = new LicenseInformation();
            isTrialMode = x.IsTrial();
            isCached = true;
            return isTrialMode;
        }

        public static void Reset()
        {
            isCached = false;
        }

        public static void PurchaseNow()
        {
            MarketplaceDetailTask task = new MarketplaceDetailTask();

            task.ContentIdentifier = "{00000000-0000-0000-0000-000000000000}";
            task.Show();
            // Clearing the cache makes the next IsTrialMode call read the license again, so it
            // picks up a purchase made on the detail page.
            Reset();
        }

    }
}
