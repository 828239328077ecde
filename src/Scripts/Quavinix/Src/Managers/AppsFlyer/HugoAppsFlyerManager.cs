/*
 * Configures the AppsFlyer manager with a dev key and the Android app id before the base
 * initialization runs. It also provides a static helper that reports a level-end event with the
 * level number and star count.
 */
namespace Quavinix
{
    public class HugoAppsFlyerManager : AppsFlyerManager
    {
        protected string APPS_FLYER_DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";

        protected string APPLE_APP_ID = "YOUR_APPLE_APP_ID";
        protected string ANDROID_APP_ID = "YOUR_ANDROID_APP_ID";

        protected override void CustomInitialize()
        {
            this.SetDevKey(APPS_FLYER_DEV_KEY);
            this.SetAppID(ANDROID_APP_ID);

            base.CustomInitialize();
		}

        /// <summary>
        /// Does nothing when no AppsFlyerManager singleton exists, so callers need no guard of
        /// their own.
        /// </summary>
        public static void LogLevelEnd(int linearLevel, int stars)
        {
            if( BaseManager<AppsFlyerManager>.Instance != null )
            {
                AFLevelEndPayload eventPayload = new AFLevelEndPayload()
                {
                    linearLevel = linearLevel,
                    stars = stars
                };

                AppsFlyerManager.LogEvent(eventPayload);
            }
        }
    }
}
