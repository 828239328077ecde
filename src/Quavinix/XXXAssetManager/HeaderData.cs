using System;

namespace Quavinix.XXXAssetManager
{
    // One custom header (key, value) for a CDN web request.
    [Serializable]
    public class HeaderData
    {
        /// <summary>
        /// Both start empty, not null, for entries created in code.
        /// </summary>
        public string key = string.Empty;
        public string value = string.Empty;
    }
}
