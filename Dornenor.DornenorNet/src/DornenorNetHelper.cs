/*
 * Maps a channel name to its relay host, checks channel names, opens TCP connections, and sends
 * and receives length-prefixed command frames. Both frame methods use a caller-owned MemoryStream
 * as scratch space and leave it empty on success.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Lansatia.Base;

namespace Dornenor.DornenorNet {
	public class DornenorNetHelper {
		/// <summary>
		/// The authority is everything after the first '!', which needs at least one character
		/// before it. It must be 1 to 8 digits or lowercase letters, so "game!ab1" gives "ab1" and
		/// uppercase is rejected.
		/// </summary>
		public static string ParseRelayFromChannel(string channel) {
			var at = channel.IndexOf('!');
			if (at < 1) {
				throw new Exception("Invalid channel name.");
			}
			var authority = channel.Substring(at + 1);
			if (authority.Length == 0 || authority.Length > 8) {
				throw new Exception("Invalid channel name.");
			}
			for (var i = 0; i < authority.Length; i++) {
				if (authority[i] < '0' || authority[i] > '9') {
					if (authority[i] < 'a' || authority[i] > 'z') {
						throw new Exception("Invalid channel name.");
					}
				}
			}

			if (authority == "lo") {
				return "localhost";
			}
			return "relay-" + authority + ".gamerelay.example";
		}

		/// <summary>
		/// Returns false instead of throwing. It needs at least four characters before the first
		/// '!' and an authority of 1 to 8 characters. Every character must be a letter, digit, '-'
		/// or '_', apart from that first '!'.
		/// </summary>
		public static bool IsValidChannel(string channel) {
			if (string.IsNullOrWhiteSpace(channel)) {
				return false;
			}
			var at = channel.IndexOf('!');
			if (at < 4) {
				return false;
			}
			var authority = channel.Substring(at + 1);
			if (authority.Length == 0 || authority.Length > 8) {
				return false;
			}
			for (var i = 0; i < channel.Length; i++) {
				if (channel[i] < '0' || channel[i] > '9') {
					if (channel[i] < 'a' || channel[i] > 'z') {
						if (channel[i] < 'A' || channel[i] > 'Z') {
							if (channel[i] != '-' && channel[i] != '_') {
								if (channel[i] != '!' || i != at) {
									return false;
								}
							}
						}
					}
				}
			}
			return true;
		}

		public static TcpClient MakeConnection(string address, int defaultPort) {
			TcpClient client = null;
			try {
				bool hadScheme;
				string scheme;
				string host;
				int port;
				AddressFamily family;
				System.Net.IPAddress ipAddr;
				address.ProcessAddress(defaultPort, out scheme, out host, out port, out hadScheme, out family, out ipAddr);
				if (scheme != "tcp") {
					throw new ArgumentException("Unsupported protocol '" + scheme + "'");
				}

				client = new TcpClient(family);
				// DualMode lets an IPv6 socket also reach IPv4 addresses, and NoDelay sends small
				// frames without waiting to batch them.
				if (family == AddressFamily.InterNetworkV6) {
					client.Client.DualMode = true;
				}
				client.Client.NoDelay = true;
				client.Connect(ipAddr, port);

				return client;
			} catch (Exception ex) {
				client?.Close();
				throw new Exception("Failed to connect to: '" + address + "' " + ex.Message);
			}
		}

		public static void SendCommand(MemoryStream buffer, Socket socket, MemoryStream cmd) {
			// Frame layout: a four-byte length, then the command bytes. The -1 holds the place
			// until it is overwritten with the total minus those four bytes.
			buffer.WriteInt(-1);
			cmd.CopyToMemoryStream(buffer);
			buffer.Flip();
			buffer.WriteInt((int)buffer.Length - 4);

			buffer.Position = 0;
			var bytesTotal = (int)buffer.Length;
			var offset = 0;
			// Send can accept fewer bytes than asked, so the loop advances offset until the whole
			// frame is out.
			while (bytesTotal > 0) {
				var bytesSent = socket.Send(buffer.GetBuffer(), offset, bytesTotal, SocketFlags.None);
				if (bytesSent < 0) {
					throw new Exception("Error while sending.");
				}
				if (bytesSent == 0 && !socket.Connected) {
					throw new Exception("Disconnected");
				}
				offset += bytesSent;
				bytesTotal -= bytesSent;
			}
			buffer.SetLength(0);
		}

		public static void ReceiveCommand(MemoryStream buffer, Socket socket, out string command, out string body) {
			var offset = 0;
			var bytesTotal = 4;
			// Sizing the stream first makes GetBuffer large enough to receive into.
			buffer.SetLength(bytesTotal);
			while (bytesTotal > 0) {
				var bytesGotten = socket.Receive(buffer.GetBuffer(), offset, bytesTotal, SocketFlags.None);
				if (bytesGotten < 0) {
					throw new Exception("Error while receiving.");
				}
				if (bytesGotten == 0) {
					throw new Exception("Disconnected");
				}
				offset += bytesGotten;
				bytesTotal -= bytesGotten;
			}

			bytesTotal = buffer.ReadInt();
			// Values below zero or above MaxMessageSize are rejected before the buffer is grown;
			// 70000 against 65536 would throw.
			if (bytesTotal < 0 || bytesTotal > Constants.MaxMessageSize) {
				throw new Exception("Malformed message.");
			}
			buffer.Position = 0;
			buffer.SetLength(bytesTotal);

			offset = 0;
			while (bytesTotal > 0) {
				var bytesGotten = socket.Receive(buffer.GetBuffer(), offset, bytesTotal, SocketFlags.None);
				if (bytesGotten < 0) {
					throw new Exception("Error while receiving.");
				}
				if (bytesGotten == 0) {
					throw new Exception("Disconnected");
				}
				offset += bytesGotten;
				bytesTotal -= bytesGotten;
			}
			// The payload holds two strings: the command name, then its body.
			command = buffer.ReadString();
			body = buffer.ReadString();
			buffer.SetLength(0);
		}
	}
}
