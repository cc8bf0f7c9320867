// Stand-in for Open.NAT (Open.Nat.dll), the UPnP/PMP port-mapping library, with the members the
// launcher's server box calls. Mapping a port needs a router on the network; there is none here,
// so discovery always ends in NatDeviceNotFoundException and no NatDevice is ever handed out.
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Open.Nat
{
    [Flags]
    public enum PortMapper
    {
        Pmp = 1,
        Upnp = 2
    }

    public enum Protocol
    {
        Tcp,
        Udp
    }

    public class Mapping
    {
        public Mapping(Protocol protocol, int privatePort, int publicPort, int lifetime, string description)
        {
            Protocol = protocol;
            PrivatePort = privatePort;
            PublicPort = publicPort;
            Lifetime = lifetime;
            Description = description;
        }

        public Protocol Protocol { get; private set; }
        public int PrivatePort { get; private set; }
        public int PublicPort { get; private set; }
        public int Lifetime { get; private set; }
        public string Description { get; private set; }
    }

    /// <summary>A router found by discovery (none is, here).</summary>
    public abstract class NatDevice
    {
        public abstract Task<Mapping> GetSpecificMappingAsync(Protocol protocol, int port);
        public abstract Task CreatePortMapAsync(Mapping mapping);
        public abstract Task DeletePortMapAsync(Mapping mapping);
        public abstract Task<IPAddress> GetExternalIPAsync();
    }

    public class NatDeviceNotFoundException : Exception
    {
        public NatDeviceNotFoundException()
            : base("No NAT device found.")
        {
        }
    }

    public class NatDiscoverer
    {
        public static readonly TraceSource TraceSource = new TraceSource("Open.NAT");

        /// <summary>Finds no device: the task fails with NatDeviceNotFoundException.</summary>
        public Task<NatDevice> DiscoverDeviceAsync(PortMapper portMapper, CancellationTokenSource cancellationTokenSource)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Searching for a {0} device: there is none.", portMapper);
            var result = new TaskCompletionSource<NatDevice>();
            result.SetException(new NatDeviceNotFoundException());
            return result.Task;
        }
    }
}
