using System.Collections.Generic;
using System.Globalization;

namespace Quavinix
{
    /// <summary>
    /// Generic AppsFlyer Event Type
    /// </summary>
    public class AppsFlyerPayload : IAppsFlyerStreamDeliverable
    {
        /// <summary>
        /// Gets the name of the event, for use by AppsFlyer.
        /// Defaults to af_generic.
        /// </summary>
        /// <returns>The event name.</returns>
        public virtual string GetEventName()
        {
            return "af_generic";
        }

        /// <summary>
        /// Gets the event data.
        /// </summary>
        /// <returns>The event data.</returns>
        public virtual Dictionary<string, string> GetEventData()
        {
            // Each call returns a fresh empty dictionary that subclasses fill. Dictionary.Add
            // throws on a repeated key, so each key may be added only once.
            Dictionary<string,string> eventData = new Dictionary<string,string>();

            return eventData;
        }
    }

    /// <summary>
    /// AppsFlyer Purchase Event
    /// </summary>
    public class AFPurchasePayload : AppsFlyerPayload
    {
        /// <summary>
        /// Price in hundredths. GetEventData divides it by 100.
        /// </summary>
        public float price;
        public string packageid;
        public int[] quantities;
        public string[] types;

        /// <summary>
        /// Gets the name of the event, for use by AppsFlyer.
        /// </summary>
        /// <returns>The event name.</returns>
        public override string GetEventName()
        {
            return "af_purchase";
        }

        /// <summary>
        /// Gets the event data.
        /// </summary>
        /// <returns>The event data.</returns>
        public override Dictionary<string, string> GetEventData()
        {
            Dictionary<string,string> eventData = base.GetEventData();

            // Example: price 499 gives "4.99". InvariantCulture keeps a dot separator whatever the
            // device locale.
            float revenue = this.price / 100.0f;

            eventData.Add("af_revenue", revenue.ToString("0.00", CultureInfo.InvariantCulture));
            eventData.Add("af_content_id", packageid);

            // Every entry gets a trailing comma: {1, 2} gives "[1,2,]", and an empty array gives
            // "[]".
            string quantityPayload = "[";
            foreach(int entry in quantities)
            {
                quantityPayload += entry.ToString() + ",";
            }
            quantityPayload += "]";
            eventData.Add("af_quantity", quantityPayload);

            string typePayload = "[";
            foreach(string entry in types)
            {
                typePayload += entry + ",";
            }
            typePayload += "]";
            eventData.Add("af_content_type", typePayload);

            return eventData;
        }
    }

    /// <summary>
    /// AppsFlyer Level End Event
    /// </summary>
    public class AFLevelEndPayload : AppsFlyerPayload
    {
        public int linearLevel;
        public int stars;

        /// <summary>
        /// Gets the name of the event, for use by AppsFlyer.
        /// </summary>
        /// <returns>The event name.</returns>
        public override string GetEventName()
        {
            return "af_level_achieved";
        }

        /// <summary>
        /// Gets the event data.
        /// </summary>
        /// <returns>The event data.</returns>
        public override Dictionary<string, string> GetEventData()
        {
            Dictionary<string,string> eventData = base.GetEventData();

            // The star count is sent under af_score.
            eventData.Add("af_level", this.linearLevel.ToString());
            eventData.Add("af_score", this.stars.ToString());

            return eventData;
        }
    }

    /// <summary>
    /// AppsFlyer Redeem Event
    /// </summary>
    public class AFRedeemPayload : AppsFlyerPayload
    {
        public string packageid;
        public string[] itemType;
        public int[] quantity;

        /// <summary>
        /// Gets the name of the event, for use by AppsFlyer.
        /// </summary>
        /// <returns>The event name.</returns>
        public override string GetEventName()
        {
            return "af_spent_credits";
        }

        /// <summary>
        /// Gets the event data.
        /// </summary>
        /// <returns>The event data.</returns>
        public override Dictionary<string, string> GetEventData()
        {
            Dictionary<string,string> eventData = base.GetEventData();

            eventData.Add("af_content_id", packageid);

            // Same list format as the purchase payload. Both lists are built before either key is
            // added.
            string quantityPayload = "[";
            foreach(int entry in quantity)
            {
                quantityPayload += entry.ToString() + ",";
            }
            quantityPayload += "]";

            string typePayload = "[";
            foreach(string entry in itemType)
            {
                typePayload += entry + ",";
            }
            typePayload += "]";

            eventData.Add("af_content_type", typePayload);
            eventData.Add("af_quantity", quantityPayload);
            
            return eventData;
        }
    }

    /// <summary>
    /// AppsFlyer Checkout Event
    /// </summary>
    public class AFCheckoutPayload : AppsFlyerPayload
    {
        public float price;
        public string packageid;
        public string[] itemType;
        public int[] quantity;

        /// <summary>
        /// Gets the name of the event, for use by AppsFlyer.
        /// </summary>
        /// <returns>The event name.</returns>
        public override string GetEventName()
        {
            return "af_initiated_checkout";
        }

        /// <summary>
        /// Gets the event data.
        /// </summary>
        /// <returns>The event data.</returns>
        public override Dictionary<string, string> GetEventData()
        {
            Dictionary<string,string> eventData = base.GetEventData();

            // Same hundredths conversion as the purchase payload, but sent as af_price rather than
            // af_revenue.
            float revenue = this.price / 100.0f;

            eventData.Add("af_price", revenue.ToString("0.00", CultureInfo.InvariantCulture));
            eventData.Add("af_content_id", packageid);

            string quantityPayload = "[";
            foreach(int entry in quantity)
            {
                quantityPayload += entry.ToString() + ",";
            }
            quantityPayload += "]";

            string typePayload = "[";
            foreach(string entry in itemType)
            {
                typePayload += entry + ",";
            }
            typePayload += "]";

            eventData.Add("af_content_type", typePayload);
            eventData.Add("af_quantity", quantityPayload);

            return eventData;
        }
    }
}
