/*
 * Named two-way line channel between application code and the remote client. The application
 * writes outbound lines, which consolePoll drains, and reads inbound lines, which addConsoleLine
 * fills. Fetch keeps one shared instance per id in a static dictionary, and creating an instance
 * registers its id with the Connector singleton.
 */
using Lansatia.Base;

namespace Dornenor.ValueSource {
    public sealed class RemoteConsole {
        private readonly LockedQueue<string> _outbound = new LockedQueue<string>();
        private readonly LockedQueue<string> _inbound = new LockedQueue<string>();

        /// <summary>
        /// Private, so instances come only from Fetch; registering here makes the next list or poll
        /// report the id and lets the connector route lines for it.
        /// </summary>
        private RemoteConsole(string id, Connector connector) {
            Id = id;
            connector.RegisterConsole(id, this);
        }

        public string Id { get; private set; }

        private static readonly LockedDictionary<string, RemoteConsole> Consoles = new LockedDictionary<string, RemoteConsole>();

        /// <summary>
        /// Losing a TryAdd race returns the instance that won. The losing instance has still
        /// registered itself with the connector, so the winner registers again after it and its
        /// id may be listed twice.
        /// </summary>
        public static RemoteConsole Fetch(string id) {
            RemoteConsole console;
            if (!Consoles.TryGetValue(id, out console)) {
                console = new RemoteConsole(id, Connector.Instance);
                if (!Consoles.TryAdd(id, console)) {
                    Consoles.TryGetValue(id, out console);
                    Connector.Instance.RegisterConsole(id, console);
                }
            }
            return console;
        }

        public void AddOutboundLine(string line) {
            _outbound.Enqueue(line);
        }

        public void AddInboundLine(string line) {
            _inbound.Enqueue(line);
        }

        public bool DequeueOutboundLine(out string line) {
            if (_outbound.TryDequeue(out line)) {
                return true;
            }

            // Sets null explicitly when the queue is empty, so callers get a defined value.
            line = null;
            return false;
        }

        public bool DequeueInboundLine(out string line) {
            if (_inbound.TryDequeue(out line)) {
                return true;
            }

            line = null;
            return false;
        }
    }
}
