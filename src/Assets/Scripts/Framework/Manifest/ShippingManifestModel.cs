using System;
using System.Collections.Generic;

namespace Quavinix
{
  /// <summary>
  /// The manifest shipped with the app (Resources/Deployment/ShippingManifest): the bundles packaged inside the build.
  /// </summary>
  [Serializable]
  public class ShippingManifestModel : BaseManifestModel
  {
    [Serializable]
    public class BundleEntry
    {
      public string BundleId = string.Empty;
      public int Priority;
      public List<string> Dependencies = new List<string>();
      public string Hash = string.Empty;
    }

    public int EpochTime;
    public List<BundleEntry> Entries = new List<BundleEntry>();

    public BundleEntry FindEntry(string bundleId)
    {
      return Entries.Find(entry => entry.BundleId == bundleId);
    }
  }
}
