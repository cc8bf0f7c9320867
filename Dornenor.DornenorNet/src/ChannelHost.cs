/*
 * Keeps a channel registered on its relay and hands incoming sessions to the caller. The
 * constructor connects and starts a worker thread that sends "create" with the channel and access
 * code, then pings and reads replies. Each "session" reply is paired over a new ChannelClient
 * connection, and that socket is queued for PollNewConnection under a lock. Dispose ends the
 * worker through _stop and _event. Any error closes the host socket, and the loop reconnects after
 * a growing delay.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Lansatia.Base;

namespace Dornenor.DornenorNet {
	public class ChannelHost {
		private readonly string _channel;
		private readonly string _accessCode;
		private readonly string _relay;
		private readonly Thread _hostConnectionWorker;
		private readonly ManualResetEvent _event = new ManualResetEvent(false);
		private readonly Queue<TcpClient> _newSessions = new Queue<TcpClient>();
		private bool _stop;
		private TcpClient _hostSocket;

		public ChannelHost(string channel, string accessCode) {
			_channel = channel.ToLowerInvariant();
			// A blank code is replaced by a random GUID string.
			if (string.IsNullOrWhiteSpace(accessCode)) {
				_accessCode = Guid.NewGuid().ToString();
			} else {
				_accessCode = accessCode;
			}

			_relay = DornenorNetHelper.ParseRelayFromChannel(_channel);
			_hostSocket = DornenorNetHelper.MakeConnection(_relay, Constants.DefaultRelayPortNumber);

			_hostConnectionWorker = new Thread(HostWorker);
			_hostConnectionWorker.Start();
		}

		/// <summary>
		/// Setting the event cuts short a retry wait, and the inner loop checks _stop after each
		/// 100 ms sleep; Join then blocks until the worker ends.
		/// </summary>
		public void Dispose() {
			_stop = true;
			_event.Set();
			_hostConnectionWorker.Join();
		}

		/// <summary>
		/// Non-blocking: returns null when no session is waiting.
		/// </summary>
		public TcpClient PollNewConnection() {
			lock (_newSessions) {
				if (_newSessions.Count == 0) {
					return null;
				}
				return _newSessions.Dequeue();
			}
		}

		private void HostWorker() {
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			try {
				var delay = 0;
				var buffer = new MemoryStream();

				for (;;) {
					// Waits the retry delay, which is zero on the first pass, unless Dispose sets
					// the event.
					_event.WaitOne(delay);
					_event.Reset();
					var loopBeginTime = DateTime.UtcNow;
					if (_stop) {
						break;
					}
					try {
						try {
							// The first pass reuses the constructor's socket; later passes
							// reconnect because the finally block nulls it.
							if (_hostSocket == null) {
								_hostSocket = DornenorNetHelper.MakeConnection(_relay, Constants.DefaultRelayPortNumber);
							}

							var cmd = new MemoryStream();
							cmd.WriteString("create");
							cmd.WriteString(_channel);
							cmd.WriteString(_accessCode);
							cmd.Flip();
							DornenorNetHelper.SendCommand(buffer, _hostSocket.Client, cmd);

							var pingBeginTime = DateTime.UtcNow;
							var lastPingTime = -1;
							while (!_stop) {
								// Index of the current ping interval. It starts at 0 against -1,
								// so a ping goes out at once; at 50 seconds with a 45-second
								// interval it becomes 1 and another ping is sent.
								var pingTime = (int)((DateTime.UtcNow - pingBeginTime).TotalSeconds / Constants.PingIntervalSeconds);
								if (pingTime != lastPingTime) {
									lastPingTime = pingTime;
									cmd.SetLength(0);
									cmd.WriteString("ping");
									cmd.Flip();
									DornenorNetHelper.SendCommand(buffer, _hostSocket.Client, cmd);
								}

								// Reading only when bytes are waiting keeps an idle socket from
								// stalling the ping timer and the _stop check.
								if (_hostSocket.Available > 0) {
									string responseCmd;
									string responseBody;
									DornenorNetHelper.ReceiveCommand(buffer, _hostSocket.Client, out responseCmd, out responseBody);
									if (responseCmd == "pong") {
										continue;
									}
									if (responseCmd == "close") {
										throw new DornenorNetException("Relay requested close. Reason:" + responseBody, responseBody);
									}
									if (responseCmd == "session") {
										try {
											var client = new ChannelClient(_channel, null, responseBody);
											var connection = client.SetupConnection();
											lock (_newSessions) {
												_newSessions.Enqueue(connection);
											}
										} catch (Exception ex) {
											Logger.LogException(ex);
										}
										continue;
									}
									throw new Exception("Unknown command: " + responseCmd + " body:" + responseBody);
								}
								Thread.Sleep(100);
							}
						} finally {
							if (_hostSocket != null) {
								_hostSocket.Close();
								_hostSocket = null;
							}
						}
					} catch (Exception ex) {
						Console.Error.WriteLine(ex);
						// Backoff: a pass that failed within the quick-error window adds
						// HostRetryDelayMillis, so delays run 1000, 2000 and so on up to 10000 ms.
						// A pass that ran longer resets the delay to zero.
						if ((DateTime.UtcNow - loopBeginTime).TotalSeconds > Constants.QuickHostErrorSeconds) {
							delay = 0;
						} else {
							delay = Math.Min(Constants.LongHostRetryDelayMillis, delay + Constants.HostRetryDelayMillis);
						}
					}
				}
			} catch (Exception ex) {
				Logger.LogCriticalException("NetServer.HostWorker exited with exception", ex);
			}
		}
	}
}
