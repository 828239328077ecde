using System.Collections.Generic;

/// <summary>
/// Forms the InternalManifest within ManifestManager which contains all bundle data for this session.
/// </summary>
namespace Quavinix
{  
  public static class DeviceManifestPopulator
  {
    #region Public Interface
    /// <summary>
    /// Generates the internal manifest from the shipping and device manifests.
    /// </summary>
    public static InternalManifest GenerateManifest()
    {
      var internalManifest = new InternalManifest();

      // Get shipped manifest 
      ShippingManifestModel shippingManifest = DataManager.LoadJsonResource<ShippingManifestModel>("Deployment/ShippingManifest", true);

      // Get device manifest
      DeviceManifestModel deviceManifest = LoadDeviceManifest(shippingManifest);
      
      // If the shipped manifest has a more recent EpochTime we synchronize the device manifest with the shippingManifest
      if(deviceManifest.ShippedEpochTime < shippingManifest.EpochTime)
      {
        SyncDeviceManifest(deviceManifest, shippingManifest);
      }

      // Set the DeviceManifest
      ManifestManager.DeviceManifest = deviceManifest;
      
      // Populate the internal manifest accordingly
      foreach(DeviceManifestModel.BundleEntry entry in deviceManifest.Entries)
      {
        // The device manifest must not hold two entries with the same FullBundleID, because
        // AddBundleEntry would throw.
        InternalManifest.BundleEntry internalEntry = new InternalManifest.BundleEntry(entry.FullBundleID, entry.Priority, entry.IsInternal, entry.Url);
        internalEntry.Hash = entry.Hash;        
        internalManifest.AddBundleEntry(internalEntry);
        // The stack was just created or found by AddBundleEntry, so this lookup is never null.
        // When several entries share a BundleID, the last entry's dependencies win.
        internalManifest.TryGetBundle(internalEntry.BundleID).Dependencies = entry.Dependencies;
      }
      // Sorting by descending priority puts the highest-priority variant at Stack[0].
      internalManifest.SortAll();

      return internalManifest;
    }
    #endregion Public Interface

    #region Static Utilities
    /// <summary>
    /// On first run the device file is built from the shipped entries and saved. ServerEpochTime
    /// starts at 0.
    /// </summary>
    static DeviceManifestModel LoadDeviceManifest(ShippingManifestModel shipping)
    {
      DeviceManifestModel device = null;

      // Creates a Device Manifest based off of the shipping manifest.
      if(!DataManager.DeviceFileExists("DeviceManifest.json"))
      {
        device = new DeviceManifestModel();
        device.ShippedEpochTime = shipping.EpochTime;
        device.ServerEpochTime = 0;

        // Create device bundles from shipped bundles
        foreach (var shippedBundle in shipping.Entries)
        {
          device.Entries.Add(CreateDeviceBundleEntry(shippedBundle, shipping.EpochTime));
        }

        //store updated DeviceManifest
        DataManager.SaveJsonToDevice(device, "DeviceManifest.json");
      }
      else
      {
        device = DataManager.LoadJsonFromDevice<DeviceManifestModel>("DeviceManifest.json");
      }

      return device;
    }

    /// <summary>
    /// Url "Internal" marks a bundle that ships with the build. FullBundleID is the plain shipped
    /// id, so any "_" in it is later split off as an extension.
    /// </summary>
    static DeviceManifestModel.BundleEntry CreateDeviceBundleEntry(ShippingManifestModel.BundleEntry shipped, int epochTime)
    {
      return new DeviceManifestModel.BundleEntry() {
        FullBundleID = shipped.BundleId,
        BundleId = shipped.BundleId,
        Priority = shipped.Priority,
        Dependencies = shipped.Dependencies,
        Url = "Internal",
        EpochTime = epochTime,
        Hash = shipped.Hash
      };
    }

