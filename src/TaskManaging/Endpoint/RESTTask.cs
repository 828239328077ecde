/*
 * Sends one HTTP request to the default backend URL plus an endpoint path, and turns the JSON
 * reply into a task outcome. CustomExecute builds the UnityWebRequest for the chosen verb, sends
 * it and registers OnUpdate to poll the async operation. OnUpdate either schedules a retry that
 * reruns CustomExecute, or routes to OnSuccess or OnFailure, then removes its own registration.
 * Both outcomes parse the body into Response, pass its data or error to DataManager, and end the
 * task with MarkAsFinished or Fail.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Quavinix
{
    /// <summary>
    /// Object that is used (primarily by an endpoint)
    /// to send an HTTP REST request
    /// </summary>
    public class RESTTask<T> : Task where T : GenericResponse
    {
        public RESTResponse Response { private set; get; }

        /// <summary>
        /// Handle for the polling registration, kept so OnUpdate can remove itself once the request
        /// is done; each retry replaces it.
        /// </summary>
        UpdateableAction _updateAction;

        private RESTRequestType _requestType;
        private string _requestURI;
        private List<RESTRequestHeader> _requestHeaders;
        private string _requestBody;
        private UnityWebRequest _webRequest;
        private AsyncOperation _asyncOp;

        /// <summary>
        /// Retries left before OnFailure runs. Each failed attempt lowers it by one, clamped at -1,
        /// so a starting value of -1 keeps retrying: Max(-1, -2) stays -1 and never reaches 0.
        /// </summary>
        public int _reattemptsBeforeFailure;

        /// <summary>
        /// Wait passed to Updater.ExecuteDelayed before a retry reruns CustomExecute; the
        /// constructor sets it to 5.
        /// </summary>
        public float _reattemptTimer;

        public RESTTask(string name, RESTRequestType type, string endpoint, List<RESTRequestHeader> headers, string body, int argReattempts) : base(name)
        {
            _requestType = type;
            _requestURI = DataManager.DefaultBackendUrl + endpoint;
            _requestHeaders = headers;
            _requestBody = body;
            _reattemptsBeforeFailure = argReattempts;
            _reattemptTimer = 5;
        }

        protected override void CustomExecute()
        {
            switch (_requestType)
            {
                case RESTRequestType.GET:
                    _webRequest = UnityWebRequest.Get(_requestURI);
                    break;

                case RESTRequestType.POST:
                    byte[] postBodyData = null;
                    if (!string.IsNullOrEmpty(_requestBody))
                    {
                        postBodyData = System.Text.Encoding.UTF8.GetBytes(_requestBody);
                    }
                    _webRequest = UnityWebRequest.Put(_requestURI, postBodyData); // UnityWebRequest does not support POST, but still uses it unless we manually specify POST
                    _webRequest.method = "POST";
                    break;

                case RESTRequestType.PUT:
                    byte[] putBodyData = null;
                    if (!string.IsNullOrEmpty(_requestBody))
                    {
                        putBodyData = System.Text.Encoding.UTF8.GetBytes(_requestBody);
                    }
                    _webRequest = UnityWebRequest.Put(_requestURI, putBodyData);
                    break;

                case RESTRequestType.DELETE:
                    _webRequest = UnityWebRequest.Delete(_requestURI);
                    // UnityWebRequest.Delete attaches no download handler, so one is added here;
                    // GetResponseData reads downloadHandler.text after every verb.
                    _webRequest.downloadHandler = new DownloadHandlerBuffer();
                    break;
            }

            // Headers are iterated without a null check, so callers must pass a list, even an
            // empty one.
            foreach (RESTRequestHeader header in _requestHeaders)
            {
                _webRequest.SetRequestHeader(header.Name, header.Value);
            }

            _webRequest.timeout = RESTRequestHeader.HTTP_TIMEOUT_SECONDS;
            _asyncOp = _webRequest.SendWebRequest();

            _updateAction = Updater.ExecuteUntilRemoved(OnUpdate);
        }

        void OnUpdate()
        {
            if (_asyncOp.isDone)
            {
                // Network errors cover failed connections and timeouts; HTTP errors cover status
                // codes of 400 and above. Both draw on the same retry count.
                if (_webRequest.isNetworkError || _webRequest.isHttpError)
                {
                    if (_reattemptsBeforeFailure == 0)
                        OnFailure();
                    else
                    {
                        _reattemptsBeforeFailure = Mathf.Max(-1, _reattemptsBeforeFailure - 1);
                        // The retry is scheduled before this poll is removed below, so the next
                        // CustomExecute registers its own OnUpdate.
                        Updater.ExecuteDelayed(CustomExecute, _reattemptTimer);
                    }
                }    
                else
                    OnSuccess();

                Updater.RemoveAction(_updateAction);
            }
        }

        void OnSuccess()
        {
            GetResponseData();

            // The body's success flag decides the outcome even when the HTTP status was fine; a
            // false flag still fails the task with the parsed error.
            if (Response.success)
            {
                DataManager.ProcessRawData(Response.data);
                MarkAsFinished();
            }
            else
            {
                DataManager.ProcessRawData(Response.error);
                Fail(Response.error.ToString());
            }
        }

        void OnFailure()
        {
            Log.Show(Log.REST_TASK_CHANNEL, "RESTTask Failed: " + _webRequest.error);

            // Only HTTP errors try to parse a body; network errors fail directly with the
            // transport message.
            if (_webRequest.isHttpError)
            {
                // A body that is not valid JSON throws JsonException; Response is cleared so the
                // check below falls back to the plain error text.
                try { GetResponseData(); } catch (Newtonsoft.Json.JsonException) { Response = null; }
                if (Response != null && Response.error != null)
                {
                    DataManager.ProcessRawData(Response.error);
                    Fail(Response.error.ToString());
                }
                else
                {
                    Fail(_webRequest.error);
                }
            }
            else
            {
                Fail(_webRequest.error);
            }
        }

        void GetResponseData()
        {
            Log.Show(Log.REST_TASK_CHANNEL, _webRequest.downloadHandler.text);
            // TypeNameHandling.None ignores type hints in the JSON, so data is read as T and error
            // as ResponseError by their declared types.
            Response = Newtonsoft.Json.JsonConvert.DeserializeObject<RESTResponse>(_webRequest.downloadHandler.text, new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.None });
        }

        public class RESTResponse
        {
            public string apiVersion = string.Empty;
            public bool success;
            public string environment = string.Empty;
            public string traceId = string.Empty;

            public T data;
            public ResponseError error;
            public int status;

            public RESTResponse() { }

            public void DebugLog()
            {
                Log.Show(Log.REST_TASK_CHANNEL, "id: " + traceId);
                Log.Show(Log.REST_TASK_CHANNEL, "api_version: " + apiVersion);
                Log.Show(Log.REST_TASK_CHANNEL, "success: " + success);
                if (data != null)
                {
                    Log.Show(Log.REST_TASK_CHANNEL, "data: " + data.ToString());
                }
                if (error != null)
                {
                    Log.Show(Log.REST_TASK_CHANNEL, "error: " + error.ToString());
                }
            }
        }
    }
}
