/*
 * Copies the five payout fields from a Unity PayoutDefinition; a null argument leaves every
 * property at its default.
 */
using UnityEngine.Purchasing;

/// <summary>
/// Re-implementation that matches an IAPPayoutDefinition and allows us to target it in tests.
/// </summary>
public class QuavinixIAPPayoutDefinition
{
    public QuavinixIAPPayoutDefinition() { }

    public QuavinixIAPPayoutDefinition(PayoutDefinition argUnityPayoutDefinition)
    {
        if (argUnityPayoutDefinition != null)
        {
            this.data = argUnityPayoutDefinition.data;
            this.quantity = argUnityPayoutDefinition.quantity;
            this.subtype = argUnityPayoutDefinition.subtype;
            this.type = argUnityPayoutDefinition.type;
            this.typeString = argUnityPayoutDefinition.typeString;
        }
    }

    public string data { get; set; }
    public double quantity { get; set; }
    public string subtype { get; set; }
    public PayoutType type { get; set; }
    /// <summary>
    /// typeString can only be set through the copying constructor.
    /// </summary>
    public string typeString { get; private set; }
}
