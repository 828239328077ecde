namespace Quavinix
{
    /// <summary>
    /// The HTTP method of a REST request.
    /// </summary>
    public enum RESTRequestType
    {
        /// <summary>
        /// Only these four HTTP methods can be expressed for a REST request.
        /// </summary>
        GET,
        POST,
        PUT,
        DELETE
    }
}
