using UnityEngine;
using Newtonsoft.Json;

using Quavinix;

/// <summary>
/// Class defining the User Data model. The information here can be directly serialized 
/// and sent to the user endpoint.
/// </summary>
public class UserData
{
    /// <summary>
    /// Null by default, unlike the string fields, which start empty.
    /// </summary>
    public DeviceData[] devices;
    public string name = string.Empty;
    public string email = string.Empty;
    public string facebookId = string.Empty;
}

/// <summary>
/// Device object of the user data model.
/// </summary>
public class DeviceData
{
    /// <summary>
    /// String fields start empty, so a new instance serializes with "" rather than null.
    /// </summary>
    public string id = string.Empty;
    public string platform = string.Empty;
    public string model = string.Empty;
    public string os = string.Empty;
    public string language = string.Empty;
    public string ip_address = string.Empty;
    public string country_code = string.Empty;
    public string time_zone = string.Empty;
}
