using System;

namespace Welberel.Network
{
    /// <summary>
    /// Receives notifications of whether a Droplr handshake completed successfully or not
    /// </summary>
    public interface IDroplrHandshakeListener
    {
        /// <summary>
        /// Self-explanatory. The handshake was successful
        /// </summary>
        void HandshakeComplete(DroplrHandshakeHelper helper, string apiKey);

        /// <summary>
        /// The handshake was unsuccessful
        /// </summary>
        void HandshakeFailed(DroplrHandshakeHelper helper, Exception e);
    }
}
