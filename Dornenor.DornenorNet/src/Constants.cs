/*
 * Shared tuning values for the relay classes: relay port, host retry backoff, ping interval and
 * the largest accepted frame payload.
 */
namespace Dornenor.DornenorNet {
	public class Constants {
		public static int DefaultRelayPortNumber = 38465;
		public static int HostRetryDelayMillis = 1000;
		public static int LongHostRetryDelayMillis = 10000;
		public static double QuickHostErrorSeconds = 60;
		public static double PingIntervalSeconds = 45;
		public static int MaxMessageSize = 65536;
	}
}
