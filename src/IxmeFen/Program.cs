using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using IxmeFen.SelviNor;
using IxmeFen.SelviNor.connection;
using IxmeFen.SelviNor.connection.bluetooth;
using IxmeFen.SelviNor.connection.fake;
using IxmeFen.SelviNor.connection.irda;
using IxmeFen.SelviNor.connection.windows10btle;
using IxmeFen.SelviNor.connection.windows8btle;
using IxmeFen.SelviNor.@event;

namespace IxmeFen {
    /// <summary>
    /// Console entry point: parses arguments, opens a connection, then waits for status lines and
    /// commands until disconnect.
    /// </summary>
    internal class Program {

        static MessageWnd Wnd;

		/// <summary>
		/// Device connection
		/// </summary>
		static IDeviceConnection _deviceConnection;

		/// <summary>
		/// Device transport
		/// </summary>
		static IDeviceTransport _deviceTransport;

		/// <summary>
		/// Log file path for debug output
		/// </summary>
		static string _logFilePath;

		/// <summary>
		/// Command line argument protocol
		/// </summary>
		const string PROTOCOL_ARG = "-p";

		/// <summary>
		/// Command line argument protocol option Bluetooth
		/// </summary>
		const string BLUETOOTH_PROTOCOL_ARG = "bluetooth";

		/// <summary>
		/// Command line argument protocol option Bluetooth LE
		/// </summary>
		const string BLUETOOTH_LE_PROTOCOL_ARG = "bluetooth_le";

		/// <summary>
		/// Command line argument unpair option Bluetooth
		/// </summary>
		const string UNPAIR_ARG = "-u";

		/// <summary>
		/// Command line argument protocol option IrDA
		/// </summary>
		const string IRDA_PROTOCOL_ARG = "irda";

		/// <summary>
		/// Command line argument protocol option Fake
		/// </summary>
		const string FAKE_PROTOCOL_ARG = "fake";

		/// <summary>
		/// Command line argument log file
		/// </summary>
		const string LOG_FILE_ARG = "-l";

		/// <summary>
		/// Command line argument version
		/// </summary>
		const string VERSION_ARG = "-v";
        /// <summary>
        /// Command line argument device
        /// </summary>
        const string DEVICE_ARG = "-d";

		/// <summary>
		/// Stutus message type Info
		/// </summary>
		const string STATUS_MESSAGE_TYPE_INFO = "Info";

		/// <summary>
		/// Stutus message type Error
		/// </summary>
		const string STATUS_MESSAGE_TYPE_ERROR = "Error";

		/// <summary>
		/// Status message type Receive
		/// </summary>
		const string STATUS_MESSAGE_TYPE_RECEIVE = "Receive";

		/// <summary>
		/// Status message type Send
		/// </summary>
		const string STATUS_MESSAGE_TYPE_SEND = "Send";

