// Stand-in for UnityEngine.WWW (the old web request) and Network.player: WWW posts at once through UnityWebRequest
// (a body means POST, none GET) and is done when made; Network.player.ipAddress is this machine's own IPv4 address.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        readonly UnityWebRequest _request;

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            _request = postData != null ? UnityWebRequest.Put(url, postData) : UnityWebRequest.Get(url);
            if (postData != null) _request.method = UnityWebRequest.kHttpVerbPOST;
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers) _request.SetRequestHeader(header.Key, header.Value);
            }
            _request.SendWebRequest();
        }

        public override bool keepWaiting { get { return !_request.isDone; } }

        public string error { get { return _request.error; } }

        public string text { get { return _request.downloadHandler.text ?? string.Empty; } }
    }

    public struct NetworkPlayer
    {
        public string ipAddress
        {
            get
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                    var address = nic.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (address != null) return address.Address.ToString();
                }
                return "127.0.0.1";
            }
        }
    }

    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
    }
}
