/*
 * Serves a local request-reply endpoint through which an outside client lists tunable numeric
 * values and text consoles, changes values and exchanges console lines. Application threads call
 * Register and RegisterConsole. These push onto locked queues and store the Context or
 * RemoteConsole under its group or id. A single background thread, started by the constructor,
 * receives each request, passes it to Handle and sends the reply. Handle drains the queues into
 * _known and _knownConsoles, which only that thread touches, and routes set and console commands
 * to the stored objects under their dictionary locks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using Lansatia.Base;
using NetMQ;
using NetMQ.Sockets;

namespace Dornenor.ValueSource {
    internal sealed class Connector {
        /// <summary>
        /// Guards lazy creation in Instance, so concurrent first callers share one Connector and
        /// therefore one worker thread on the port.
        /// </summary>
        private static readonly object InstanceLocker = new object();
        private static Connector _instance;

        /// <summary>
        /// Maps each group to the Context last registered for it; the worker reads it for set
        /// commands, so every access is locked.
        /// </summary>
        private readonly Dictionary<string, Context> _contexts = new Dictionary<string, Context>();
        /// <summary>
        /// Registrations not yet reported to a client; application threads fill it, and list or
        /// poll drains it.
        /// </summary>
        private readonly LockedQueue<Registration> _registrations = new LockedQueue<Registration>();

        /// <summary>
        /// Every registration seen so far, in arrival order; only the worker thread touches it,
        /// which is why it has no lock.
        /// </summary>
        private readonly List<Registration> _known = new List<Registration>();

        private readonly Dictionary<string, RemoteConsole> _consoles = new Dictionary<string, RemoteConsole>();
        /// <summary>
        /// Console ids waiting to be reported, drained into _knownConsoles the same way as
        /// _registrations.
        /// </summary>
        private readonly LockedQueue<string> _consoleRegistrations = new LockedQueue<string>();

        private readonly List<string> _knownConsoles = new List<string>();

        /// <summary>
        /// Each construction starts its own background worker, which does not keep the process
        /// alive and binds the fixed port.
        /// </summary>
        public Connector() {
            var worker = new Thread(Worker) {
                IsBackground = true
            };
            worker.Start();
        }

        internal static Connector Instance {
            get {
                lock (InstanceLocker) {
                    if (_instance == null) {
                        _instance = new Connector();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Queues the registration for the next list or poll and lets later set commands for this
        /// group reach context; a repeated group replaces the earlier context.
        /// </summary>
        public void Register(Context context, string group, string key, double value, double min, double max) {
            _registrations.Enqueue(new Registration(group, key, value, min, max));
            lock (_contexts) {
                _contexts[group] = context;
            }
        }

        public void RegisterConsole(string id, RemoteConsole console) {
            _consoleRegistrations.Enqueue(id);
            lock (_consoles) {
                _consoles[id] = console;
            }
        }

        /// <summary>
        /// On the .NET Framework this attribute lets the catch blocks here also catch
        /// corrupted-state exceptions such as access violations, so they reach the logger.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private void Worker() {
            // Fixes this thread's culture, so culture-sensitive number and text formatting during
            // request handling does not depend on the machine locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

            try {
                    using (var server = new RouterSocket()) {
                        // Loopback only, so only processes on this machine can connect.
                        server.Bind("tcp://127.0.0.1:5677");

                        // Both streams are reused for every request and cleared at the top of each
                        // loop.
                        var requestStream = new MemoryStream();
                        var responseStream = new MemoryStream();
                        while (true) {
                            requestStream.SetLength(0);
                            responseStream.SetLength(0);

                            // A RouterSocket delivers the sender's identity frame first; the next
                            // two frames are taken as header and payload, so each request is
                            // expected to be exactly two frames.
                            var routing = server.ReceiveFrameBytes();
                            var header = server.ReceiveFrameBytes();

                            var payload = server.ReceiveFrameBytes();

                            requestStream.Write(payload, 0, payload.Length);
                            // Failures while decoding or handling are logged and the loop goes on.
                            // WriteFull is never reached in that case, so the reply goes out with
                            // an empty body; an unknown group or console id ends this way.
                            try {
                                var requestBlob = BlobAllocator.Blob(false);
                                requestStream.Seek(0, SeekOrigin.Begin);
                                requestBlob.Read(requestStream);
                                var responseBlob = Handle(requestBlob);
                                Blob.Deallocate(ref requestBlob);
                                responseBlob.WriteFull(responseStream);
                                Blob.Deallocate(ref responseBlob);
                            } catch (Exception e) {
                                Logger.LogException(e);
                            }
                            // The identity and header frames are echoed so the router returns the
                            // reply to the requesting peer; GetBuffer avoids a copy, and the
                            // length cuts off its unused capacity.
                            server.SendMoreFrame(routing, routing.Length);
                            server.SendMoreFrame(header, header.Length);
                            server.SendFrame(responseStream.GetBuffer(), (int)responseStream.Length);

                        }
                    }
            } catch (Exception e) {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Answers one request on the worker thread. Each command is tested by its own if, so an
        /// unknown or missing command returns an empty result blob.
        /// </summary>
        private Blob Handle(Blob request) {
            var result = BlobAllocator.Blob(true);

            var command = request.GetString("command");
            // list first takes in pending registrations and then reports everything known, so its
            // reply holds the full set, including entries that poll already sent.
            if (command == "list") {
                Registration registration;
                while (_registrations.TryDequeue(out registration)) {
                    _known.Add(registration);
                }
                string consoleReg;
                while (_consoleRegistrations.TryDequeue(out consoleReg)) {
                    _knownConsoles.Add(consoleReg);
                }
                var list = result.FetchList("list");
                foreach (var entry in _known) {
                    var listEntry = BlobAllocator.ListEntry();
                    list.Add(listEntry);
                    var listEntryBlob = listEntry.Blob();
                    listEntryBlob.SetString("group", entry.Group);
                    listEntryBlob.SetString("key", entry.Key);
                    listEntryBlob.SetDouble("value", entry.Value);
                    listEntryBlob.SetDouble("min", entry.Min);
                    listEntryBlob.SetDouble("max", entry.Max);
                }
                var consoles = result.FetchList("consoles");
                foreach (var id in _knownConsoles) {
                    var listEntry = BlobAllocator.ListEntry();
                    consoles.Add(listEntry);
                    var listEntryBlob = listEntry.Blob();
                    listEntryBlob.SetString("id", id);
                }
            }

            // poll reports only registrations queued since the last list or poll and adds them to
            // _known, so a later list still includes them. Example: after keys a and b are
            // registered, poll returns both, a second poll returns none, and list returns both.
            if (command == "poll") {
                var list = result.FetchList("list");
                Registration entry;
                while (_registrations.TryDequeue(out entry)) {
                    _known.Add(entry);

                    var listEntry = BlobAllocator.ListEntry();
                    list.Add(listEntry);
                    var listEntryBlob = listEntry.Blob();
                    listEntryBlob.SetString("group", entry.Group);
                    listEntryBlob.SetString("key", entry.Key);
                    listEntryBlob.SetDouble("value", entry.Value);
                    listEntryBlob.SetDouble("min", entry.Min);
                    listEntryBlob.SetDouble("max", entry.Max);
                }
                var consoles = result.FetchList("consoles");
                string consoleReg;
                while (_consoleRegistrations.TryDequeue(out consoleReg)) {
                    _knownConsoles.Add(consoleReg);
                    var listEntry = BlobAllocator.ListEntry();
                    consoles.Add(listEntry);
                    var listEntryBlob = listEntry.Blob();
                    listEntryBlob.SetString("id", consoleReg);
                }
            }

            // Looks up the Context for the group and stores the value, which that Context's Read
            // then returns in place of its default.
            if (command == "set") {
                var group = request.GetString("group");
                var key = request.GetString("key");
                var value = request.GetDouble("value");
                Context context;
                lock (_contexts) {
                    context = _contexts[group];
                }
                context.Write(key, value);
            }

            // Hands the line to the console's inbound queue, where application code picks it up
            // with DequeueInboundLine.
            if (command == "addConsoleLine") {
                var consoleId = request.GetString("id");
                var line = request.GetString("line");
                lock (_consoles) {
                    _consoles[consoleId].AddInboundLine(line);
                }
            }

            // Drains the outbound queue of every console and tags each line with its console id;
            // dequeued lines are not kept, so each line is sent once.
            if (command == "consolePoll") {
                var lines = result.FetchList("consoleLines");
                lock (_consoles) {
                    foreach (var pair in _consoles) {
                        string line;
                        while (pair.Value.DequeueOutboundLine(out line)) {
                            var listEntry = BlobAllocator.ListEntry();
                            lines.Add(listEntry);
                            var listEntryBlob = listEntry.Blob();
                            listEntryBlob.SetString("id", pair.Key);
                            listEntryBlob.SetString("line", line);
                        }
                    }
                }
            }

            return result;
        }
    }
}