		/// <summary>
		/// Main method for Connector PC
		/// </summary>
		/// <param name="args">Command line arguments</param>
		static void Main(string[] args) {

			// With no arguments the program exits without printing anything.
			if (args == null || args.Length == 0) {
				return;
			}

			int argsLength = args.Length;
			string deviceId = string.Empty;
			bool unPairFlag = false;
			// Options are processed in order; an option given twice keeps its last value, and
			// unknown arguments are ignored.
			for (uint index = 0; index < argsLength; index++) {
				string arg = args[index];

				switch (arg) {
					case PROTOCOL_ARG: {
							// An option that needs a value only consumes the next argument if
							// there is one; otherwise it prints an error and the loop continues.
							if (argsLength > index + 1) {
								index++;

								arg = args[index].ToLower();

								switch (arg) {
									case BLUETOOTH_PROTOCOL_ARG: {
											_deviceConnection = new BluetoothConnection();
										}
										break;

									case BLUETOOTH_LE_PROTOCOL_ARG: {
											// Windows 7 uses the classic Bluetooth connection even
											// when Bluetooth LE is requested.
											if (isWindows7()) {
												_deviceConnection = new BluetoothConnection();
											}
											else if (isWindows10()) {
												// The Windows 10 connection can ask to fall back to
												// classic Bluetooth through this event.
												_deviceConnection = new Btle10Connection();
												((Btle10Connection)_deviceConnection).ConnectoToClassicInstead += OnConnectoToClassicInstead;
											} else {
												_deviceConnection = new Btle81Connection();
											}
										}
										break;

									case IRDA_PROTOCOL_ARG: {
											_deviceConnection = new IrdaConnection();
										}
										break;

									case FAKE_PROTOCOL_ARG: {
											// The fake protocol is for testing without a physical
											// device.
											_deviceConnection = FakeConnection.GetFakeConnection();
										}
										break;

									default:
										argValueError(PROTOCOL_ARG, args[index]);
										break;
								}
							}
							else {
								argOptionError(PROTOCOL_ARG);
							}
						}
						break;

					case LOG_FILE_ARG: {
							if (argsLength > index + 1) {
								index++;

								_logFilePath = args[index];
							}
							else {
								argOptionError(LOG_FILE_ARG);
							}
						}
						break;
                    case DEVICE_ARG: {
                            if (argsLength > index + 1) {
                                index++;

                                deviceId = args[index];
                            } else {
                                argOptionError(DEVICE_ARG);
                            }
                        }
                        break;
					case VERSION_ARG: {
							System.Console.WriteLine("Dive Connector PC v" + Assembly.GetExecutingAssembly().GetName().Version);
						}
						break;
					case UNPAIR_ARG: {
                            
                            System.Console.WriteLine("Unpair mode");
                            unPairFlag = true;

						}
						break;
				}
			}

			// The log file is deleted before the listener is added so that each run starts with an
			// empty log.
			if (_logFilePath != null) {
				try {
					File.Delete(_logFilePath);
				} catch (Exception ex) {
					Trace.TraceInformation("[Main] Could not delete log file: " + ex.Message);
				}
				var traceListener = new TextWriterTraceListener(_logFilePath) {
					TraceOutputOptions = TraceOptions.DateTime
				};
				Trace.Listeners.Add(traceListener);
				// AutoFlush keeps the log complete even when the process ends through
				// Environment.Exit.
				Trace.AutoFlush = true;
			}

			Trace.TraceInformation(Assembly.GetEntryAssembly().GetName().Name);
			Trace.TraceInformation("[Main] Dive Connector PC v" + Assembly.GetExecutingAssembly().GetName().Version + " starting.");

			// An error while reading OS information is only logged and does not stop startup.
			try {
				Trace.TraceInformation("[Main] {0} {1} {2} {3}-bit v{4}",
					SystemUtil.OSInfo.Name, SystemUtil.OSInfo.Edition, SystemUtil.OSInfo.ServicePack, SystemUtil.OSInfo.Bits, SystemUtil.OSInfo.VersionString);
			}
			catch (Exception ex) {
				Trace.TraceError("Caught Exception :" + ex.StackTrace);
			}

            Connect(unPairFlag, deviceId);

			// A message loop is needed for the connection events to be raised; Application.Exit on
			// disconnect ends it.
			Application.Run();
		}

        private static void Connect(bool unPairMode, string deviceid) {

            // If no valid protocol was given, the program exits with code 0 here.
            if (_deviceConnection == null) {
                Environment.Exit(0);
            }

            // The message window ties the message loop to this thread before a connection thread
            // can end it, so Application.Exit is not lost when it comes before Application.Run.
            if (Wnd == null) {
                Wnd = new MessageWnd();
            }

            _deviceConnection.LinkStatusInfo += deviceConnection_ConnectionInfo;
            _deviceConnection.LinkStatusError += deviceConnection_ConnectionError;
            _deviceConnection.TransferProgress += deviceConnection_TransferProgress;
            _deviceConnection.DeviceConnected += deviceConnection_DeviceConnected;
            _deviceConnection.DeviceDisconnected += deviceConnection_DeviceDisconnected;
            if (unPairMode) {
                _deviceConnection.UnPair(deviceid);
            }
            else {
                _deviceConnection.Connect(deviceid);
            }
        }

        /// <summary>
        /// A fresh classic connection replaces the LE one, with handlers attached again through
        /// Connect, using the address the LE side reported.
        /// </summary>
        private static void OnConnectoToClassicInstead(object sender, string address) {
            _deviceConnection = new BluetoothConnection();
            Connect(false, address);
        }

        private static bool isWindows10() {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
            // This relies on ProductName being present in the registry; if it is missing,
            // StartsWith throws.
            String name = (String)rk.GetValue("ProductName");
            rk.Close();
            return name.StartsWith("Windows 10");
        }
        private static bool isWindows7() {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
            String name = (String)rk.GetValue("ProductName");
            rk.Close();
            return name.StartsWith("Windows 7");
        }

		/// <summary>
		/// Argument option error
		/// </summary>
		/// <param name="option">Option</param>
		private static void argOptionError(string option) {
			Console.WriteLine("[Error] Option '{0}' requires an argument", option);
		}

		/// <summary>
		/// Argument value error
		/// </summary>
		/// <param name="option">Option</param>
		/// <param name="value">Value</param>
		private static void argValueError(string option, string value) {
			Console.WriteLine("[Error] Argument '{0}' not valid for option '{1}'", value, option);
		}

		#region Device connection event handlers

