using System;
using System.Collections.Generic;

namespace Quavinix
{
  /// <summary>
  /// The manifest kept on the device (DeviceManifest.json): the shipped bundles plus the ones downloaded since.
  /// </summary>
  [Serializable]
  public class DeviceManifestModel : BaseManifestModel
  {
    public const string INTERNAL_URL = "Internal";

    [Serializable]
    public class BundleEntry
    {
      public string FullBundleID = string.Empty;
      public string BundleId = string.Empty;
      public string ExtensionID = string.Empty;
      public int Priority;
      public List<string> Dependencies = new List<string>();
      public string Url = INTERNAL_URL;
      public int EpochTime;
      public string Hash = string.Empty;

      /// True when the bundle ships inside the app rather than being downloaded.
      public bool IsInternal
      {
        get { return Url == INTERNAL_URL; }
      }

      /// Splits a full bundle id at its first '_' into the bundle id and the extension id.
      public static void GetIdsForBundleEntry(string fullBundleId, out string bundleId, out string extensionId)
      {
        int index = fullBundleId.IndexOf("_");
        if (index == -1)
        {
          bundleId = fullBundleId;
          extensionId = string.Empty;
        }
        else
        {
          bundleId = fullBundleId.Substring(0, index);
          extensionId = fullBundleId.Substring(index + 1);
        }
      }
    }

    public int ShippedEpochTime;
    public int ServerEpochTime;
    public List<BundleEntry> Entries = new List<BundleEntry>();

    public BundleEntry FindEntry(string fullBundleId)
    {
      return Entries.Find(entry => entry.FullBundleID == fullBundleId);
    }
  }
}