    /// <summary>
    /// Shipped bundles come first, in shipping order, and are then followed by device-only bundles.
    /// A device copy stamped at or after the shipping epoch is kept; an older one is replaced by
    /// the shipped entry.
    /// </summary>
    static void SyncDeviceManifest(DeviceManifestModel device, ShippingManifestModel shipping)
    {
      // Keep track of the device's new bundle entries
      var newBundleEntries = new List<DeviceManifestModel.BundleEntry>();

      #region Add Shippable Bundles
      // Iterate over the shipped bundles constructing the bundle entries for the device manifest.
      foreach (var shippedBundle in shipping.Entries)
      {
        // If item is already in device manifest, we don't need to reconstruct. 
        var deviceBundle = device.FindEntry(shippedBundle.BundleId);
        if (deviceBundle != null)
        {
          if (deviceBundle.EpochTime < shipping.EpochTime)
          {
            newBundleEntries.Add(CreateDeviceBundleEntry(shippedBundle, shipping.EpochTime));
          }
          else
          {
            newBundleEntries.Add(deviceBundle);
          }
        }
        else // Bundle wasn't already in device's manifest, so we create it.
        {
          newBundleEntries.Add(CreateDeviceBundleEntry(shippedBundle, shipping.EpochTime));
        }
      }
      #endregion

      #region Move Downloaded Bundles
      // Iterate through the device's bundle entries and attempt to move downloaded
      // bundles over to our newly obtained bundle entries.
      foreach (var bundle in device.Entries)
      {
        // If there was no shipped variant of this bundle present, simply added it.
        if (shipping.FindEntry(bundle.BundleId) == null)
          newBundleEntries.Add(bundle);
      }
      #endregion

      // Update the deviceManifest
      device.ShippedEpochTime = shipping.EpochTime;
      // Device entries that have a shipped counterpart survive only through the first loop, so a
      // stale one is dropped here.
      device.Entries = newBundleEntries;

      // Serialize to disk
      DataManager.SaveJsonToDevice(device, "DeviceManifest.json");
    }
    #endregion Static Utilities    
  }

  public class InternalManifest : DisposableObject
  {
    public Dictionary<string, BundleStack> Bundles = new Dictionary<string, BundleStack>();

    public class BundleEntry
    {
      public string FullBundleID = string.Empty;
      public string BundleID = string.Empty;
      public string ExtensionID = string.Empty;
      public int Priority = -1;
      public bool IsInternal = true;
      public string Url;
      public string Hash = string.Empty;

      /// <summary>
      /// Splits at the first underscore, for example "Levels_hd_v2" gives BundleID "Levels" and
      /// ExtensionID "hd_v2". With no underscore, ExtensionID stays empty.
      /// </summary>
      public BundleEntry(string fullID, int priority, bool isInternal, string url)
      {
        FullBundleID = fullID;
        var index = fullID.IndexOf("_");
        if (index == -1)
        {
          BundleID = fullID;
        }
        else
        {
          BundleID = fullID.Substring(0, index);
          ExtensionID = fullID.Substring(index + 1, fullID.Length - (index + 1));
        }
        Priority = priority;
        IsInternal = isInternal;
        Url = url;
      }
    }

    /// <summary>
    /// Groups every variant that shares a BundleID. Stack holds them in priority order once SortAll
    /// has run.
    /// </summary>
    public class BundleStack
    {
      public string BundleID = string.Empty;
      public List<BundleEntry> Stack = new List<BundleEntry>();
      public Dictionary<string, BundleEntry> BundleByFullID = new Dictionary<string, BundleEntry>();
      public List<string> Dependencies;

      public BundleStack(string bundleID)
      {
        BundleID = bundleID;
      }
    }

    public InternalManifest() { }

    protected override void CustomDispose()
    {
      foreach (var pair in Bundles)
      {
        pair.Value.Stack.Clear();
        pair.Value.BundleByFullID.Clear();
        if (pair.Value.Dependencies != null)
          pair.Value.Dependencies.Clear();
      }
      Bundles.Clear();
    }

    /// <summary>
    /// Adds the bundle entry.
    /// </summary>
    /// <param name="entry">Entry.</param>
    public void AddBundleEntry(BundleEntry entry)
    {
      // create bundle if not present
      if (!Bundles.ContainsKey(entry.BundleID))
        Bundles.Add(entry.BundleID, new BundleStack(entry.BundleID));

      BundleStack bundle = Bundles[entry.BundleID];
      bundle.Stack.Add(entry);
      // Throws ArgumentException if this FullBundleID was already added.
      bundle.BundleByFullID.Add(entry.FullBundleID, entry);
    }

    public void SortAll()
    {
      foreach(var stack in Bundles.Values)
      {
        // List.Sort is unstable, so entries with equal priority have no guaranteed order.
        stack.Stack.Sort(delegate(BundleEntry first, BundleEntry second)
        {
          return second.Priority.CompareTo(first.Priority);
        });
      }
    }

    public bool ContainBundle(string bundleID)
    {
      return Bundles.ContainsKey(bundleID);
    }

    public BundleStack TryGetBundle(string bundleID)
    {
      if (Bundles.ContainsKey(bundleID))
      {
        return Bundles[bundleID];
      }
      return null;
    }
  }
}
