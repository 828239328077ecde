/*
 * Mirrors a Unity ProductDefinition. The parameterless constructor gives an empty payout and an
 * empty payout list. The copying constructor copies the scalar fields and wraps the single payout
 * and each listed payout in QuavinixIAPPayoutDefinition.
 */
using System.Collections.Generic;
using UnityEngine.Purchasing;

/// <summary>
/// Re-implementation that matches an IAPProductDefinition and allows us to target it in tests.
/// </summary>
public class QuavinixIAPProductDefinition
{
    /// <summary>
    /// Initializes a new instance of the <see cref="QuavinixIAPProductDefinition"/> class.
    /// </summary>
    public QuavinixIAPProductDefinition()
    {
        this.payout = new QuavinixIAPPayoutDefinition();
        // payouts is non-null from both constructors.
        this.payouts = new LinkedList<QuavinixIAPPayoutDefinition>();
    }

    public QuavinixIAPProductDefinition(ProductDefinition argUnityProductDefinition)
    {
        List<QuavinixIAPPayoutDefinition> quavinixDefinitions = new List<QuavinixIAPPayoutDefinition>();
        if (argUnityProductDefinition != null)
        {
            this.enabled = argUnityProductDefinition.enabled;
            this.id = argUnityProductDefinition.id;
            this.payout = new QuavinixIAPPayoutDefinition(argUnityProductDefinition.payout);
            this.storeSpecificId = argUnityProductDefinition.storeSpecificId;
            this.type = argUnityProductDefinition.type;
            // Payouts are wrapped in the order Unity lists them.
            foreach (PayoutDefinition unityPayoutDefinition in argUnityProductDefinition.payouts)
            {
                quavinixDefinitions.Add(new QuavinixIAPPayoutDefinition(unityPayoutDefinition));
            }
        }
        else
        {
            // A null definition still gets an empty payout and, below, an empty list.
            this.payout = new QuavinixIAPPayoutDefinition();
        }

        this.payouts = quavinixDefinitions;
    }

    public bool enabled { get; set; }

    public string id { get; set; }

    /// <summary>
    /// Not copied from Unity; DebugStoreBridge sets it on simulated purchases.
    /// </summary>
    public string originalPurchaseProductId { get; set; }

    /// <summary>
    /// payout and payouts can only be assigned by the constructors.
    /// </summary>
    public QuavinixIAPPayoutDefinition payout { get; private set; }

    public IEnumerable<QuavinixIAPPayoutDefinition> payouts { get; private set; }

    public string storeSpecificId { get; set; }

    public ProductType type { get; set; }
}
