using Welberel.Util;

namespace Welberel.Network
{
    /// <summary>
    /// Notified when a newer application version is found.
    /// </summary>
    interface IApplicationUpdateEventListener
    {
        /// <summary>
        /// An update to welberel has been found
        /// </summary>
        void UpdateAvailable(Version version);
    }
}
