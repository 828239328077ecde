/*
 * Serializable holder for the app's settings: backend URLs, a server auth token, a default
 * endpoint mapping and the code version numbers. The string fields and the mapping start empty
 * rather than null.
 */
using System;
using System.Collections.Generic;

namespace Quavinix
{
    /// <summary>
    /// The application configuration read from Resources/Deployment/AppConfig by the DataManager.
    /// </summary>
    [Serializable]
    public class AppConfigModel
    {
        public bool EncryptJsonOnDevice;
        public string DefaultBackendUrl = string.Empty;
        public string BackupBackendUrl = string.Empty;
        public string ServerAuthToken = string.Empty;
        public Dictionary<string, string> DefaultEndpointMapping = new Dictionary<string, string>();
        public int CodeMajorVersion;
        public int CodeMinorVersion;
        public int CodeBuildNumber;
    }
}
