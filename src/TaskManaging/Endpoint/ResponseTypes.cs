using System;
using System.Text;

namespace Quavinix
{
    public class IResponseData
    {
        public string kind = string.Empty;

        public IResponseData() { }
    }

    /// <summary>
    /// Object retrieved from HTTP requests. 
    /// All fields can be null, in the event that there is an error.
    /// </summary>
    public class GenericResponse : IResponseData
    {
        /// <summary>
        /// Empty by default, but a JSON null in the body replaces the default with null.
        /// </summary>
        public string etag = string.Empty;
        public string updated = string.Empty;
        public string id = string.Empty;

        public GenericResponse() { }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("kind: {0}, etag: {1}, updated: {2}, id: {3}", kind, etag, updated, id);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Object retrieved from HTTP requests.
    /// </summary>
    public class ResponseError : IResponseData
    {
        public string code = string.Empty;
        public string message = string.Empty;

        /// <summary>
        /// kind defaults to "error"; a kind value in the body overwrites it.
        /// </summary>
        public ResponseError() { kind = "error"; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("code: {0}, message: {1}", code, message);
            return sb.ToString();
        }
    }
}
