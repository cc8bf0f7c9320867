/*
 * Opens a relay connection for one channel. SetupConnection then asks the relay to attach it:
 * "pair" sends a session id, and "join" sends a signed claim from the credentials. A single reply
 * decides the outcome, and on "connected" the caller owns the returned socket. Call
 * SetupConnection once per instance, since any other reply closes the socket and the join path
 * clears the credentials.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Lansatia.Base;
using Dornenor.Auth;

namespace Dornenor.DornenorNet {
	public class ChannelClient {
		private readonly string _channel;
		private readonly string _session;
		private readonly TcpClient _tcpSocket;
		private ClientAuth _credentials;

		public ChannelClient(string channel, ClientAuth credentials, string session) {
			_channel = channel.ToLowerInvariant();
			_session = session;
			_credentials = credentials;

			// Comparing the two null tests rejects both-null and both-set, so exactly one mode is
			// chosen.
			if ((_session == null) == (_credentials == null)) {
				throw new ArgumentException("Either provide a session to join or provde credentials");
			}

			if (_credentials != null && !_credentials.ValidCredentials()) {
				throw new AuthException("Not logged in.");
			}

			// The relay host comes from the channel's suffix, as ParseRelayFromChannel derives it.
			var relay = DornenorNetHelper.ParseRelayFromChannel(_channel);
			_tcpSocket = DornenorNetHelper.MakeConnection(relay, Constants.DefaultRelayPortNumber);
		}

		public TcpClient SetupConnection() {
			var buffer = new MemoryStream();
			var cmd = new MemoryStream();

			if (_session != null) {
				cmd.WriteString("pair");
				cmd.WriteString(_channel);
				cmd.WriteString(_session);
			} else {
				cmd.WriteString("join");
				_credentials.WriteServerSignedPublicClaim(cmd);
				_credentials = null; //burn it after reading
				cmd.WriteString(_channel);
			}
			cmd.Flip();
			DornenorNetHelper.SendCommand(buffer, _tcpSocket.Client, cmd);

			string responseCmd;
			string responseBody;
			DornenorNetHelper.ReceiveCommand(buffer, _tcpSocket.Client, out responseCmd, out responseBody);

			// Only "connected" hands over the socket; any other reply closes it and raises.
			if (responseCmd == "connected") {
				return _tcpSocket;
			}
			_tcpSocket.Close();
			if (responseCmd == "close") {
				throw new DornenorNetException("Relay requested close. Reason:" + responseBody, responseBody);
			}

			throw new Exception("Unknown command: " + responseCmd + " body:" + responseBody);
		}
	}
}
