/*
 * Shows a dialog that collects server settings, checks them again on every text change, and starts
 * the server executable with arguments built from the current control values. The port test runs
 * from the Test button through TestPortAsync into TestPortAsyncWork. That method can add a UPnP
 * mapping, then connects to the listing server, listens on the chosen port and sends a
 * length-prefixed ping. It answers the listing server's connect-back and then reads a verdict on
 * the first connection. TestPortAsync turns the outcome into status text and fills the address
 * boxes through a fallback chain. Two flags link the pieces: _cancelPortTest, set when the dialog
 * closes and checked between test steps, and _portTestRunning, which stops ValidateButtonState
 * from re-enabling the Test button during a test.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dornenor.ToolUtilities.Forms;
using Open.Nat;
using Lansatia.Base;

namespace Dornenor.Launcher {
	/// <summary>
	/// Apart from the two port-test flags, no setting is stored in fields; the properties read the
	/// controls each time they are used, so they reflect the current text.
	/// </summary>
	public class CreateServerBox : Form {
		/// <summary>
		/// Thrown inside TestPortAsyncWork when _cancelPortTest is found set; TestPortAsync
		/// recognises it after unwrapping and returns without touching the status label.
		/// </summary>
		private class CancelException : Exception {
		}

		/// <summary>
		/// Selects the status label's background colour in UpdateTestStatus: green, red or white.
		/// </summary>
		internal enum MessageState {
			Success,
			Fail,
			Neutral
		}

		#region Fields
		/// <summary>
		/// Sets both the receive buffer sizes and the largest frame ReadStream accepts, so a frame
		/// claiming more than this throws before any payload is read.
		/// </summary>
		private const int ListingServerBufferSize = 4096;
		/// <summary>
		/// From Dornenor.Launcher.exe.config (ListingServerHostname, ListingServerPort); the values
		/// here when unset.
		/// </summary>
		public static string ListingServerHostname = ConfigurationManager.AppSettings["ListingServerHostname"] ?? "listing.example";
		/// <summary>
		/// Used when the port box is empty or unusable; when ServerPort equals it, the displayed
		/// addresses leave out the port suffix.
		/// </summary>
		private const ushort DefaultServerPortNumber = 38465;
		/// <summary>
		/// Parsed once when the type initialises; a configured value that is not an integer makes
		/// int.Parse throw, and the type then fails to initialise.
		/// </summary>
		public static int ListingServerPortNumber = int.Parse(ConfigurationManager.AppSettings["ListingServerPort"] ?? "38464", CultureInfo.InvariantCulture);
		/// <summary>
		/// 150 seconds, used for the socket timeouts and the connect wait.
		/// </summary>
		private const int ClientSendRecvTimeout = 150000; //timeout in ms
		/// <summary>
		/// Set by the Closed handler and not reset anywhere here, so once the dialog has closed
		/// every later test step stops.
		/// </summary>
		private bool _cancelPortTest;
		/// <summary>
		/// True from the Test button click until TestPortAsync's finally block; ValidateButtonState
		/// reads it so that text edits during a test cannot re-enable the button.
		/// </summary>
		private bool _portTestRunning;
		/// <summary>
		/// Shared by the UPnP forwarding step in TestPortAsyncWork and the external-address
		/// fallback in TestPortAsync.
		/// </summary>
		private readonly NatDiscoverer _natDiscoverer = new NatDiscoverer();

		/// <summary>
		/// Assigned only by the static constructor.
		/// </summary>
		public static readonly bool GogBuild;
		private const string GogPlatformSwitchFlagFile = "gogplatform.txt";
		#endregion

		/// <summary>
		/// InitializeComponent has to run first, because the cue banner and the event hooks below
		/// use the controls it creates.
		/// </summary>
		public CreateServerBox() {
			InitializeComponent();
			this.SetTextBoxCueBanner(portTextBox, DefaultServerPortNumber.ToString(CultureInfo.InvariantCulture));
			// Every step of a running port test checks this flag, so closing the dialog ends the
			// test quietly through CancelException.
			Closed += (sender, args) => _cancelPortTest = true;
			// The trace source is static and shared, so the listener added here is removed on
			// Dispose; without that, each dialog would leave one more console listener attached.
			NatDiscoverer.TraceSource.Switch.Level = SourceLevels.Verbose;
			var traceListener = new ConsoleTraceListener();
			NatDiscoverer.TraceSource.Listeners.Add(traceListener);
			Disposed += (sender, args) => NatDiscoverer.TraceSource.Listeners.Remove(traceListener);
		}

		#region Properties

		/// <summary>
		/// The Steam button is relabelled on Shown when this flag file exists in the working path.
		/// </summary>
		static CreateServerBox() {
			// Evaluated once, before the first dialog is created; creating or deleting the file
			// later has no effect in the same process.
			if (PathFacade.FileExists(GogPlatformSwitchFlagFile))
				GogBuild = true;
		}

		/// <summary>
		/// Read by StartServerButton_Click for the upnp argument; TestPortAsyncWork reads the
		/// checkbox directly instead.
		/// </summary>
		public bool ForwardPortChecked {
			get { return forwardPortCheckBox.Checked; }
		}

		/// <summary>
		/// Both states are passed to the server, as --noPause=true or --noPause=false.
		/// </summary>
		public bool NoPauseChecked {
			get { return disablePauseCheckBox.Checked; }
		}

		/// <summary>
		/// Text that is empty, not a number, or below 1024 falls back to the default port. The cue
		/// banner shows that default.
		/// </summary>
		public ushort ServerPort {
			get {
				ushort resultValue;
				// ushort.TryParse rejects anything above 65535, so "70000" gives the default, as
				// does "abc"; "1024" passes both tests and is returned as is.
				if (ushort.TryParse(portTextBox.Text, out resultValue)
					&& resultValue >= 1024) {
					return resultValue;
				}
				return DefaultServerPortNumber;
			}
		}

		/// <summary>
		/// Null means neither On nor Off is selected, so no creative argument is passed and the
		/// server keeps its own setting.
		/// </summary>
		public bool? CreativeMode {
			get {
				bool? creativeMode = null;
				if (creativeOn.Checked) {
					creativeMode = true;
				} else if (creativeOff.Checked) {
					creativeMode = false;
				}
				return creativeMode;
			}
		}

		/// <summary>
		/// Never returns null; empty text gives "".
		/// </summary>
		public string StorageName {
			get {
				if (!string.IsNullOrEmpty(storageNameTextBox.Text)) {
					return storageNameTextBox.Text;
				}
				return "";
			}
		}
		#endregion

		/// <summary>
		/// Maps a listing-server code to text. Unknown codes are shown as they are.
		/// </summary>
		private static string ParseTestError(string code, ushort port) {
			// Called for the verdict code on the original connection, e.g. "fail.port" with port
			// 5000 gives "Invalid port number: 5000".
			switch (code) {
				case "OK":
					return "OK";
				case "fail.port":
					return "Invalid port number: " + port;
				case "fail.general":
					return "Connection test failed";
				default:
					return "Unknown error: " + code;
			}
		}

		private void UpdateTestStatus(string status, MessageState state) {
			// A port test can finish after the dialog closes. Updates to a disposed label are
			// dropped.
			if (testPortStatusLabel.Disposing || testPortStatusLabel.IsDisposed || Disposing || IsDisposed) {
				return;
			}
			// Invoke blocks the network code until the UI thread has applied the status.
			if (testPortStatusLabel.InvokeRequired) {
				testPortStatusLabel.Invoke((Action)(() => UpdateTestStatus(status, state)));
				return;
			}
			testPortStatusLabel.Text = status;
			// The default branch only throws for a value outside the three members, and each call
			// in this class passes one of them.
			switch (state) {
				case MessageState.Success:
					testPortStatusLabel.BackColor = System.Drawing.Color.LimeGreen;
					break;
				case MessageState.Fail:
					testPortStatusLabel.BackColor = System.Drawing.Color.IndianRed;
					break;
				case MessageState.Neutral:
					testPortStatusLabel.BackColor = System.Drawing.Color.White;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(state), state, null);
			}
		}

		/// <summary>
		/// Reads one frame: a 4-byte length in host byte order that counts itself, then the
		/// payload. A size of 12 means 8 payload bytes follow. Sizes below 4 or above 4096 throw.
		/// The payload is read straight into the stream's buffer, and the position stays at 0, so
		/// callers read from the payload's start.
		/// </summary>
		private static MemoryStream ReadStream(Stream stream) {
			byte[] messageSizeBytes = new byte[4];
			stream.ReadFull(messageSizeBytes, 0, 4);
			MemoryStream buffer = new MemoryStream();
			int messageSize = BitConverter.ToInt32(messageSizeBytes, 0);
			if (messageSize < 4 || messageSize > ListingServerBufferSize)
				throw new InvalidDataException("Invalid message size: " + messageSize);
			// A size of exactly 4 leaves an empty stream with no payload to read.
			buffer.SetLength(messageSize - 4);
			byte[] bbuffer = buffer.GetBuffer();
			stream.ReadFull(bbuffer, 0, (int)buffer.Length);
			return buffer;
		}

		/// <summary>
		/// Quotes for the Windows command-line parser. Backslashes are doubled only when they come
		/// before a quote or the closing quote. For example, a\"b becomes "a\\\"b" and c:\d\
		/// becomes "c:\d\\", while a\b stays "a\b".
		/// </summary>
		private static string QuoteArgument(string value) {
			StringBuilder builder = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char c in value) {
				if (c == '\\') {
					// Backslashes are only counted here; how many get written depends on the
					// character that follows the run.
					backslashes++;
					continue;
				}
				// Before a quote, a run of n becomes 2n+1 backslashes: n pairs for the literal
				// backslashes plus one escaping the quote. Before any other character the run is
				// written unchanged.
				builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
				builder.Append(c);
				backslashes = 0;
			}
			// A trailing run is doubled because the closing quote follows it; e.g. two trailing
			// backslashes become four.
			builder.Append('\\', backslashes * 2);
			builder.Append('"');
			return builder.ToString();
		}

		/// <summary>
		/// Closing raises Closed, which also cancels a port test that is still running.
		/// </summary>
		private void CancelServerButton_Click(object sender, EventArgs e) {
			Close();
		}

		async private void TestPortButton_Click(object sender, EventArgs e) {
			// Disabled before awaiting; TestPortAsync's finally enables it again whatever the
			// outcome.
			TestPortButton.Enabled = false;
			// Set before the await so that ValidateButtonState, run from text-change handlers
			// during the test, keeps the button disabled.
			_portTestRunning = true;
			await TestPortAsync();
		}

		/// <summary>
		/// Runs on the UI thread; only the blocking socket waits inside TestPortAsyncWork are moved
		/// to pool threads.
		/// </summary>
		private async Task TestPortAsync() {
			//clear last address
			externalAddressTextBox.Text = "";

			// Holder lets TestPortAsyncWork hand back the address the listing server reported,
			// since async methods cannot take out or ref parameters.
			Holder<string> externalIpHolder = new Holder<string>("");
			try {
				await TestPortAsyncWork(externalIpHolder);
				// After the await the dialog may already be closed; the status update is skipped
				// then.
				if (Disposing || IsDisposed) {
					return;
				}
				UpdateTestStatus("Test successful", MessageState.Success);
			} catch (Exception error) {
				if (Disposing || IsDisposed) {
					return;
				}
				// CancelException means the dialog was closed, so nothing is shown.
				if (error is AggregateException && error.InnerException != null)
					error = error.InnerException;
				if (error is CancelException)
					return;
				// Socket-level errors are shown as unavailable without logging; any other failure,
				// including an error code from the listing server, is logged with its message.
				if (error is System.Net.Sockets.SocketException) {
					UpdateTestStatus("Test unavailable", MessageState.Fail);
				} else {
					UpdateTestStatus("Test failed", MessageState.Fail);
					Logger.WriteLine("Test failed.\nException code: " + error.Message);
				}
			} finally {
				// Runs on every outcome, so the button never stays disabled after a failed test.
				_portTestRunning = false;
				TestPortButton.Enabled = true;
			}

			// Address fallback order: the listing server's reply, then the UPnP gateway's external
			// IP, then the first IPv4 address of this host, and finally 127.0.0.1.
			string externalAddress=externalIpHolder.Value;

			// The fallback is reached only when the test was neither cancelled nor found the
			// dialog disposed, so a failed test still fills the address boxes.
			if (externalAddress == "") {
				try {
					// UPnP discovery gets five seconds before its token cancels; any failure,
					// including finding no gateway, is only written to the console and leaves the
					// address empty.
					var device = await _natDiscoverer.DiscoverDeviceAsync(PortMapper.Upnp, new CancellationTokenSource(5000));
					externalAddress = (await device.GetExternalIPAsync()).ToString();
				} catch (Exception e) {
					Console.WriteLine(e);
				}
			}

			if (externalAddress == "") {
				try {
					var hostName = Dns.GetHostName();
					if (!string.IsNullOrEmpty(hostName)) {
						// Takes the first IPv4 entry, so a host with only IPv6 addresses falls
						// through to 127.0.0.1.
						var ipAddress = Dns.GetHostEntry(hostName).AddressList.FirstOrDefault(i => i.AddressFamily == AddressFamily.InterNetwork);

						if (ipAddress != null) {
							externalAddress = ipAddress.ToString();
						}
					}
				} catch (Exception e) {
					Console.WriteLine(e);
				}
			}

			// Follows the same port-suffix rule as portTextBox_TextChanged.
			var localAddress = "localhost";

			if (externalAddress == "") {
				externalAddress = "127.0.0.1";
			}

			// The port is appended only when it is not the default.
			if (ServerPort != DefaultServerPortNumber) {
				// E.g. port 40000 turns localhost into localhost:40000; at the default port both
				// boxes show bare addresses.
				externalAddress += ":" + ServerPort;
				localAddress += ":" + ServerPort;
			}

			externalAddressTextBox.Text = externalAddress;
			localhostAddressTextBox.Text = localAddress;
		}

		/// <summary>
		/// Runs the reachability handshake and removes any mapping it added or adopted before
		/// returning. Failures in the connection phase, including cancellation, are collected and
		/// rethrown at the end, so the cleanup happens first.
		/// </summary>
		private async Task TestPortAsyncWork(Holder<string> externalIp) {
			// Read once so that the mapping, the listener and the ping all use the same port even
			// if the text box changes during the test.
			ushort serverPort = ServerPort;
			Exception error = null;
			NatDevice natDevice = null;
			bool forwardSuccess = false;
			Mapping portMapping = null;
			// A forwarding failure is only reported. The connection test still runs without the
			// mapping.
			try {
				if (forwardPortCheckBox.Checked) {
					UpdateTestStatus("Forwarding port", MessageState.Neutral);
					natDevice = await _natDiscoverer.DiscoverDeviceAsync(PortMapper.Upnp, new CancellationTokenSource(5000));
					// Looks for an existing TCP mapping on the same external port.
					var mapping = await natDevice.GetSpecificMappingAsync(Protocol.Tcp, serverPort);
					if (mapping == null) {
						// Only adds a mapping when none exists for this port. The lifetime is 0,
						// and the description marks it as the test's own.
						portMapping = new Mapping(Protocol.Tcp, serverPort, serverPort, 0, "DornenorServerTest");
						await natDevice.CreatePortMapAsync(portMapping);
						forwardSuccess = true;
					} else {
						// A mapping that carries the test's description is adopted and so deleted
						// at the end like a new one; a mapping with any other description is left
						// in place and not deleted.
						if (mapping.Description == "DornenorServerTest") {
							portMapping = mapping;
							forwardSuccess = true;
						}
					}
				}
				UpdateTestStatus("Connecting to server", MessageState.Neutral);

			} catch (Exception e) {
				Logger.WriteLine("Failed port forwarding: " + e.Message);
				UpdateTestStatus("Failed port forward", MessageState.Fail);
				// Makes the cleanup step skip deletion whenever this block failed.
				forwardSuccess = false;
			}
			try {
				// The timeouts apply to synchronous reads and writes; the using block disposes the
				// client on every exit, closing the listing-server connection.
				using (TcpClient clientSocket = new TcpClient { ReceiveBufferSize = ListingServerBufferSize, SendTimeout = ClientSendRecvTimeout, ReceiveTimeout = ClientSendRecvTimeout }) {
					if (_cancelPortTest)
						throw new CancelException();
					var connectTask = clientSocket.ConnectAsync(ListingServerHostname, ListingServerPortNumber);
					// ConnectAsync has no timeout of its own, so its task is waited on a pool
					// thread for up to 150 seconds while the UI thread stays free; a failed
					// connect makes Wait throw.
					bool result = await Task.Run(() => connectTask.Wait(ClientSendRecvTimeout));
					if (!result)
						throw new Exception("Listing server connect timeout");
					if (_cancelPortTest)
						throw new CancelException();
					UpdateTestStatus("Testing port: " + serverPort, MessageState.Neutral);
					// The listener must be started before the ping is sent, because the ping asks
					// the listing server to connect back to this port. If the port is already
					// bound, Start throws a SocketException, which is reported as "Test
					// unavailable".
					TcpListener testListener=new TcpListener(IPAddress.Any, serverPort);
					testListener.Server.ReceiveBufferSize = ListingServerBufferSize;
					testListener.Server.SendTimeout = ClientSendRecvTimeout;
					testListener.Server.ReceiveTimeout = ClientSendRecvTimeout;
					testListener.Start();
					// Used for the ping write and for the final verdict read, which happens only
					// after the listener has been stopped.
					NetworkStream stream = clientSocket.GetStream();
					try {
						// The length slot is written as 0 first, then overwritten once the total
						// size is known. The size includes the 4 bytes of the slot itself, as
						// ReadStream expects.
						MemoryStream outStream = new MemoryStream();
						outStream.WriteInt(0);
						outStream.WriteString("ping_v2");
						// After the command string, the payload carries the port the listing
						// server should connect back to.
						outStream.WriteInt(serverPort);

						outStream.Seek(0, SeekOrigin.Begin);
						outStream.WriteInt((int)outStream.Length);
						// GetBuffer can be longer than the data written, so only Length bytes are
						// sent.
						stream.Write(outStream.GetBuffer(), 0, (int)outStream.Length);
						stream.Flush();
						if (_cancelPortTest)
							throw new CancelException();
						UpdateTestStatus("Waiting for response", MessageState.Neutral);

						// pendingSeconds is shared across all retries, so the whole wait is at
						// most about 15 seconds, not 15 per accepted connection.
						int pendingSeconds = 0;
						// At most five accepted connections are examined; the loop ends after the
						// first one from the listing server's address has been handled, or on
						// timeout.
						for (int retries = 0; retries < 5; retries++) {
							//wait for connection
							bool timedOut = false;
							// Pending polls without blocking, so the loop sleeps a second between
							// polls and stays cancellable.
							while (!testListener.Pending()) {
								if (_cancelPortTest)
									throw new CancelException();
								// A timeout here is not an error in itself: the loop ends and the
								// verdict is still read from the original connection.
								if (pendingSeconds >= 15) {
									timedOut = true;
									break;
								}
								pendingSeconds++;
								await Task.Delay(1000);
							}
							if (timedOut)
								break;
							// Pending was just true, so a connection is queued and this accept
							// does not wait for a new caller.
							using (var testClient = testListener.AcceptTcpClient()) {
								if (_cancelPortTest)
									throw new CancelException();
								// Only a connection from the listing server's own address counts.
								// Any other caller is dropped, and that uses up one of the 5
								// retries.
								if (!((IPEndPoint)testClient.Client.RemoteEndPoint).Address.Equals(((IPEndPoint) clientSocket.Client.RemoteEndPoint).Address)) {
									Logger.WriteLine("Got connection from unexpected remote endpoint: " + ((IPEndPoint) testClient.Client.RemoteEndPoint).Address + " expected: " + ((IPEndPoint) clientSocket.Client.RemoteEndPoint).Address);
									continue;
								}
								NetworkStream testStream = testClient.GetStream();
								// ReadStream blocks on the socket, so it runs on a pool thread to
								// keep the UI responsive.
								var testInStream = await Task.Run(() => ReadStream(testStream));
								if (_cancelPortTest)
									throw new CancelException();
								// The first string of the connect-back frame must be "test.ok";
								// any other value ends the test with an error.
								string testCode = testInStream.ReadString();
								if (testCode != "test.ok")
									throw new Exception("Listing Server gave error: " + testCode);

								//stream responds with test.ok
								MemoryStream testOutStream = new MemoryStream();
								// Built the same way as the ping frame: a zero placeholder, then
								// the payload, then the real length written at offset 0.
								testOutStream.WriteInt(0);
								testOutStream.WriteString("test.ok");
								testOutStream.Seek(0, SeekOrigin.Begin);
								testOutStream.WriteInt((int) testOutStream.Length);
								testStream.Write(testOutStream.GetBuffer(), 0, (int) testOutStream.Length);
								testStream.Flush();
								if (_cancelPortTest)
									throw new CancelException();

								// Keeps the connection open for a second after the reply, before
								// dispose closes it.
								await Task.Delay(1000);
							}
							// Reached once a connection from the expected address has been
							// answered.
							break;
						}
					} finally {
						// Stops listening on every path out, including cancellation and errors, so
						// the port is released.
						testListener.Stop();
					}
					// The final verdict arrives on the original connection: "OK", then the
					// external address as seen by the listing server.
					var inStream = await Task.Run(() => ReadStream(stream));
					if (_cancelPortTest)
						throw new CancelException();
					string code = inStream.ReadString();
					if (code != "OK")
						throw new Exception("Listing Server gave error - " + ParseTestError(code, serverPort));

					// The second string of the verdict frame becomes the address that
					// TestPortAsync shows.
					externalIp.Value = inStream.ReadString();
				}
			} catch (Exception e) {
				// Kept rather than thrown, so the mapping cleanup below still runs.
				error = e;
			}
			//delete temporary mapping
			if (natDevice != null && forwardSuccess)
				await natDevice.DeletePortMapAsync(portMapping);

			// Wrapped so that TestPortAsync unwraps exactly one level to find CancelException or
			// SocketException.
			if (error != null)
				throw new AggregateException("Failure", error);
		}

		/// <summary>
		/// Builds a single argument string from the current control values; each argument starts
		/// with a space, and empty optional values add nothing. E.g. UPnP on, pausing allowed, the
		/// default creative choice, port 40000 and no other text give --upnp=true --port=40000
		/// --noPause=false, followed by the world size and farm count.
		/// </summary>
		private void StartServerButton_Click(object sender, EventArgs e) {
			string serverPath = PathFacade.GetFullPath("Dornenor.Server.exe");
			// When running from a debug build folder, the path is redirected to the sibling
			// project's output.
			if (serverPath.Contains("Dornenor.ServerWizard\\bin\\Debug")) {
				serverPath = serverPath.Replace("Dornenor.ServerWizard", "Dornenor.Server");
			}
			if (PathFacade.FileExists(serverPath)) {
				string upnpArg = ForwardPortChecked ? " --upnp=true" : " --upnp=false";
				string pauseArg = NoPauseChecked ? " --noPause=true" : " --noPause=false";
				string worldPropertiesArg = "";
				string storageArg = "";
				if (!string.IsNullOrEmpty(StorageName))
					storageArg = " --storage=\"" + StorageName + "\"";
				string portArg = " --port=" + ServerPort;
				string passwordArg = "";
				// The password and seed are free text and may hold spaces or quotes, so they go
				// through QuoteArgument.
				if (!passwordTextBox.Text.IsNullOrEmpty())
					passwordArg = " --password=" + QuoteArgument(passwordTextBox.Text);
				string playerLimitArg = "";
				if (!playerLimitBox.Text.IsNullOrEmpty()) {
					// Passed unquoted; the Start button is only enabled while ValidPlayerLimit
					// accepts this text.
					playerLimitArg = " --playerLimit=" + playerLimitBox.Text;
				}
				string seedArg = "";
				if (!worldSeedTextBox.Text.IsNullOrEmpty()) {
					seedArg = " --seed=" + QuoteArgument(worldSeedTextBox.Text);
				}
				string worldSizeArg = " --worldSize=" + worldSizeNumericUpDown.Value;
				string farmCountArg = " --farmCount=" + farmCountNumericUpDown.Value;

				bool? creativeMode = CreativeMode;
				string creativeModeArg = "";
				if (creativeMode != null)
					creativeModeArg = creativeMode.Value ? " --creative=true" : " --creative=false";

				// The server runs as a separate process; this dialog neither waits for it nor
				// keeps the returned Process.
				Process.Start(serverPath,
					upnpArg + creativeModeArg + worldPropertiesArg + portArg + storageArg + passwordArg + playerLimitArg + pauseArg + seedArg + worldSizeArg + farmCountArg);
			} else {
				MessageBox.Show(this, "Dornenor.Server.exe is missing.", "Error", MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Every validator runs even after one fails, because each one also sets or clears its own
		/// error icon. The Test button depends only on the port.
		/// </summary>
		private void ValidateButtonState() {
			var valid = true;
			// The trimmed text is checked here, while StartServerButton_Click reads StorageName
			// untrimmed.
			var validStorageName = ValidStorageName(StorageName.Trim());
			if (!validStorageName)
				valid = false;
			var validPortNumber = ValidPortNumber(portTextBox.Text);
			if (!validPortNumber)
				valid = false;
			var validPassword = ValidPassword(passwordTextBox.Text);
			if (!validPassword)
				valid = false;
			var valdPlayerLimit = ValidPlayerLimit(playerLimitBox.Text);
			if (!valdPlayerLimit)
				valid = false;
			StartServerButton.Enabled = valid;
			// The Test button needs both a valid port and no running test.
			TestPortButton.Enabled = validPortNumber && !_portTestRunning;
		}

		/// <summary>
		/// An empty name is valid and adds no storage argument.
		/// </summary>
		private bool ValidStorageName(string name) {
			if (name.Length == 0) {
				errorProvider1.SetError(storageNameTextBox, "");
				return true;
			}
			if (!Checks.IsValidServername(name)) {
				errorProvider1.SetError(storageNameTextBox, "Storage name must be between 3 and 16 characters long, contain no rude words or invalid characters (e.g. ?).");
				return false;
			}
			errorProvider1.SetError(storageNameTextBox, "");
			return true;
		}

		/// <summary>
		/// Empty text is valid; ServerPort then uses the default.
		/// </summary>
		private bool ValidPortNumber(String text) {
			// E.g. "1025" and "65535" pass, while "1024", "abc" and "70000" set the error icon.
			if (text.Length != 0) {
				int number;
				if (!int.TryParse(text, out number) || number < 1025 || number > IPEndPoint.MaxPort) {
					errorProvider1.SetError(portTextBox, "Port number must be a number between 1025 and 65535");
					return false;
				}
			}
			errorProvider1.SetError(portTextBox, "");
			return true;
		}

		/// <summary>
		/// Empty text and 0 are both accepted. MaxLength 3 caps the value at 999.
		/// </summary>
		private bool ValidPlayerLimit(String text) {
			if (text.Length != 0) {
				int number;
				if (!int.TryParse(text, out number) || number < 0) {
					errorProvider1.SetError(playerLimitBox, "Player Limit must be a positive number");
					return false;
				}
			}
			errorProvider1.SetError(playerLimitBox, "");
			return true;
		}

		/// <summary>
		/// Same pattern as ValidStorageName: empty text is accepted and clears the icon, otherwise
		/// Checks.IsValidServerPassword decides.
		/// </summary>
		private bool ValidPassword(String text) {
			if (text.Length == 0) {
				errorProvider1.SetError(passwordTextBox, "");
				return true;
			}
			if (!Checks.IsValidServerPassword(text)) {
				errorProvider1.SetError(passwordTextBox, "password must be empty or between 3 and 64 characters.");
				return false;
			}

			errorProvider1.SetError(passwordTextBox, "");
			return true;
		}

		/// <summary>
		/// Runs ValidateButtonState once so that the buttons and error icons match the initial
		/// fields before any text changes; StartServerButton starts disabled until then.
		/// </summary>
		private void CreateServerBox_Shown(object sender, EventArgs e) {
			if (GogBuild) {
				startGameWithSteamButton.Text = "Start Game Client With Launcher";
			}
			ValidateButtonState();
		}

		/// <summary>
		/// Opening the page is left to the shell; a failure is shown in a dialog instead of
		/// escaping the handler.
		/// </summary>
		private void hostAServerLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			try {
				Process.Start("http://wiki.example/HostingAServer");
			} catch (Exception error) {
				ClipboardMessageBox.Show(this, "An error occurred while opening the page http://wiki.example/HostingAServer:", error.Message, "Error while opening Page", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// The external address belonged to the previously tested port, so it is cleared; the
		/// localhost box is rebuilt with the same suffix rule as TestPortAsync.
		/// </summary>
		private void portTextBox_TextChanged(object sender, EventArgs e) {
			ValidateButtonState();
			externalAddressTextBox.Text = "";
			string localhostAddress = "localhost";

			if (ServerPort != DefaultServerPortNumber) {
				localhostAddress += ":" + ServerPort;
			}

			localhostAddressTextBox.Text = localhostAddress;

		}

		private void storageNameTextBox_TextChanged(object sender, EventArgs e) {
			// Assigning Text moves the caret. Replacing spaces keeps the length, so the saved
			// position stays valid.
			var selectionLocation = storageNameTextBox.SelectionStart;
			storageNameTextBox.Text = storageNameTextBox.Text.Replace(" ", "_");
			storageNameTextBox.SelectionStart = selectionLocation;
			ValidateButtonState();
		}

		private void startGameButton_Click(object sender, EventArgs e) {
			// Same debug-folder redirection as StartServerButton_Click, here pointing at the
			// client project.
			string clientName = PathFacade.GetFullPath("Dornenor.Client.exe");
			if (clientName.Contains("Dornenor.ServerWizard\\bin\\Debug")) {
				clientName = clientName.Replace("Dornenor.ServerWizard", "Dornenor.Client");
			}
			if (PathFacade.FileExists(clientName)) {
				var task=Process.Start(clientName);
				task.RestoreAndBringToFront();
			} else {
				MessageBox.Show(this, "Dornenor.Client.exe is missing.", "Error", MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		private void startGameWithSteamButton_Click(object sender, EventArgs e) {
			// Same pattern as startGameButton_Click for the launcher executable; GogBuild changes
			// the button label, but the executable launched stays the same.
			string clientLauncherName = PathFacade.GetFullPath("Dornenor.SteamLauncher.exe");
			if (clientLauncherName.Contains("Dornenor.ServerWizard\\bin\\Debug")) {
				clientLauncherName = clientLauncherName.Replace("Dornenor.ServerWizard", "Dornenor.SteamLauncher");
			}
			if (PathFacade.FileExists(clientLauncherName)) {
				var task = Process.Start(clientLauncherName);
				task.RestoreAndBringToFront();
			} else {
				MessageBox.Show(this, "Dornenor.SteamLauncher.exe is missing.", "Error", MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		private void passwordTextBox_TextChanged(object sender, EventArgs e) {
			ValidateButtonState();
		}

		private void CreateServerBox_Load(object sender, EventArgs e) {

		}

		private void playerLimitBox_TextChanged(object sender, EventArgs e) {
			ValidateButtonState();
		}

		#region Designer
		/// <summary>
		/// Owns the ErrorProvider, which Dispose releases through this container.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private ErrorProvider errorProvider1;
		private Button CancelServerButton;
		private Button StartServerButton;
		private LinkLabel hostAServerLink;
		private Button TestPortButton;
		private GroupBox creativeButtons;
		private RadioButton creativeOff;
		private RadioButton creativeOn;
		private RadioButton creativeDefault;
		private Label label2;
		private TextBox portTextBox;
		private Label testPortStatusLabel;
		private CheckBox forwardPortCheckBox;
		private TextBox externalAddressTextBox;
		private Label label3;
		private TextBox storageNameTextBox;
		private Label label4;
		private Label label7;
		private Label label6;
		private TextBox localhostAddressTextBox;
		private Label label5;
		private Button startGameButton;
		private Button startGameWithSteamButton;
		private Label label8;
		private TextBox passwordTextBox;
		private Label label10;
		private TextBox playerLimitBox;
		private Label label12;
		private CheckBox disablePauseCheckBox;
		private Label label13;
		private TextBox worldSeedTextBox;
		private Label label11;
		private NumericUpDown worldSizeNumericUpDown;
		private NumericUpDown farmCountNumericUpDown;
		private Label label1;

		/// <summary>
		/// base.Dispose raises Disposed, which removes the trace listener added in the constructor.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and lays out the controls and wires every event handler. creativeDefault starts
		/// checked, so CreativeMode is null until the user picks On or Off.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CreateServerBox));
			this.errorProvider1 = new ErrorProvider(this.components);
			this.StartServerButton = new Button();
			this.CancelServerButton = new Button();
			this.hostAServerLink = new LinkLabel();
			this.TestPortButton = new Button();
			this.creativeButtons = new GroupBox();
			this.creativeOff = new RadioButton();
			this.creativeOn = new RadioButton();
			this.creativeDefault = new RadioButton();
			this.label2 = new Label();
			this.portTextBox = new TextBox();
			this.testPortStatusLabel = new Label();
			this.forwardPortCheckBox = new CheckBox();
			this.label3 = new Label();
			this.externalAddressTextBox = new TextBox();
			this.storageNameTextBox = new TextBox();
			this.label4 = new Label();
			this.label5 = new Label();
			this.localhostAddressTextBox = new TextBox();
			this.label6 = new Label();
			this.label7 = new Label();
			this.startGameButton = new Button();
			this.startGameWithSteamButton = new Button();
			this.passwordTextBox = new TextBox();
			this.label8 = new Label();
			this.label10 = new Label();
			this.label12 = new Label();
			this.playerLimitBox = new TextBox();
			this.disablePauseCheckBox = new CheckBox();
			this.worldSeedTextBox = new TextBox();
			this.label11 = new Label();
			this.label13 = new Label();
			this.worldSizeNumericUpDown = new NumericUpDown();
			this.farmCountNumericUpDown = new NumericUpDown();
			this.label1 = new Label();
			((ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.creativeButtons.SuspendLayout();
			((ISupportInitialize)(this.worldSizeNumericUpDown)).BeginInit();
			((ISupportInitialize)(this.farmCountNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// errorProvider1
			// 
			this.errorProvider1.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider1.ContainerControl = this;
			// 
			// StartServerButton
			// 
			this.StartServerButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.StartServerButton.Enabled = false;
			this.StartServerButton.Location = new Point(267, 469);
			this.StartServerButton.Name = "StartServerButton";
			this.StartServerButton.Size = new Size(75, 23);
			this.StartServerButton.TabIndex = 5;
			this.StartServerButton.Text = "Start Server";
			this.StartServerButton.UseVisualStyleBackColor = true;
			this.StartServerButton.Click += new EventHandler(this.StartServerButton_Click);
			// 
			// CancelServerButton
			// 
			this.CancelServerButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.CancelServerButton.DialogResult = DialogResult.Cancel;
			this.CancelServerButton.Location = new Point(348, 469);
			this.CancelServerButton.Name = "CancelServerButton";
			this.CancelServerButton.Size = new Size(75, 23);
			this.CancelServerButton.TabIndex = 6;
			this.CancelServerButton.Text = "Close";
			this.CancelServerButton.UseVisualStyleBackColor = true;
			this.CancelServerButton.Click += new EventHandler(this.CancelServerButton_Click);
			// 
			// hostAServerLink
			// 
			this.hostAServerLink.AutoSize = true;
			this.hostAServerLink.BackColor = Color.FromArgb(192, 120, 120, 120);
			this.hostAServerLink.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.hostAServerLink.LinkColor = Color.FromArgb(192, 192, 255);
			this.hostAServerLink.Location = new Point(238, 9);
			this.hostAServerLink.Name = "hostAServerLink";
			this.hostAServerLink.Size = new Size(185, 20);
			this.hostAServerLink.TabIndex = 20;
			this.hostAServerLink.TabStop = true;
			this.hostAServerLink.Text = "How to: Hosting a Server";
			this.hostAServerLink.TextAlign = ContentAlignment.MiddleRight;
			this.hostAServerLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.hostAServerLink_LinkClicked);
			// 
			// TestPortButton
			// 
			this.TestPortButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.TestPortButton.Location = new Point(12, 469);
			this.TestPortButton.Name = "TestPortButton";
			this.TestPortButton.Size = new Size(85, 23);
			this.TestPortButton.TabIndex = 21;
			this.TestPortButton.Text = "Test Port";
			this.TestPortButton.UseVisualStyleBackColor = true;
			this.TestPortButton.Click += new EventHandler(this.TestPortButton_Click);
			// 
			// creativeButtons
			// 
			this.creativeButtons.Controls.Add(this.creativeOff);
			this.creativeButtons.Controls.Add(this.creativeOn);
			this.creativeButtons.Controls.Add(this.creativeDefault);
			this.creativeButtons.Location = new Point(12, 32);
			this.creativeButtons.Name = "creativeButtons";
			this.creativeButtons.Size = new Size(411, 42);
			this.creativeButtons.TabIndex = 22;
			this.creativeButtons.TabStop = false;
			this.creativeButtons.Text = "Creative Mode";
			// 
			// creativeOff
			// 
			this.creativeOff.AutoSize = true;
			this.creativeOff.Location = new Point(82, 15);
			this.creativeOff.Name = "creativeOff";
			this.creativeOff.Size = new Size(39, 17);
			this.creativeOff.TabIndex = 2;
			this.creativeOff.Text = "Off";
			this.creativeOff.UseVisualStyleBackColor = true;
			// 
			// creativeOn
			// 
			this.creativeOn.AutoSize = true;
			this.creativeOn.Location = new Point(6, 15);
			this.creativeOn.Name = "creativeOn";
			this.creativeOn.Size = new Size(39, 17);
			this.creativeOn.TabIndex = 1;
			this.creativeOn.Text = "On";
			this.creativeOn.UseVisualStyleBackColor = true;
			// 
			// creativeDefault
			// 
			this.creativeDefault.AutoSize = true;
			this.creativeDefault.Checked = true;
			this.creativeDefault.Location = new Point(143, 15);
			this.creativeDefault.Name = "creativeDefault";
			this.creativeDefault.Size = new Size(120, 17);
			this.creativeDefault.TabIndex = 0;
			this.creativeDefault.TabStop = true;
			this.creativeDefault.Text = "Keep Server Setting";
			this.creativeDefault.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(12, 82);
			this.label2.Name = "label2";
			this.label2.Size = new Size(29, 13);
			this.label2.TabIndex = 24;
			this.label2.Text = "Port:";
			// 
			// portTextBox
			// 
			this.portTextBox.Location = new Point(12, 98);
			this.portTextBox.Name = "portTextBox";
			this.portTextBox.Size = new Size(191, 20);
			this.portTextBox.TabIndex = 25;
			this.portTextBox.TextChanged += new EventHandler(this.portTextBox_TextChanged);
			// 
			// testPortStatusLabel
			// 
			this.testPortStatusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.testPortStatusLabel.BackColor = Color.White;
			this.testPortStatusLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.testPortStatusLabel.Location = new Point(103, 469);
			this.testPortStatusLabel.Name = "testPortStatusLabel";
			this.testPortStatusLabel.Size = new Size(158, 23);
			this.testPortStatusLabel.TabIndex = 26;
			this.testPortStatusLabel.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// forwardPortCheckBox
			// 
			this.forwardPortCheckBox.Anchor = AnchorStyles.Bottom;
			this.forwardPortCheckBox.AutoSize = true;
			this.forwardPortCheckBox.Checked = true;
			this.forwardPortCheckBox.CheckState = CheckState.Checked;
			this.forwardPortCheckBox.Location = new Point(12, 235);
			this.forwardPortCheckBox.Name = "forwardPortCheckBox";
			this.forwardPortCheckBox.Size = new Size(212, 17);
			this.forwardPortCheckBox.TabIndex = 27;
			this.forwardPortCheckBox.Text = "Attempt automatic UPnP portforwarding";
			this.forwardPortCheckBox.UseVisualStyleBackColor = true;
			// 
			// label3
			// 
			this.label3.Anchor = AnchorStyles.Bottom;
			this.label3.AutoSize = true;
			this.label3.Location = new Point(12, 349);
			this.label3.Name = "label3";
			this.label3.Size = new Size(144, 13);
			this.label3.TabIndex = 28;
			this.label3.Text = "Your external server address:";
			// 
			// externalAddressTextBox
			// 
			this.externalAddressTextBox.Anchor = AnchorStyles.Bottom;
			this.externalAddressTextBox.Location = new Point(12, 365);
			this.externalAddressTextBox.Name = "externalAddressTextBox";
			this.externalAddressTextBox.ReadOnly = true;
			this.externalAddressTextBox.Size = new Size(411, 20);
			this.externalAddressTextBox.TabIndex = 29;
			// 
			// storageNameTextBox
			// 
			this.storageNameTextBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.storageNameTextBox.Location = new Point(12, 271);
			this.storageNameTextBox.Name = "storageNameTextBox";
			this.storageNameTextBox.Size = new Size(411, 20);
			this.storageNameTextBox.TabIndex = 31;
			this.storageNameTextBox.TextChanged += new EventHandler(this.storageNameTextBox_TextChanged);
			// 
			// label4
			// 
			this.label4.Anchor = AnchorStyles.Bottom;
			this.label4.AutoSize = true;
			this.label4.Location = new Point(12, 255);
			this.label4.Name = "label4";
			this.label4.Size = new Size(201, 13);
			this.label4.TabIndex = 30;
			this.label4.Text = "Storage name: (Defaults to Server Name)";
			// 
			// label5
			// 
			this.label5.Anchor = AnchorStyles.Bottom;
			this.label5.AutoSize = true;
			this.label5.Location = new Point(12, 393);
			this.label5.Name = "label5";
			this.label5.Size = new Size(358, 13);
			this.label5.TabIndex = 32;
			this.label5.Text = "If you are trying to connect this server from this computer try connecting to:";
			// 
			// localhostAddressTextBox
			// 
			this.localhostAddressTextBox.Anchor = AnchorStyles.Bottom;
			this.localhostAddressTextBox.Location = new Point(12, 409);
			this.localhostAddressTextBox.Name = "localhostAddressTextBox";
			this.localhostAddressTextBox.ReadOnly = true;
			this.localhostAddressTextBox.Size = new Size(411, 20);
			this.localhostAddressTextBox.TabIndex = 33;
			this.localhostAddressTextBox.Text = "localhost";
			// 
			// label6
			// 
			this.label6.Anchor = AnchorStyles.Bottom;
			this.label6.AutoSize = true;
			this.label6.Location = new Point(12, 310);
			this.label6.Name = "label6";
			this.label6.Size = new Size(298, 13);
			this.label6.TabIndex = 34;
			this.label6.Text = "If you are playing over a lan you might need to use your lan ip,";
			// 
			// label7
			// 
			this.label7.Anchor = AnchorStyles.Bottom;
			this.label7.AutoSize = true;
			this.label7.Location = new Point(12, 323);
			this.label7.Name = "label7";
			this.label7.Size = new Size(220, 13);
			this.label7.TabIndex = 35;
			this.label7.Text = "which might be different than your external ip.";
			// 
			// startGameButton
			// 
			this.startGameButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.startGameButton.Location = new Point(12, 440);
			this.startGameButton.Name = "startGameButton";
			this.startGameButton.Size = new Size(201, 23);
			this.startGameButton.TabIndex = 36;
			this.startGameButton.Text = "Start Game Client";
			this.startGameButton.UseVisualStyleBackColor = true;
			this.startGameButton.Click += new EventHandler(this.startGameButton_Click);
			// 
			// startGameWithSteamButton
			// 
			this.startGameWithSteamButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.startGameWithSteamButton.Location = new Point(219, 440);
			this.startGameWithSteamButton.Name = "startGameWithSteamButton";
			this.startGameWithSteamButton.Size = new Size(204, 23);
			this.startGameWithSteamButton.TabIndex = 37;
			this.startGameWithSteamButton.Text = "Start Game Client With Steam";
			this.startGameWithSteamButton.UseVisualStyleBackColor = true;
			this.startGameWithSteamButton.Click += new EventHandler(this.startGameWithSteamButton_Click);
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.passwordTextBox.Location = new Point(12, 141);
			this.passwordTextBox.MaxLength = 64;
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.Size = new Size(411, 20);
			this.passwordTextBox.TabIndex = 26;
			this.passwordTextBox.TextChanged += new EventHandler(this.passwordTextBox_TextChanged);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new Point(12, 125);
			this.label8.Name = "label8";
			this.label8.Size = new Size(102, 13);
			this.label8.TabIndex = 38;
			this.label8.Text = "Password (optional):";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new Point(68, 101);
			this.label10.Name = "label10";
			this.label10.Size = new Size(29, 13);
			this.label10.TabIndex = 24;
			this.label10.Text = "Port:";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new Point(206, 82);
			this.label12.Name = "label12";
			this.label12.Size = new Size(60, 13);
			this.label12.TabIndex = 41;
			this.label12.Text = "Player Limit";
			// 
			// playerLimitBox
			// 
			this.playerLimitBox.Location = new Point(209, 98);
			this.playerLimitBox.MaxLength = 3;
			this.playerLimitBox.Name = "playerLimitBox";
			this.playerLimitBox.Size = new Size(214, 20);
			this.playerLimitBox.TabIndex = 42;
			this.playerLimitBox.TextChanged += new EventHandler(this.playerLimitBox_TextChanged);
			// 
			// disablePauseCheckBox
			// 
			this.disablePauseCheckBox.Anchor = AnchorStyles.Bottom;
			this.disablePauseCheckBox.AutoSize = true;
			this.disablePauseCheckBox.Location = new Point(12, 212);
			this.disablePauseCheckBox.Name = "disablePauseCheckBox";
			this.disablePauseCheckBox.Size = new Size(323, 17);
			this.disablePauseCheckBox.TabIndex = 43;
			this.disablePauseCheckBox.Text = "Disable pausing (time will continue even when no one is online)";
			this.disablePauseCheckBox.UseVisualStyleBackColor = true;
			// 
			// worldSeedTextBox
			// 
			this.worldSeedTextBox.Location = new Point(12, 184);
			this.worldSeedTextBox.MaxLength = 64;
			this.worldSeedTextBox.Name = "worldSeedTextBox";
			this.worldSeedTextBox.Size = new Size(191, 20);
			this.worldSeedTextBox.TabIndex = 44;
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new Point(12, 168);
			this.label11.Name = "label11";
			this.label11.Size = new Size(112, 13);
			this.label11.TabIndex = 45;
			this.label11.Text = "World Seed (optional):";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new Point(206, 168);
			this.label13.Name = "label13";
			this.label13.Size = new Size(107, 13);
			this.label13.TabIndex = 47;
			this.label13.Text = "World Size (optional):";
			// 
			// worldSizeNumericUpDown
			// 
			this.worldSizeNumericUpDown.DecimalPlaces = 2;
			this.worldSizeNumericUpDown.Increment = new decimal(new int[] { 25, 0, 0, 131072 });
			this.worldSizeNumericUpDown.Location = new Point(209, 185);
			this.worldSizeNumericUpDown.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
			this.worldSizeNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.worldSizeNumericUpDown.Name = "worldSizeNumericUpDown";
			this.worldSizeNumericUpDown.Size = new Size(104, 20);
			this.worldSizeNumericUpDown.TabIndex = 48;
			this.worldSizeNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// farmCountNumericUpDown
			// 
			this.farmCountNumericUpDown.Location = new Point(318, 185);
			this.farmCountNumericUpDown.Maximum = new decimal(new int[] { 4, 0, 0, 0 });
			this.farmCountNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.farmCountNumericUpDown.Name = "farmCountNumericUpDown";
			this.farmCountNumericUpDown.Size = new Size(105, 20);
			this.farmCountNumericUpDown.TabIndex = 49;
			this.farmCountNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(315, 168);
			this.label1.Name = "label1";
			this.label1.Size = new Size(110, 13);
			this.label1.TabIndex = 50;
			this.label1.Text = "Farm Count (optional):";
			// 
			// CreateServerBox
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.CancelButton = this.CancelServerButton;
			this.ClientSize = new Size(435, 504);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.farmCountNumericUpDown);
			this.Controls.Add(this.worldSizeNumericUpDown);
			this.Controls.Add(this.label13);
			this.Controls.Add(this.worldSeedTextBox);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.disablePauseCheckBox);
			this.Controls.Add(this.playerLimitBox);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.startGameWithSteamButton);
			this.Controls.Add(this.startGameButton);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.localhostAddressTextBox);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.storageNameTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.externalAddressTextBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.forwardPortCheckBox);
			this.Controls.Add(this.testPortStatusLabel);
			this.Controls.Add(this.portTextBox);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.creativeButtons);
			this.Controls.Add(this.TestPortButton);
			this.Controls.Add(this.hostAServerLink);
			this.Controls.Add(this.CancelServerButton);
			this.Controls.Add(this.StartServerButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreateServerBox";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Start Server";
			this.Load += new EventHandler(this.CreateServerBox_Load);
			this.Shown += new EventHandler(this.CreateServerBox_Shown);
			((ISupportInitialize)(this.errorProvider1)).EndInit();
			this.creativeButtons.ResumeLayout(false);
			this.creativeButtons.PerformLayout();
			((ISupportInitialize)(this.worldSizeNumericUpDown)).EndInit();
			((ISupportInitialize)(this.farmCountNumericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
