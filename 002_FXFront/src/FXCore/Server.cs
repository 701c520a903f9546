/*
 * Declares a URL wrapper, a two-value network response code, and an abstract server accessor that
 * sends a message to a URL, can be cancelled and keeps the monitor given at construction.
 */
using Newtonsoft.Json;

namespace FXCore
{
    public struct Network
    {
        public struct Url
        {
            public readonly string url;

            public Url(string url)
            {
                this.url = url;
            }
        }

        public enum Response
        {
            done,
            errorAny
        }
    }

    public class Server
    {
        public abstract class Accessor
        {
            public readonly AccessorMonitor monitor;

            public abstract bool request(Network.Url url, string message);

            public abstract void cancel();

            protected Accessor(AccessorMonitor monitor)
            {
                this.monitor = monitor;
            }
        }
    }
}
