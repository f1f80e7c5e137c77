/*
 * Runs a UDP server that lets a remote client poll live flight telemetry and send control commands
 * to the simulator. On construction it loads the port from a settings file, checks whether the
 * port is already taken and then starts a background thread running Run. A one-byte datagram is a
 * poll and gets a binary telemetry snapshot built from MSFS.Data, or the aircraft title if that
 * client asked for it. A longer datagram is a command: its first byte selects a RecvCmd, and the
 * payload that follows is decoded into an argument for the matching event. The server's state is
 * published through ChangeServerState and OnServerConnectionChanged.
 */
using Microsoft.FlightSimulator.SimConnect;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MSFS
{
    public class Server
    {
        #region Delegates
        public delegate void TeleportHandler(double latitude, double longitude, double teleportAltitude);
        public delegate void ThrottleChangeHandler(double throttle);
        public delegate void FlapsChangeHandler(int flaps);
        public delegate void SpoilersChangeHandler(int spoilers);
        public delegate void TrimChangeHandler(double elevatorTrim);
        public delegate void GearChangeHandle(bool gearPosition);
        public delegate void AP_ActivateHandler(bool active);
        public delegate void AP_AutoThrottleHandler();
        public delegate void AutopilotSpeedHandler(double speed);
        public delegate void AutopilotFLCHandler(bool active);
        public delegate void AutopilotHeadingHoldHandler();
        public delegate void AutopilotHeadingHandler(double heading);
        public delegate void AutopilotAltitudeHandler(double altitude);
        public delegate void AutopilotAltitudeHoldOnHandler();
        public delegate void AutopilotVerticalSpeedHandler(double verticalSpeed);
        public delegate void ParkingBrakeHandle(bool parkingBrake);
        public delegate void AutopilotVerticalSpeedOnHandler(bool active);
        public delegate void AutopilotVerticalSpeedDecreeseHandler();
        public delegate void AutopilotVerticalSpeedIncreeseHandler();
        public delegate void MixtureHandler(double mixture);
        public delegate void PropAngleHandler(double propAngle);
        #endregion

        #region Events
        /// <summary>
        /// Every event below is raised on the server thread inside Run, not on the thread that
        /// created the Server, so subscribers run on that background thread.
        /// </summary>
        public event TeleportHandler OnTeleport;
        public event ThrottleChangeHandler OnThrottleChange;
        public event FlapsChangeHandler OnFlapsChange;
        public event SpoilersChangeHandler OnSpoilersChange;
        public event TrimChangeHandler OnTrimChange;
        public event GearChangeHandle OnGearChange;
        public event AP_ActivateHandler OnAPActivate;
        public event AP_AutoThrottleHandler OnAPAutoThrottle;
        public event AutopilotSpeedHandler OnAutopilotSpeed;
        public event AutopilotFLCHandler OnAutopilotFLCHold;
        public event AutopilotHeadingHoldHandler OnAutopilotHeadingHold;
        public event AutopilotHeadingHandler OnAutopilotHeadingChange;
        public event AutopilotAltitudeHandler OnAutopilotAltitudeSet;
        public event AutopilotAltitudeHoldOnHandler OnAutopilotAltitudeHoldOn;
        public event AutopilotVerticalSpeedHandler OnAutopilotVerticalSpeed;
        public event ParkingBrakeHandle OnParkingBrake;
        public event AutopilotVerticalSpeedOnHandler OnAutopilotVerticalSpeedOn;
        public event AutopilotVerticalSpeedDecreeseHandler OnAutopilotVerticalSpeedDecreese;
        public event AutopilotVerticalSpeedIncreeseHandler OnAutopilotVerticalSpeedIncreese;
        public event MixtureHandler OnMixtureChange;
        public event PropAngleHandler OnPropAngleChange;
        #endregion

        #region Public fields
        /// <summary>
        /// When customPort is false, Run overwrites this with the port the socket was actually
        /// bound to. So a stored value of 0 becomes the port the OS picked.
        /// </summary>
        public int port;                // port number to listen (0 - autoselect)
        /// <summary>
        /// Read from and written to settings.json along with port. When true, Run leaves the loaded
        /// port value unchanged after binding.
        /// </summary>
        public bool customPort = false;
        public MSFS msfs;               // simulator connection wrapper
        /// <summary>
        /// Filled by the constructor from GetLocalIP. Run binds to IPAddress.Any, not to this
        /// address, so the value only describes the machine.
        /// </summary>
        public string ip = "127.0.0.1";
        #endregion

        #region Protected fields
        /// <summary>
        /// The Run loop checks this once per pass. Because of the one-second receive timeout, the
        /// thread sees a Stop within about a second even when no client is sending.
        /// </summary>
        protected bool finished;    // finish or not
        #endregion

        Thread thread;

        /// <summary>
        /// Holds the address of one client waiting for the aircraft title. A newer Title command
        /// replaces it, and it is cleared once the title has been sent.
        /// </summary>
        public string planeTitleRequester = null;

        /// <summary>
        /// Unix time in seconds of the last one-byte poll. It starts at 0, so the first pass of Run
        /// always finds it older than three seconds.
        /// </summary>
        public long lastReceivedFromClient = 0;

        /// <summary>
        /// Sent as a two-byte short in the middle of each telemetry reply, between gearPos and
        /// autopilotMaster.
        /// </summary>
        public short version = 1700;

        /// <summary>
        /// Start runs inside the constructor. Handlers attached to OnServerConnectionChanged after
        /// construction therefore miss the first PortBusy or Listening change.
        /// </summary>
        public Server()
        {
            ip = GetLocalIP();
            Start();
        }

        /// <summary>
        /// Shape of settings.json: the JSON keys are the property names port and customPort.
        /// </summary>
        [Serializable]
        private class SettingsInfo
        {
            public int port { get; set; }
            public bool customPort { get; set; }

            public SettingsInfo(int por, bool cusPor)
            {
                port = por;
                customPort = cusPor;
            }
        }
        /// <summary>
        /// Writes settings.json in the current working directory, joined with a backslash. The port
        /// comes from the argument and customPort from the field. Any I/O or serialization error is
        /// written to the console and otherwise ignored.
        /// </summary>
        public void SaveSettingsFile(int port)
        {
            try
            {
                string curDir = System.IO.Directory.GetCurrentDirectory();
                var installInfo = new SettingsInfo(port, customPort);
                string json = JsonConvert.SerializeObject(installInfo);
                System.IO.File.WriteAllText(curDir + @"\settings.json", json);
            }
            catch (Exception e)
            {
                Console.WriteLine("Save settings file: " + e.Message);
            }
        }
        /// <summary>
        /// Sets port and customPort from settings.json and always returns null, so callers depend
        /// only on that effect on the fields. A missing file gives port 0 and creates the file. A
        /// file that cannot be read or parsed gives port 0 but leaves customPort as it was.
        /// </summary>
        private string[] LoadSettingsFile()
        {
            if (System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + @"\settings.json"))
            {
                try
                {
                    var loadInfo = JsonConvert.DeserializeObject<SettingsInfo>(System.IO.File.ReadAllText(System.IO.Directory.GetCurrentDirectory() + @"\settings.json"));
                    this.port = loadInfo.port;
                    this.customPort = loadInfo.customPort;
                }
                catch
                {
                    this.port = 0;
                }
                
            }
            else
            {
                this.port = 0;
                this.SaveSettingsFile(this.port);
            }

            return null;
        }


        #region Public methods
        //
        // Start server pocedure (thread for listening)
        //
        public enum ServerState
        {
            Idle,
            PortBusy,
            Listening,
            Stopping,
            Connected,
        }

        /// <summary>
        /// The numeric values are the wire protocol: the first byte of a command datagram is cast
        /// directly to this enum. Counting from None = 0, Throttle is 2 and Spoilers is 22, so
        /// inserting or reordering members changes the meaning of bytes already sent by clients.
        /// </summary>
        public enum RecvCmd
        {
            None,
            Teleport,
            Throttle,
            Flaps,
            Trim,
            AP_Master,
            AP_HDG_Hold,
            Gear,
            ParkingBRK,
            AutoThrottle,
            AutopilotSpeed,
            AutopilotHeadingChange,
            AutopilotAltitudeSetVarEnglish,
            AutopilotAltHoldOn,
            AutopilotVerticalSpeedSwitch,
            AutopilotVerticalSpeed,
            AutopilotVerticalSpeedDecreese,
            AutopilotVerticalSpeedIncreese,
            AutopilotFLCHold,
            Title,
            Mixture,
            PropAngle,
            Spoilers,
        }

        public ServerState state = ServerState.Idle;
        public delegate void ServerConnectionChangeHandler();
        public event ServerConnectionChangeHandler OnServerConnectionChanged;

        /// <summary>
        /// Every call raises OnServerConnectionChanged, even when the new state equals the current
        /// one. Run calls this for Listening on each loop pass while no client has polled for more
        /// than three seconds, so subscribers can be notified many times.
        /// </summary>
        private void ChangeServerState(ServerState state)
        {
            this.state = state;

            OnServerConnectionChanged?.Invoke();
        }
        /// <summary>
        /// Returns true only when some active UDP listener on this machine already uses the port.
        /// The query filters the one-element range [port] down to nothing when a listener matches,
        /// and the final negation turns "nothing left" into true. Port 0 always returns false,
        /// because the OS will pick a free port.
        /// </summary>
        public bool CheckIfUDPPortIsUsed(int port)
        {
            if (port == 0)
                return false;

            var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            var udpListeners = from n in Enumerable.Range(port, 1)
                               where !ipGlobalProperties.GetActiveUdpListeners().Any(p => p.Port == port)
                               select n;
            return !udpListeners.Any();
        }
        /// <summary>
        /// Order matters: the settings must be loaded before the port check, and the check must
        /// pass before the thread starts. A busy port leaves the state at PortBusy and starts no
        /// thread.
        /// </summary>
        public void Start()
        {
            LoadSettingsFile();

            if (CheckIfUDPPortIsUsed(port))
            {
                ChangeServerState(ServerState.PortBusy);
                return;
            }

            finished = false;

            ChangeServerState(ServerState.Listening);

            // server
            thread = new Thread(new ThreadStart(Run));
            thread.Start();
        }
        /// <summary>
        /// Only sets the flag and the Stopping state. The socket is closed and the state reset to
        /// Idle later, by Run, when its loop next sees finished.
        /// </summary>
        public void Stop()
        {
            finished = true;

            ChangeServerState(ServerState.Stopping);
        }
        #endregion




        #region Private methods
        //
        // Server thread. Wait client requesr and bi-directional exchange
        //
        protected void Run()
        {
            // Receives datagrams, answers polls and dispatches commands until finished is set,
            // then closes the socket.
            UdpClient listener = new UdpClient();

            try
            {
                byte[] udpCommPacket = new byte[1024];
                IPEndPoint bindPoint = new IPEndPoint(IPAddress.Any, this.port);

                // Address reuse lets the port be bound even if another socket holds it. The
                // one-second receive timeout makes Receive throw regularly, so the loop can
                // re-check finished and the three-second client timeout.
                listener.ExclusiveAddressUse = false;
                listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000);
                listener.Client.Bind(bindPoint);

                // With a port of 0 the OS assigns one at Bind. Reading LocalEndPoint back stores
                // the real port so it can be shown to the user.
                if (!this.customPort)
                {
                    this.port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
                }

                ChangeServerState(ServerState.Listening);

                while (!finished)
                {
                    long Now = ((DateTimeOffset)DateTime.Now).ToUnixTimeSeconds();

                    // If no poll has arrived for more than three seconds, the state falls back
                    // from Connected to Listening.
                    if (Now - lastReceivedFromClient > 3)
                    {
                        ChangeServerState(ServerState.Listening);
                    }

                    IPEndPoint c = new IPEndPoint(IPAddress.Any, 0);

                    Thread.Sleep(10);

                    try
                    {
                        // A receive timeout lands in the catch below. It is logged and treated as
                        // an empty packet, so the loop simply runs again.
                        udpCommPacket = listener.Receive(ref c);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Server.Run exception : " + e.Message);
                        udpCommPacket = null;
                    }

                    if (udpCommPacket != null && udpCommPacket.Length > 0)
                    {
                        // A packet of exactly one byte is a poll, whatever the byte's value. It
                        // marks the client as connected and gets an immediate reply sent to the
                        // sender's endpoint.
                        if (udpCommPacket.Length == 1)
                        {
                            if (state != ServerState.Connected)
                            {
                                ChangeServerState(ServerState.Connected);
                            }

                            lastReceivedFromClient = Now;

                            // Only the client that sent a Title command receives the title, and
                            // only on its next poll. That one reply replaces the telemetry
                            // snapshot for that poll.
                            if (planeTitleRequester != null && planeTitleRequester == c.Address.ToString())
                            {
                                var buf = new List<byte>();

                                // Truncation counts .NET characters before UTF-8 encoding. A
                                // 250-character title is cut to 200 characters, but non-ASCII
                                // characters can make the encoded reply longer than 200 bytes.
                                var plane = MSFS.Data.plane.Length > 200 ? MSFS.Data.plane.Substring(0, 200) : MSFS.Data.plane;

                                buf.AddRange(System.Text.Encoding.UTF8.GetBytes(plane));

                                udpCommPacket = buf.ToArray();

                                listener.Send(udpCommPacket, udpCommPacket.Length, c);

                                planeTitleRequester = null;
                            }
                            else
                            {
                                // The telemetry reply is the raw bytes of each field, one after
                                // another, in this exact order and in the machine's byte order.
                                // Clients decode by offset, so a new field only keeps older
                                // offsets valid when it is appended after spoilers.
                                var buf = new List<byte>();

                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.latitude));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.longitude));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.altitude));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.heading));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.ground));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.attitudePitch));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.attitudeBank));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.airspeed));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.airspeedTrue));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.verticalSpeed));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.barberPole));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.turnCoordinatorBall));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.enginesCount));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.engine1Rpm));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.engine2Rpm));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.engine3Rpm));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.engine4Rpm));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.engine1Pct));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.engine2Pct));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.engine3Pct));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.engine4Pct));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.throttle));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.parkingBreak));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.elevatorTrimPosition));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.flapsHandleIndex));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.flapsHandlePositions));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.flapsAngle));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.gearPos));
                                buf.AddRange(BitConverter.GetBytes(version));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.autopilotMaster));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.autopilotSpeed));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.autopilotHeading));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.autopilotAltitude));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.autopilotVSpeed));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.autopilotATHR));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.autopilotAltitudeHoldOn));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.autopilotVSpeedOn));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.autopilotHeadingOn));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.autopilotFLCHold));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.mixture));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.propAngle));
                                buf.AddRange(BitConverter.GetBytes(MSFS.Data.spoilers));

                                udpCommPacket = buf.ToArray();

                                listener.Send(udpCommPacket, udpCommPacket.Length, c);
                            }
                        }
                        else if (udpCommPacket.Length > 1 && msfs != null && msfs.connected)
                        {
                            switch ((RecvCmd)(udpCommPacket[0]))
                            {
                                case RecvCmd.Title:
                                    // Only records the sender. The title itself goes out on that
                                    // client's next one-byte poll.
                                    planeTitleRequester = c.Address.ToString();
                                    break;
                                case RecvCmd.Teleport:
                                    // Needs 17 bytes: the command byte plus latitude at offset 1
                                    // and longitude at offset 9. A shorter packet is ignored.
                                    if (!HasPayload(udpCommPacket, 2 * sizeof(double)))
                                        break;

                                    double latitude = BitConverter.ToDouble(udpCommPacket, 1);
                                    double longitude = BitConverter.ToDouble(udpCommPacket, 1 + 8);

                                    // With 25 or more bytes, the altitude is read at offset 17.
                                    // Otherwise the event gets a default of 10000.
                                    if (HasPayload(udpCommPacket, 3 * sizeof(double)))
                                    {
                                        double teleportAltitude = BitConverter.ToDouble(udpCommPacket, 1 + 16);

                                        OnTeleport?.Invoke(latitude, longitude, teleportAltitude);
                                    }
                                    else
                                    {
                                        OnTeleport?.Invoke(latitude, longitude, 10000);
                                    }

                                    break;
                                case RecvCmd.Throttle:
                                    // A packet such as [2, eight bytes of a double] decodes here:
                                    // 2 is Throttle, and the double is read from offset 1.
                                    if (!HasPayload(udpCommPacket, sizeof(double)))
                                        break;

                                    double throttle = BitConverter.ToDouble(udpCommPacket, 1);

                                    OnThrottleChange?.Invoke(throttle);
                                    break;
                                case RecvCmd.Flaps:
                                    // Flaps and Spoilers carry a four-byte int instead of a
                                    // double, so they need at least five bytes in total.
                                    if (!HasPayload(udpCommPacket, sizeof(int)))
                                        break;

                                    int flaps = BitConverter.ToInt32(udpCommPacket, 1);

                                    OnFlapsChange?.Invoke(flaps);
                                    break;
                                case RecvCmd.Spoilers:
                                    if (!HasPayload(udpCommPacket, sizeof(int)))
                                        break;

                                    int spoilers = BitConverter.ToInt32(udpCommPacket, 1);

                                    OnSpoilersChange?.Invoke(spoilers);
                                    break;
                                case RecvCmd.Trim:
                                    if (!HasPayload(udpCommPacket, sizeof(double)))
                                        break;

                                    double elevatorTrim = BitConverter.ToDouble(udpCommPacket, 1);

                                    OnTrimChange?.Invoke(elevatorTrim);
                                    break;
                                case RecvCmd.AP_Master:
                                    bool active = BitConverter.ToBoolean(udpCommPacket, 1);

                                    OnAPActivate?.Invoke(active);
                                    break;
                                // Commands with no argument need only the command byte plus any
                                // one extra byte, since single-byte packets are treated as polls.
                                case RecvCmd.AutoThrottle:
                                    OnAPAutoThrottle?.Invoke();
                                    break;
                                case RecvCmd.AutopilotFLCHold:
                                    bool flch_active = BitConverter.ToBoolean(udpCommPacket, 1);

                                    OnAutopilotFLCHold?.Invoke(flch_active);
                                    break;
                                case RecvCmd.AutopilotSpeed:
                                    if (!HasPayload(udpCommPacket, sizeof(double)))
                                        break;

                                    double speed = BitConverter.ToDouble(udpCommPacket, 1);

                                    OnAutopilotSpeed?.Invoke(speed);
                                    break;
                                case RecvCmd.AP_HDG_Hold:
                                    OnAutopilotHeadingHold?.Invoke();
                                    break;
                                case RecvCmd.AutopilotHeadingChange:
                                    if (!HasPayload(udpCommPacket, sizeof(double)))
                                        break;

                                    double heading = BitConverter.ToDouble(udpCommPacket, 1);

                                    OnAutopilotHeadingChange?.Invoke(heading);
                                    break;
                                case RecvCmd.AutopilotAltitudeSetVarEnglish:
                                    if (!HasPayload(udpCommPacket, sizeof(double)))
                                        break;

                                    double altitude = BitConverter.ToDouble(udpCommPacket, 1);

                                    OnAutopilotAltitudeSet?.Invoke(altitude);
                                    break;
                                case RecvCmd.AutopilotAltHoldOn:
                                    OnAutopilotAltitudeHoldOn?.Invoke();
                                    break;
                                case RecvCmd.AutopilotVerticalSpeedSwitch:
                                    bool vs_Active = BitConverter.ToBoolean(udpCommPacket, 1);

                                    OnAutopilotVerticalSpeedOn?.Invoke(vs_Active);
                                    break;
                                case RecvCmd.AutopilotVerticalSpeed:
                                    if (!HasPayload(udpCommPacket, sizeof(double)))
                                        break;

                                    double verticalSpeed = BitConverter.ToDouble(udpCommPacket, 1);

                                    OnAutopilotVerticalSpeed?.Invoke(verticalSpeed);
                                    break;
                                case RecvCmd.AutopilotVerticalSpeedDecreese:
                                    OnAutopilotVerticalSpeedDecreese?.Invoke();
                                    break;
                                case RecvCmd.AutopilotVerticalSpeedIncreese:
                                    OnAutopilotVerticalSpeedIncreese?.Invoke();
                                    break;
                                case RecvCmd.Gear:
                                    bool gearPosition = BitConverter.ToBoolean(udpCommPacket, 1);

                                    OnGearChange?.Invoke(gearPosition);
                                    break;
                                case RecvCmd.ParkingBRK:
                                    bool parkingBreak = BitConverter.ToBoolean(udpCommPacket, 1);

                                    OnParkingBrake?.Invoke(parkingBreak);
                                    break;
                                case RecvCmd.Mixture:
                                    if (!HasPayload(udpCommPacket, sizeof(double)))
                                        break;

                                    double mixture = BitConverter.ToDouble(udpCommPacket, 1);

                                    OnMixtureChange?.Invoke(mixture);
                                    break;
                                case RecvCmd.PropAngle:
                                    if (!HasPayload(udpCommPacket, sizeof(double)))
                                        break;

                                    double propAngle = BitConverter.ToDouble(udpCommPacket, 1);

                                    OnPropAngleChange?.Invoke(propAngle);
                                    break;
                                // None, or any byte value with no case here, is ignored without a
                                // reply.
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (ThreadInterruptedException e)
            {
                Console.WriteLine("ThreadInterruptedException: " + e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception (Run()) " + e.Message);
            }

            // close socket
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }

            // Set directly rather than through ChangeServerState, so no OnServerConnectionChanged
            // event is raised for the return to Idle.
            state = ServerState.Idle;
        }

        // Whether the packet carries at least the given number of bytes after the command byte
        private static bool HasPayload(byte[] packet, int size)
        {
            return packet.Length >= 1 + size;
        }

        // Get server ip
        public static string GetLocalIP()
        {
            // Returns the first qualifying IPv4 address in interface enumeration order, or the
            // loopback address when none qualifies.
            string[] ipAddresses = GetAllLocalIP();

            if (ipAddresses.Length == 0)
            {
                return "127.0.0.1";
            }

            return ipAddresses[0];
        }
        /// <summary>
        /// Collects IPv4 addresses from Wi-Fi and Ethernet interfaces that are up and have at least
        /// one gateway. Interfaces without a gateway, and all IPv6 addresses, are skipped. The
        /// result may be empty.
        /// </summary>
        public static string[] GetAllLocalIP()
        {
            var ipAddrList = new List<string>();

            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                    item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    if (item.OperationalStatus == OperationalStatus.Up)
                    {
                        var adapterProperties = item.GetIPProperties();

                        if (adapterProperties.GatewayAddresses.FirstOrDefault() != null)
                        {
                            foreach (UnicastIPAddressInformation ip in adapterProperties.UnicastAddresses)
                            {
                                if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    ipAddrList.Add(ip.Address.ToString());
                                }
                            }
                        }
                    }
                }
            }

            return ipAddrList.ToArray();
        }
        #endregion
    }
}
