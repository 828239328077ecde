using System;

namespace Quavinix
{
    /// <summary>
    /// The server bundle configuration (BundleConfig.json) the remote asset bundle cache would read; nothing reads its contents yet.
    /// </summary>
    [Serializable]
    public class ServerBundleConfigModel
    {
    }
}
