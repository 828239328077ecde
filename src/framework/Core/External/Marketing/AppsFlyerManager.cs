using UnityEngine;
using Quavinix;

namespace Quavinix
{
	/// <summary>
	/// Subclasses must call SetDevKey and SetAppID before Initialize, since CustomInitialize passes
	/// the fields as they are at that moment.
	/// </summary>
	public class AppsFlyerManager : BaseManager<AppsFlyerManager>
	{
		protected string _devKey = string.Empty;
		protected string _appID = string.Empty;
		
		public static void Initialize ()
		{
			// Goes through Instance, so a subclass override of CustomInitialize takes effect.
			AppsFlyerManager.Instance.CustomInitialize ();
		}

		protected virtual void CustomInitialize ()
		{
			AppsFlyer.setAppsFlyerKey (_devKey);
			AppsFlyer.setAppID (_appID);
			// "AppsFlyerTrackerCallbacks" is passed to init as the callback target name. The
			// public lowercase methods below only log what they receive.
			AppsFlyer.init (_devKey, "AppsFlyerTrackerCallbacks");
		}

        protected override void CustomDispose()
        {
        }

		protected void SetDevKey (string devKey)
		{
			_devKey = devKey;
		}

		protected void SetAppID (string appID)
		{
			_appID = appID;
		}


		/// <summary>
		/// Logs the event.
		/// </summary>
		/// <param name="payload">An instance of the event payload </param>
		public static void LogEvent(AppsFlyerPayload payload)
		{            
			// Unlike the helpers below, this does not check Instance.
			AppsFlyer.trackRichEvent(payload.GetEventName(),payload.GetEventData());
		}

		/// <summary>
		/// Logs a purchase event
		/// </summary>
		/// <param name="price">Price of the package</param>
		/// <param name="quantity">Quantities of purchased goods</param>
		/// <param name="types">Types of purchased goods</param>
		/// <param name="packageid">Package identifier.</param>
		public static void LogPurchase(float price, int[] quantity, string[] types, string packageid)
		{
			// The purchase, redeem and checkout helpers silently drop the event when no manager
			// instance exists.
			if(AppsFlyerManager.Instance != null){
				LogEvent (new AFPurchasePayload() { 
					price =  price,
					quantities =  quantity,
					types = types,
					packageid = packageid
				});
			}
		}

		/// <summary>
		/// Logs a redemption event
		/// </summary>
		/// <param name="packageid">Package identifier.</param>
		/// <param name="quantity">Quantity.</param>
		/// <param name="type">Type.</param>
		public static void LogRedeem(string[] type, int[] quantity,string packageid)
		{
			if(AppsFlyerManager.Instance != null){
				LogEvent (new AFRedeemPayload () { 
					packageid = packageid,
					quantity =  quantity,
					itemType= type
				});
			}
		}

		/// <summary>
		/// Logs a checkout event
		/// </summary>
		/// <param name="packageid">Package identifier.</param>
		/// <param name="price">Price.</param>
		/// <param name="quantity">Quantities of checkout goods</param>
		/// <param name="types">Types of checkout goods</param>	
		public static void LogCheckout (string packageid,float price, int[] quantity, string[] types)
		{
			if(AppsFlyerManager.Instance != null){
				LogEvent(new AFCheckoutPayload(){
					packageid = packageid,
					price = price,
					quantity =  quantity,
					itemType =  types
				});
			}
		}
		
		/// <summary>
		/// The callbacks below only write to the AppsFlyer log channel; none changes state.
		/// </summary>
		public void didReceiveConversionData (string conversionData)
		{
			Log.Show(Log.APPS_FLYER_CHANNEL, "Conversion data = " + conversionData);
		}
		
		public void didReceiveConversionDataWithError (string error)
		{
			Log.Show(Log.APPS_FLYER_CHANNEL, "Conversion data error = " + error);
		}
		
		public void didFinishValidateReceipt (string validateResult)
		{
			Log.Show(Log.APPS_FLYER_CHANNEL, "DidFinishValidateReceipt  = " + validateResult);
		}
		
		public void didFinishValidateReceiptWithError (string error)
		{
			Log.Show(Log.APPS_FLYER_CHANNEL,"DidFinishValidateReceiptWithError error = " + error);
		}
		
		public void onAppOpenAttribution (string validateResult)
		{
			Log.Show(Log.APPS_FLYER_CHANNEL,"OnAppOpenAttribution  = " + validateResult);
		}
		
		public void onAppOpenAttributionFailure (string error)
		{
			Log.Show(Log.APPS_FLYER_CHANNEL,"OnAppOpenAttributionFailure error = " + error);
		}
		
		public void onInAppBillingSuccess ()
		{
			Log.Show(Log.APPS_FLYER_CHANNEL,"OnInAppBillingSuccess succcess");
		}
		
		public void onInAppBillingFailure (string error)
		{
			Log.Show(Log.APPS_FLYER_CHANNEL,"AppsFlyerTrackerCallbacks:: got onInAppBillingFailure error = " + error);
		}
	}
}