		/// <summary>
		/// Device connection has disconnected
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">EventArgs</param>
		private static void deviceConnection_DeviceDisconnected(object sender, EventArgs e) {
			Console.WriteLine("[INFO #99] Dive Computer Disconnected");
			Trace.TraceInformation("[INFO #99] Dive Computer Disconnected");

			Application.Exit();

		}

		/// <summary>
		/// Device connection has connected
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">EventArgs</param>
		private static void deviceConnection_DeviceConnected(object sender, EventArgs e) {
			// The transport is chosen by the protocol reported after connecting, so commands
			// cannot be read before then.
			switch (_deviceConnection.DeviceTransportProtocol) {
				case TransportProtocol.TORDEFEN1: {
						_deviceTransport = new TordefenTransport1();
					}
					break;

				case TransportProtocol.TORDEFEN2: {
						_deviceTransport = new TordefenTransport2();
					}
					break;

				case TransportProtocol.DIVECAN: {
						_deviceTransport = new DiveCANTransport();
					}
					break;

				case TransportProtocol.FAKE: {
						_deviceTransport = FakeConnection.getFakeTransport();
					}
					break;
			}

			if (_deviceTransport != null) {
				_deviceTransport.CommandComplete += deviceTransport_CommandComplete;
				_deviceTransport.LinkStatusInfo += deviceConnection_ConnectionInfo;
				_deviceTransport.LinkStatusError += deviceConnection_ConnectionError;
				_deviceTransport.TransferProgress += deviceConnection_TransferProgress;

				// The connection is assigned after the status handlers are attached so that no
				// early event is missed.
				_deviceTransport.deviceConnection = _deviceConnection;

				readCommandLine();
			}
			else {
				// With an unknown protocol no transport is created, so the program disconnects
				// instead of reading commands.
				Console.WriteLine("[Error] Connection transport protocol could not be detected.");
				_deviceConnection.Disconnect();
			}
		}

		private static void readCommandLine() {
			System.Console.InputEncoding = System.Text.Encoding.UTF8; //Issues with receiving commands which store data with UTF16 (since console reads UTF16 and not ASCII, only shows as weird chinese characters).
			// Only one command line is read per connection, and another one is read only after
			// CommandComplete is raised.
			string commandLine = Console.ReadLine();
			
			_deviceTransport.SendCommand(commandLine);
		}

		/// <summary>
		/// Device transport has completed command request
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">EventArgs</param>
		private static void deviceTransport_CommandComplete(object sender, EventArgs e) {
			readCommandLine();
		}

		/// <summary>
		/// Device connection has status message
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">ConnectionStatusEventArgs</param>
		private static void deviceConnection_ConnectionInfo(object sender, LinkStatusInfoEventArgs e) {
			Console.WriteLine("[{0} #{1}] {2}", STATUS_MESSAGE_TYPE_INFO, e.Code, e.Text);
			Trace.TraceInformation("[{0} #{1}] {2}", STATUS_MESSAGE_TYPE_INFO, e.Code, e.Text);
		}

		/// <summary>
		/// Device connection has error
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">LinkStatusErrorEventArgs</param>
		private static void deviceConnection_ConnectionError(object sender, LinkStatusErrorEventArgs e) {
			Console.WriteLine("[{0} #{1}] {2}", STATUS_MESSAGE_TYPE_ERROR, e.Code, e.Text);
			Trace.TraceInformation("[{0} #{1}] {2}", STATUS_MESSAGE_TYPE_ERROR, e.Code, e.Text);
		}

		/// <summary>
		/// Device connection has transfer message
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">TransferStatusEventArgs</param>
		private static void deviceConnection_TransferProgress(object sender, TransferProgressEventArgs e) {
			// Progress lines have the form "[Receive] done/total" or "[Send] done/total"; any
			// other direction prints nothing.
			if (e.Direction == (int)TransferProgressEventArgs.TransferDirections.DeviceToPC) {
				Console.WriteLine("[{0}] {1}/{2}", STATUS_MESSAGE_TYPE_RECEIVE, e.Complete, e.Total);
				Trace.TraceInformation("[{0}] {1}/{2}", STATUS_MESSAGE_TYPE_RECEIVE, e.Complete, e.Total);
			}
			else if (e.Direction == (int)TransferProgressEventArgs.TransferDirections.PCToDevice) {
				Console.WriteLine("[{0}] {1}/{2}", STATUS_MESSAGE_TYPE_SEND, e.Complete, e.Total);
				Trace.TraceInformation("[{0}] {1}/{2}", STATUS_MESSAGE_TYPE_SEND, e.Complete, e.Total);
			}
		}

        #endregion

        internal class MessageWnd : Form { }

    }
}
