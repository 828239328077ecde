namespace Quavinix
{
    /// <summary>
    /// Handles the data of a server response of one kind, as registered with DataManager.RegisterRawDataHandler.
    /// </summary>
    public interface IEndpointPayloadHandler
    {
        /// <summary>
        /// Called with response data of the kind this handler was registered for.
        /// </summary>
        void HandlePayload(IResponseData payload);
    }
}
