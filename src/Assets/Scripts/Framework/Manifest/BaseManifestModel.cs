using System;

namespace Quavinix
{
  /// <summary>
  /// Common base of the bundle manifests (shipped, on device, sent by the server with a session).
  /// </summary>
  [Serializable]
  public class BaseManifestModel
  {
  }
}
