/*
 * Sends the first configured WebRequest when the component starts and keeps the response text in
 * outString. GetRequest builds a header dictionary from headerData, encodes body as UTF-8 and
 * waits on a Unity WWW request inside a coroutine; errors are logged rather than stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quavinix.XXXAssetManager;

namespace Quavinix.XXXAssetManager
{
    //
    // This part just helps populate the WebRequest List with custom header data for the www GET request.
    //

    [Serializable]
    public class WebRequest
    {
        public string name = string.Empty;
        public string uri = string.Empty; // "XXX.XXX.XXX.XXX" or "6X6.XXXXX.XXXX"
        public string body = string.Empty;
        public HeaderData[] headerData;
    }

    public class CDNManager : MonoBehaviour
    {
        public WebRequest[] webReqData;
        public string outString;
	
        private System.Collections.IEnumerator GetRequest(WebRequest webReq)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();

            foreach (HeaderData pair in webReq.headerData)
            {
                // Dictionary.Add throws on a repeated key, so each header key may appear only
                // once.
                headers.Add(pair.key, pair.value);
            }

            var body = System.Text.Encoding.UTF8.GetBytes(webReq.body);
            WWW www = new WWW(webReq.uri, body, headers);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                try
                {
                    outString = www.text;
                }
                catch (UnityException exception)
                {
                    Debug.Log(exception);
                }
            }
        }

        void Start()
		{
			// This needs at least one entry in webReqData; any further entries are not sent here.
			StartCoroutine(GetRequest(webReqData[0]));
		}

		void Update()
		{
		}
	}

}   
