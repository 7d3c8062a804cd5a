using System.Runtime.InteropServices;

namespace TORDALOR.CardPresent.API
{
    /// <summary>
    /// Defines the connection point for the CardPresentService
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("A9A6DD5A-2E94-44AF-9F9E-2B28886C6FD1")]
    public interface ICardPresentServiceEvents
    {
        /// <summary>
        /// Fires when the terminal status has been changed
        /// </summary>
        [DispId(1)]
        void OnStatusChanged();

        /// <summary>
        /// Fires when a Transaction response is received
        /// </summary>
        /// <param name="response">The response data</param>
        [DispId(2)]
        void OnTransactionResponseReceived(IApiDictionary response);

        /// <summary>
        /// Fires when a Batch response is received
        /// </summary>
        /// <param name="response">The response data</param>
        [DispId(3)]
        void OnBatchResponseReceived(IApiDictionary response);

        /// <summary>
        /// Fires when the reset request has been received/processed
        /// </summary>
        [DispId(4)]
        void OnReset();
    }
}
