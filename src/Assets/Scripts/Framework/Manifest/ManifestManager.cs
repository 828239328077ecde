/*
 * Holds the session's bundle manifest as static state: Initialize builds it from the shipped and
 * device manifests, and Rebuild disposes of it and builds it again.
 */
namespace Quavinix
{
  public class ManifestManager : BaseManager<ManifestManager>
  {
    public const string SHIPPING_MANIFEST = "Deployment/ShippingManifest";
    public const string DEVICE_MANIFEST = "DeviceManifest.json";

    public static InternalManifest Manifest { get; private set; }
    public static DeviceManifestModel DeviceManifest { get; set; }

    public ManifestManager() { }

    public static void Initialize() 
    {
			Manifest = DeviceManifestPopulator.GenerateManifest();
			// GenerateManifest runs first, so a derived CustomInitialize already sees the new
			// Manifest and DeviceManifest.
			Instance.CustomInitialize();
    }

    public static void Rebuild()
    {
      Manifest.Dispose();
      Manifest = null;
      Initialize();
    }

    protected override void CustomDispose()
    {
      Manifest.Dispose();
      Manifest = null;
    }

		// Override anything you need in Derived classes
		protected virtual void CustomInitialize() { }    
	}
}
