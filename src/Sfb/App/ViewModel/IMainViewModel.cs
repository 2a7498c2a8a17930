using CommonLib.Helper;
using System;

namespace Sfb.App.ViewModel
{
    /// <summary>
    /// There are two ways to connect: directly with an address, port and password, or
    /// asynchronously by user and course, where reason defaults to PrimaryStudent. Results are
    /// reported through the Connected, Disconnected and ConnectionError events rather than return
    /// values.
    /// </summary>
    public interface IMainViewModel
    {
        /// <summary>
        /// Event fired when the Jalvino run is connected
        /// </summary>
        event EventHandler Connected;
        /// <summary>
        /// Event fired when the Jalvino run is disconnected
        /// </summary>
        event EventHandler Disconnected;
        /// <summary>
        /// Event fired when there is an error with the connection
        /// </summary>
        event EventHandler<GenericEventArgs<string>> ConnectionError;
        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="vmPort"></param>
        /// <param name="vmPassword"></param>
        /// <param name="vmCursorLocal"></param>
        void Connect(string vmAddress, int vmPort, string vmPassword, bool vmCursorLocal);
        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="courseOid"></param>
        /// <param name="softwarePrefix"></param>
        /// <param name="publisherPrefix"></param>
        System.Threading.Tasks.Task Connect(string userName, int courseOid, string softwarePrefix, string publisherPrefix, Sfb.VCloud.VmAllocationReason reason = Sfb.VCloud.VmAllocationReason.PrimaryStudent);
        /// <summary>
        /// Disconnect
        /// </summary>
        /// <param name="release">If true, it will release the connection</param>
        /// <param name="asyncCallback">Async callback once finished</param>
        /// <param name="quiet">Suppress messages after disconnection</param>
        void Disconnect(bool release, Action asyncCallback, bool quiet);

        /// <summary>
        /// Called when window title changes
        /// </summary>
        void OnWindowTitleChanged();

        void StartKeepAlive();
    }
}
