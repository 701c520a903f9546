/*
 * Callback contract for reporting how a Server.Accessor connection ended: it finished with a
 * response and raw data, or it failed with an error response.
 */
namespace FXCore {
    public interface AccessorMonitor {
        void notifyConnectionFinished(Server.Accessor accessor, Network.Response response, byte[] netData);
        void notifyConnectionFailed(Server.Accessor accessor, Network.Response error);
    }
}
