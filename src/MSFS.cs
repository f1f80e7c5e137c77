/*
 * Keeps a SimConnect session open with the simulator for one window, reads a block of aircraft
 * state every visual frame into the static Data, and sends control and autopilot changes back. The
 * constructor opens the session and starts a two-second timer that reopens it whenever connected
 * is false. The window procedure must pass WM_USER_SIMCONNECT messages to ReceiveMessage, and
 * every SimConnect callback runs there: OnRecvOpen marks the session live, quit and exception
 * messages tear it down, and data messages replace Data. The public On* setters call through
 * simconnect directly, so they need a live session, and several pick a different event sequence
 * when the aircraft title contains "320".
 */
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Runtime.InteropServices;
using System.Timers;

namespace MSFS
{

    public class MSFS
    {
        /// <summary>
        /// 0x0402 is WM_USER (0x0400) plus 2, a private window message number. SimConnect posts it
        /// to hWnd whenever messages are waiting, and the window procedure must test for this same
        /// value before calling ReceiveMessage.
        /// </summary>
        public const int WM_USER_SIMCONNECT = 0x0402;
        /// <summary>
        /// Raised from Disconnect and OnRecvOpen, each time after connected has been updated, so
        /// handlers can read the new state from connected. Connect begins with Disconnect, so the
        /// event also fires on every timer retry while the simulator is unavailable, with connected
        /// still false.
        /// </summary>
        public event ConnectionChangedHandler OnConnectionChange;
        public delegate void ConnectionChangedHandler();
        /// <summary>
        /// Set true only in OnRecvOpen, after the simulator has accepted the session, and false in
        /// Disconnect. OnTimer reads it to decide whether to reconnect.
        /// </summary>
        public bool connected = false;
        protected System.Timers.Timer timer;
        /// <summary>
        /// Null before the first successful construction, after a COMException from the SimConnect
        /// constructor, and after CleanUp. Every Connect call replaces it. The setters dereference
        /// it, so they throw NullReferenceException whenever it is null.
        /// </summary>
        protected SimConnect simconnect;
        protected IntPtr hWnd = new IntPtr(0);
        /// <summary>
        /// Static, so it holds the latest frame from whichever instance received one last. Until
        /// the first frame arrives it is the default struct, with plane null and every number zero,
        /// which is why the title checks below test plane for null first.
        /// </summary>
        public static MainData Data;

        public MSFS(IntPtr hWnd)
        {
            this.hWnd = hWnd;
            // The first attempt happens at once. If the simulator is not running it fails quietly,
            // and the timer created next retries.
            Connect();
            // Elapsed is raised on the window's thread, which also pumps ReceiveMessage, so the
            // retry in OnTimer never replaces simconnect while it is in use there. Without a window
            // it runs on a thread-pool thread.
            timer = new System.Timers.Timer(2000);
            timer.SynchronizingObject = System.Windows.Forms.Control.FromHandle(hWnd);
            timer.Elapsed += OnTimer;
            timer.AutoReset = true;
            timer.Enabled = true;
        }

        /// <summary>
        /// Runs every 2000 ms and does nothing while connected is true, so a live session is never
        /// replaced. Between Connect and the arrival of OnRecvOpen, connected is still false. A
        /// session whose open message has not been pumped before the next tick is therefore torn
        /// down and rebuilt.
        /// </summary>
        private void OnTimer(System.Object sender, ElapsedEventArgs e)
        {
            if (connected == false)
            {
                Connect();
            }
        }

        public void Connect()
        {
            // Disposing the earlier session first leaves at most one SimConnect object per
            // instance and resets connected, so each retry starts from scratch.
            Disconnect();
            try
            {
                // Creating the object only asks for a session; success is reported later by
                // OnRecvOpen through ReceiveMessage. When the simulator cannot be reached this
                // throws a COMException, which the catch below absorbs.
                simconnect = new SimConnect("Managed Data Request", this.hWnd, WM_USER_SIMCONNECT, null, 0);

                // Handlers are attached before this method returns, and so before ReceiveMessage
                // can dispatch anything for the new session.
                simconnect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(OnRecvOpen);
                simconnect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(OnRecvQuit);
                simconnect.OnRecvEvent += new SimConnect.RecvEventEventHandler(OnRecvEvent);
                simconnect.OnRecvException += new SimConnect.RecvExceptionEventHandler(OnRecvException);
                simconnect.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler(OnRecvSimobjectDataBytype);
                simconnect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(this.OnRecvSimobjectData);

                // Each AddToDataDefinition call appends one SimVar to the named definition, and
                // the order of the calls fixes the byte layout SimConnect delivers. For MainData
                // that layout must match the fields of the MainData struct one for one, including
                // the autopilot, mixture, propeller and spoiler entries added further down.
                // STRING256 fills the 256-character plane field, FLOAT64 a double and INT32 an
                // int.
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "Title", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "PLANE LATITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "PLANE LONGITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "PLANE ALTITUDE", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "PLANE HEADING DEGREES MAGNETIC", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "PLANE ALT ABOVE GROUND", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "VERTICAL SPEED", "Feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AMBIENT TEMPERATURE", "Celsius", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "ATTITUDE INDICATOR PITCH DEGREES", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "ATTITUDE INDICATOR BANK DEGREES", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AIRSPEED INDICATED", "Knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AIRSPEED TRUE", "Knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AIRSPEED BARBER POLE", "Knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "TURN COORDINATOR BALL", "Position", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // INT32 entries occupy 4 bytes and map to int fields. Declaring this one FLOAT64
                // would take 8 bytes and shift every later MainData field out of place.
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "NUMBER OF ENGINES", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "GENERAL ENG RPM:1", "Rpm", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "GENERAL ENG RPM:2", "Rpm", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "GENERAL ENG RPM:3", "Rpm", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "GENERAL ENG RPM:4", "Rpm", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "GENERAL ENG PCT MAX RPM:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "GENERAL ENG PCT MAX RPM:2", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "GENERAL ENG PCT MAX RPM:3", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "GENERAL ENG PCT MAX RPM:4", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "BRAKE PARKING POSITION", "Position", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "ELEVATOR TRIM POSITION", "Position", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "FLAPS HANDLE INDEX", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "FLAPS NUM HANDLE POSITIONS", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "TRAILING EDGE FLAPS LEFT ANGLE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "GEAR HANDLE POSITION", "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // Teleport and Engines, and most of the one-variable definitions after them, are
                // written by the setters rather than requested. Each list of variables follows the
                // field order of the struct sent with it; for example, latitude, longitude and
                // altitude match Teleport.
                simconnect.AddToDataDefinition(DEFINITIONS.Teleport, "PLANE LATITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.Teleport, "PLANE LONGITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.Teleport, "PLANE ALTITUDE", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // Four throttle levers in engine order, matching engine1 to engine4 of the Engines
                // struct.
                simconnect.AddToDataDefinition(DEFINITIONS.Engines, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.Engines, "GENERAL ENG THROTTLE LEVER POSITION:2", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.Engines, "GENERAL ENG THROTTLE LEVER POSITION:3", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.Engines, "GENERAL ENG THROTTLE LEVER POSITION:4", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.Mixture, "GENERAL ENG MIXTURE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.PropAngle, "GENERAL ENG PROPELLER LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.ParkBreak, "BRAKE PARKING POSITION", "Position", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.Flaps, "FLAPS HANDLE INDEX", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.Spoilers, "SPOILERS HANDLE POSITION", "Percent", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.Trim, "ELEVATOR TRIM POSITION", "Position", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simconnect.AddToDataDefinition(DEFINITIONS.Gear, "GEAR POSITION", "Enum", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // These entries go into MainData, not into a separate definition, so they are
                // appended after GEAR HANDLE POSITION. This is why autopilotMaster follows gearPos
                // in the struct.
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AUTOPILOT MASTER", "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AUTOPILOT AIRSPEED HOLD VAR", "Knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AUTOPILOT HEADING LOCK DIR", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AUTOPILOT ALTITUDE LOCK VAR", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AUTOPILOT VERTICAL HOLD VAR", "Feet/minute", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AUTOTHROTTLE ACTIVE", "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AUTOPILOT ALTITUDE LOCK", "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AUTOPILOT VERTICAL HOLD", "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AUTOPILOT HEADING LOCK", "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "AUTOPILOT AIRSPEED HOLD", "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // Also appended to MainData, last, so mixture, propAngle and spoilers are the
                // final three struct fields. spoilers is an int because this variable is declared
                // INT32.
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "GENERAL ENG MIXTURE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "GENERAL ENG PROPELLER LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.MainData, "SPOILERS HANDLE POSITION", "Percent", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // Mappings belong to the session, so they are redone on every Connect. Each client
                // event ID that a setter transmits is mapped in this block. FLAPS_DOWN is the only
                // one that is also added to GROUP0.
                simconnect.MapClientEventToSimEvent(EVENTS.FLAPS_DOWN, "FLAPS_DOWN");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP0, EVENTS.FLAPS_DOWN, false);

                simconnect.MapClientEventToSimEvent(EVENTS.KEY_GEAR_TOGGLE, "GEAR_TOGGLE");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_GEAR_SET, "GEAR_SET");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_PARKING_BRAKES, "PARKING_BRAKES");

                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_MASTER, "AP_MASTER");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AUTO_THROTTLE_ARM, "AUTO_THROTTLE_ARM");
                simconnect.MapClientEventToSimEvent(EVENTS.SPEED_SLOT_INDEX_SET, "SPEED_SLOT_INDEX_SET");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_AIRSPEED_ON, "AP_AIRSPEED_ON");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_AIRSPEED_HOLD, "AP_AIRSPEED_HOLD");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_AIRSPEED_SET, "AP_AIRSPEED_SET");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_PANEL_SPEED_ON, "AP_PANEL_SPEED_ON");
                simconnect.MapClientEventToSimEvent(EVENTS.HEADING_SLOT_INDEX_SET, "HEADING_SLOT_INDEX_SET");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_PANEL_HEADING_ON, "AP_PANEL_HEADING_ON");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_PANEL_HEADING_OFF, "AP_PANEL_HEADING_OFF");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_PANEL_HEADING_HOLD, "AP_PANEL_HEADING_HOLD");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_HEADING_BUG_SELECT, "HEADING_BUG_SELECT");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_HEADING_BUG_SET, "HEADING_BUG_SET");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_HEADING_BUG_INC, "HEADING_BUG_INC");
                simconnect.MapClientEventToSimEvent(EVENTS.ALTITUDE_SLOT_INDEX_SET, "ALTITUDE_SLOT_INDEX_SET");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_ALTITUDE_BUG_SELECT, "ALTITUDE_BUG_SELECT");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_ALT_VAR_SET_ENGLISH, "AP_ALT_VAR_SET_ENGLISH");
                // KEY_AP_ALT_HOLD_ON is mapped to AP_ALT_HOLD, a name that differs from the enum
                // member, so OnAutopilotAltitudeHoldOn sends AP_ALT_HOLD.
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_ALT_HOLD_ON, "AP_ALT_HOLD");
                simconnect.MapClientEventToSimEvent(EVENTS.FLIGHT_LEVEL_CHANGE_ON, "FLIGHT_LEVEL_CHANGE_ON");
                simconnect.MapClientEventToSimEvent(EVENTS.FLIGHT_LEVEL_CHANGE_OFF, "FLIGHT_LEVEL_CHANGE_OFF");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_VS_VAR_SET_ENGLISH, "AP_VS_VAR_SET_ENGLISH");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_VS_ON, "AP_VS_ON");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_VS_OFF, "AP_VS_OFF");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_VS_VAR_DEC, "AP_VS_VAR_DEC");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_VS_VAR_INC, "AP_VS_VAR_INC");
                simconnect.MapClientEventToSimEvent(EVENTS.KEY_AP_SPD_VAR_SET, "AP_SPD_VAR_SET");
                simconnect.MapClientEventToSimEvent(EVENTS.AP_PANEL_VS_ON, "AP_PANEL_VS_ON");



                // Registering MainData lets OnRecvSimobjectData cast dwData[0] straight to the
                // struct. Registering Teleport lets OnTeleport pass a Teleport value to
                // SetDataOnSimObject.
                simconnect.RegisterDataDefineStruct<MainData>(DEFINITIONS.MainData);
                simconnect.RegisterDataDefineStruct<Teleport>(DEFINITIONS.Teleport);

                // One standing request for the user aircraft, answered every visual frame. Each
                // reply arrives in OnRecvSimobjectData through ReceiveMessage with
                // REQUESTS.MainData as its request ID.
                simconnect.RequestDataOnSimObject(REQUESTS.MainData, DEFINITIONS.MainData, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
            }
            catch (COMException ex)
            {
                // Only COMException is caught. If the session object was already created, it stays
                // in place with connected false, and the next timer tick disposes it through
                // Disconnect and starts over.
                Console.WriteLine("COMException: " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Call this from the window procedure when WM_USER_SIMCONNECT arrives. All SimConnect
        /// callbacks below run inside this call. Any exception, such as a broken link, ends the
        /// session without reaching the caller, and the timer then rebuilds it.
        /// </summary>
        public void ReceiveMessage()
        {
            try
            {
                if (simconnect != null)
                {
                    // Dispatches pending messages to the OnRecv handlers of this class on the
                    // calling thread.
                    simconnect.ReceiveMessage();
                }
            } catch (Exception)
            {
                // This also catches exceptions thrown by this class's own handlers, because they
                // run inside simconnect.ReceiveMessage.
                Disconnect();
            }
        }

        void Disconnect() {
            // Subscribers are told before the session is disposed. Calling Disconnect twice does
            // no harm to the session, because CleanUp skips a null simconnect, but the event fires
            // both times.
            connected = false;
            OnConnectionChange?.Invoke();
            CleanUp();
        }

        void CleanUp()
        {
            // dispose of the simconnect object
            if (simconnect != null)
            {
                simconnect.Dispose();
                // Nulling the field makes ReceiveMessage skip pumping and keeps Dispose from
                // running twice on the same object.
                simconnect = null;
            }
        }

        void OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
        {
            // Any exception message from the simulator ends the whole session, whatever its code.
            // The timer then reconnects on a later tick.
            SIMCONNECT_EXCEPTION eException = (SIMCONNECT_EXCEPTION)data.dwException;
            Debug.Log("Exception: " + eException);
            Disconnect();
        }

        void OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            // The simulator ending the session leads to the same teardown, and OnTimer keeps
            // retrying until a new session opens.
            Disconnect();
        }

        void OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
            // The only place where connected becomes true.
            connected = true;
            OnConnectionChange?.Invoke();
        }

        void OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            // Only replies to the MainData request are handled; other request IDs fall through.
            // dwData[0] is marshalled with the struct registered in Connect, and assigning it
            // replaces the whole static Data at once.
            switch ((REQUESTS)data.dwRequestID)
            {
                case REQUESTS.MainData:
                    Data = (MainData)data.dwData[0];
                    break;
            }
        }

        void OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent)
        {
            switch ((EVENTS)recEvent.uEventID)
            {
                case EVENTS.PITOT_TOGGLE: break;
                case EVENTS.FLAPS_INC: break;
                case EVENTS.FLAPS_DEC: break;
                case EVENTS.FLAPS_UP: break;
                case EVENTS.FLAPS_DOWN:
                    break;
            }
        }

        void OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
        {
        }

        /// <summary>
        /// The values go through the Teleport definition, so latitude and longitude are in degrees
        /// and altitude is in feet, in that order.
        /// </summary>
        public void OnTeleport(double latitude, double longitude, double teleportAltitude)
        {
            Teleport data = new Teleport();
            data.latitude = latitude;
            data.longitude = longitude;
            data.altitude = teleportAltitude;
            simconnect.SetDataOnSimObject(DEFINITIONS.Teleport, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_DATA_SET_FLAG.DEFAULT, data);
        }

        /// <summary>
        /// One value goes to all four throttle lever variables, so an aircraft with fewer engines
        /// still receives four writes. The unit is percent, so 75.0 puts every lever at 75%.
        /// </summary>
        public void OnThrottleChange(double throttle)
        {
            Engines data = new Engines();
            data.engine1 = throttle;
            data.engine2 = throttle;
            data.engine3 = throttle;
            data.engine4 = throttle;
            simconnect.SetDataOnSimObject(DEFINITIONS.Engines, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_DATA_SET_FLAG.DEFAULT, data);
        }

        /// <summary>
        /// Only engine 1's mixture lever is written, in percent.
        /// </summary>
        public void OnMixtureChange(double mixture)
        {
            Mixtures data = new Mixtures();
            data.mixture1 = mixture;
            simconnect.SetDataOnSimObject(DEFINITIONS.Mixture, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_DATA_SET_FLAG.DEFAULT, mixture);
        }
        /// <summary>
        /// Only engine 1's propeller lever is written, in percent.
        /// </summary>
        public void OnPropAngleChange(double propAngle)
        {
            PropAngle data = new PropAngle();
            data.propangle1 = propAngle;
            simconnect.SetDataOnSimObject(DEFINITIONS.PropAngle, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_DATA_SET_FLAG.DEFAULT, data);
        }

        /// <summary>
        /// Sends the PARKING_BRAKES event with 1 or 0 as its data instead of writing the ParkBreak
        /// definition. The ParkBreak struct only carries the converted value.
        /// </summary>
        public void OnParkingBrakeChange(bool pb)
        {
            ParkBreak data = new ParkBreak();
            data.parkingBreak = pb ? 1 : 0;
            simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_PARKING_BRAKES, (uint)data.parkingBreak, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        }

        /// <summary>
        /// flaps is a handle index in the same terms as MainData.flapsHandleIndex.
        /// MainData.flapsHandlePositions reports how many positions the current aircraft has.
        /// </summary>
        public void OnFlapsChange(int flaps)
        {
            Flaps data = new Flaps();
            data.flaps = flaps;
            simconnect.SetDataOnSimObject(DEFINITIONS.Flaps, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_DATA_SET_FLAG.DEFAULT, data);
        }

        /// <summary>
        /// An integer percent, so 50 asks for the handle at half travel.
        /// </summary>
        public void OnSpoilersChange(int spoilers)
        {
            Spoilers data = new Spoilers();
            data.spoilers = spoilers;
            simconnect.SetDataOnSimObject(DEFINITIONS.Spoilers, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_DATA_SET_FLAG.DEFAULT, data.spoilers);
        }

        /// <summary>
        /// Written in the same Position units that MainData.elevatorTrimPosition reads back.
        /// </summary>
        public void OnTrimChange(double elevatorTrim)
        {
            Trim data = new Trim();
            data.elevatorTrim = elevatorTrim;
            simconnect.SetDataOnSimObject(DEFINITIONS.Trim, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_DATA_SET_FLAG.DEFAULT, data);
        }

        /// <summary>
        /// Sends GEAR_SET with 1 for down and 0 for up instead of writing the Gear definition.
        /// </summary>
        public void OnGearChange(bool gearDown)
        {
            uint gearState = gearDown ? (uint)1 : (uint)0;
            simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_GEAR_SET, gearState, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        }

        /// <summary>
        /// Carries only the 0 or 1 that OnAPActivate sends as AP_MASTER event data.
        /// </summary>
        public struct AutoPilot
        {
            public int enabled;
        };

        public void OnAPActivate(bool enabled)
        {
            AutoPilot data = new AutoPilot();
            data.enabled = enabled ? 1 : 0;
            simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_MASTER, (uint)data.enabled, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        }

        public void OnAPAutoThrottle()
        {
            // The event data is always 0, so the caller cannot ask for on or off here.
            simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AUTO_THROTTLE_ARM, (uint)0, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        }

        /// <summary>
        /// Speed is in knots and the uint cast truncates, so 250.9 sends 250. On titles containing
        /// "320", the value is sent while speed slot index 2 is selected, and slot 1 is selected
        /// again afterward. On other titles, FLIGHT_LEVEL_CHANGE_ON follows right after the target
        /// is set.
        /// </summary>
        public void OnAutopilotSpeedChange(double speed)
        {
            
            // The title test is a plain substring match on Data.plane, so any title containing 320
            // anywhere takes this branch. The same test recurs in the methods below.
            if(Data.plane != null && Data.plane.ToLower().Contains("320"))
            {

                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.SPEED_SLOT_INDEX_SET, (uint)2, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_SPD_VAR_SET, (uint)speed, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.SPEED_SLOT_INDEX_SET, (uint)1, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                
            } else
            {

                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_SPD_VAR_SET, (uint)speed, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.FLIGHT_LEVEL_CHANGE_ON, (uint)0, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

            }
        }

        /// <summary>
        /// The parameter is the current FLC state. true sends FLIGHT_LEVEL_CHANGE_OFF. false first
        /// sets the speed target to the current indicated airspeed from Data, then turns FLC on.
        /// Titles containing 320 send nothing.
        /// </summary>
        public void OnAutopilotFLCHold(bool active)
        {
            
            if(Data.plane == null || !Data.plane.ToLower().Contains("320"))
            {
                if(active)
                {
                    this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.FLIGHT_LEVEL_CHANGE_OFF, (uint)0, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                }
                else
                {
                    // Data.airspeed is only as fresh as the last MainData frame and is truncated,
                    // so 143.7 knots gives a target of 143.
                    this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_SPD_VAR_SET, (uint)Data.airspeed, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.FLIGHT_LEVEL_CHANGE_ON, (uint)0, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                }
            }
        }

        /// <summary>
        /// On titles containing 320, this selects heading slot 2 when MainData.autopilotHeadingOn,
        /// read from AUTOPILOT HEADING LOCK, is 1, and slot 1 otherwise. On other titles it sends
        /// AP_PANEL_HEADING_HOLD with data 0.
        /// </summary>
        public void OnAutopilotHeadingOn()
        {
            
            if (Data.plane != null && Data.plane.ToLower().Contains("320"))
            {
                if (Data.autopilotHeadingOn == 1)
                {
                    this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.HEADING_SLOT_INDEX_SET, (uint)2, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                }
                else
                {
                    
                    this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.HEADING_SLOT_INDEX_SET, (uint)1, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    
                }
            } else
            {
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_PANEL_HEADING_HOLD, (uint)0, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
        }

        /// <summary>
        /// Heading is truncated, so 359.6 sends 359. On titles containing 320, the value is sent
        /// while heading slot index 2 is selected, and slot 1 is selected again afterward.
        /// </summary>
        public void OnAutopilotHeadingChange(double heading)
        {
            
            if (Data.plane != null && Data.plane.ToLower().Contains("320"))
            {

                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.HEADING_SLOT_INDEX_SET, (uint)2, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_HEADING_BUG_SET, (uint)heading, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.HEADING_SLOT_INDEX_SET, (uint)1, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                
            } else
            {
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_HEADING_BUG_SET, (uint)heading, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
        }

        /// <summary>
        /// Altitude is in feet and truncated, so 35000.0 sends 35000. On titles containing 320,
        /// FLIGHT_LEVEL_CHANGE_ON with data 1 follows.
        /// </summary>
        public void OnAutopilotAltitudeChange(double altitude)
        {
            if (Data.plane != null && Data.plane.ToLower().Contains("320"))
            {
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_ALT_VAR_SET_ENGLISH, (uint)altitude, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.FLIGHT_LEVEL_CHANGE_ON, (uint)1, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

               
            } else
            {
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_ALT_VAR_SET_ENGLISH, (uint)altitude, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
        }

        /// <summary>
        /// Sends AP_ALT_HOLD, through the mapping made in Connect, with data 0.
        /// </summary>
        public void OnAutopilotAltitudeHoldOn()
        {
            this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_ALT_HOLD_ON, (uint)0, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        }

        /// <summary>
        /// true sends AP_VS_ON and false sends AP_VS_OFF, both with data 0.
        /// </summary>
        public void OnVerticalSpeedOn(bool activete)
        {
            
            if(activete)
            {
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_VS_ON, (uint)0, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }else
            {
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_VS_OFF, (uint)0, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
        }

        /// <summary>
        /// The vertical speed target is in feet per minute, while MainData.verticalSpeed is in feet
        /// per second. For example, 10 ft/s equals 600 ft/min. A descent is negative and goes as its
        /// two's complement. On A320 titles the VS panel mode is also switched on.
        /// </summary>
        public void OnAutopilotVerticalSpeed(double verticalSpeed)
        {
            
            if (Data.plane != null && Data.plane.ToLower().Contains("320"))
            {
                // For example, -500.0 becomes int -500 and then uint 4294966796, while -512.9
                // first truncates to -512. Casting to int first keeps the sign for that
                // conversion.
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_VS_VAR_SET_ENGLISH, (uint)(int)verticalSpeed, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.AP_PANEL_VS_ON, (uint)1, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            } else
            {
                this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_VS_VAR_SET_ENGLISH, (uint)(int)verticalSpeed, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
        }

        /// <summary>
        /// One decrement of the vertical speed target per call; no amount is passed.
        /// </summary>
        public void OnaAutopilotVerticalSpeedDecreese()
        {
            this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_VS_VAR_DEC, (uint)0, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        }

        /// <summary>
        /// One increment of the vertical speed target per call; no amount is passed.
        /// </summary>
        public void OnaAutopilotVerticalSpeedIncreese()
        {
            this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.KEY_AP_VS_VAR_INC, (uint)0, NOTIFICATION_GROUPS.GROUP0, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        }
        /// <summary>
        /// Client definition IDs, numbered from 0 in declaration order. Each one names a variable
        /// list built with AddToDataDefinition in Connect, and the values only need to be distinct
        /// within a session.
        /// </summary>
        private enum DEFINITIONS : uint
        {
            MainData,
            Teleport,
            Engines,
            ParkBreak,
            Flaps,
            Trim,
            Gear,
            GearPercent,
            Autopilot,
            Mixture,
            PropAngle,
            Spoilers,
        };

        /// <summary>
        /// Request IDs that OnRecvSimobjectData compares against dwRequestID.
        /// </summary>
        private enum REQUESTS : uint
        {
            MainData
        };

        /// <summary>
        /// Client event IDs, numbered from 0 in declaration order. A number means nothing to the
        /// simulator until MapClientEventToSimEvent ties it to an event name in Connect, so each ID
        /// a setter transmits must be mapped there.
        /// </summary>
        private enum EVENTS
        {
            PITOT_TOGGLE,
            FLAPS_INC,
            FLAPS_DEC,
            FLAPS_UP,
            FLAPS_DOWN,
            KEY_PARKING_BRAKES,
            KEY_AP_MASTER,
            KEY_AUTO_THROTTLE_ARM,
            KEY_AP_PANEL_SPEED_SET,
            SPEED_SLOT_INDEX_SET,
            KEY_AP_AIRSPEED_SET,
            KEY_AP_AIRSPEED_ON,
            KEY_AP_AIRSPEED_HOLD,
            KEY_AP_PANEL_SPEED_ON,
            KEY_AUTOPILOT_PANEL_AIRSPEED_SET,
            KEY_AP_SPD_VAR_SET,
            HEADING_SLOT_INDEX_SET,
            KEY_AP_PANEL_HEADING_ON,
            KEY_AP_PANEL_HEADING_OFF,
            KEY_HEADING_BUG_SELECT,
            KEY_AP_PANEL_HEADING_HOLD,
            KEY_HEADING_BUG_SET,
            KEY_HEADING_BUG_INC,
            ALTITUDE_SLOT_INDEX_SET,
            KEY_ALTITUDE_BUG_SELECT,
            KEY_AP_PANEL_ALTITUDE_ON,
            KEY_AP_ALT_VAR_SET_ENGLISH,
            KEY_AP_ALT_HOLD_ON,
            FLIGHT_LEVEL_CHANGE_ON,
            FLIGHT_LEVEL_CHANGE_OFF,
            VS_SLOT_INDEX_SET,
            KEY_AP_VS_VAR_SET_ENGLISH,
            KEY_GEAR_TOGGLE,
            KEY_GEAR_SET,
            KEY_AP_VS_VAR_INC,
            KEY_AP_VS_VAR_DEC,
            KEY_AP_VS_ON,
            KEY_AP_VS_OFF,
            AP_PANEL_VS_ON,
            FLIGHT_LEVEL_CHANGE
        };

        /// <summary>
        /// GROUP0 is the group argument of every TransmitClientEvent call here and the group
        /// FLAPS_DOWN was added to.
        /// </summary>
        private enum NOTIFICATION_GROUPS { GROUP0, };

        /// <summary>
        /// Sequential layout with Pack = 1 places fields end to end with no padding, matching the
        /// packed block SimConnect returns. CharSet.Ansi marshals plane as a 256-byte ANSI string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct MainData
        {
            /// <summary>
            /// 256 matches STRING256 in the Title entry of the MainData definition.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string plane;
            public double latitude;
            public double longitude;
            public double altitude;
            public double heading;
            /// <summary>
            /// Fields are matched by position, not by name: ground holds PLANE ALT ABOVE GROUND and
            /// heading holds the magnetic heading.
            /// </summary>
            public double ground;
            public double verticalSpeed;
            public double temperature;
            public double attitudePitch;
            public double attitudeBank;
            public double airspeed;
            public double airspeedTrue;
            public double barberPole;
            public double turnCoordinatorBall;
            public int enginesCount;
            public double engine1Rpm;
            public double engine2Rpm;
            public double engine3Rpm;
            public double engine4Rpm;
            public double engine1Pct;
            public double engine2Pct;
            public double engine3Pct;
            public double engine4Pct;
            /// <summary>
            /// Engine 1's throttle lever only, in percent.
            /// </summary>
            public double throttle;
            public int parkingBreak;
            public double elevatorTrimPosition;
            public int flapsHandleIndex;
            public int flapsHandlePositions;
            public double flapsAngle;
            /// <summary>
            /// Holds GEAR HANDLE POSITION as 0 or 1, not the GEAR POSITION variable used by the
            /// Gear definition.
            /// </summary>
            public int gearPos;
            public int autopilotMaster;
            public double autopilotSpeed;
            public double autopilotHeading;
            public double autopilotAltitude;
            public double autopilotVSpeed;
            public int autopilotATHR;

            /// <summary>
            /// These flags follow definition order: ALTITUDE LOCK, VERTICAL HOLD, HEADING LOCK,
            /// then AIRSPEED HOLD, which lands in autopilotFLCHold.
            /// </summary>
            public int autopilotAltitudeHoldOn;
            public int autopilotVSpeedOn;
            public int autopilotHeadingOn;
            public int autopilotFLCHold;
            public double mixture;
            public double propAngle;
            public int spoilers;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Teleport
        {
            public double latitude;
            public double longitude;
            public double altitude;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Engines
        {
            public double engine1;
            public double engine2;
            public double engine3;
            public double engine4;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Mixtures
        {
            public double mixture1;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct PropAngle
        {
            public double propangle1;
        };



        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct ParkBreak
        {
            public int parkingBreak;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Flaps
        {
            public int flaps;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Spoilers
        {
            public int spoilers;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Trim
        {
            public double elevatorTrim;
        };

        public struct Gear
        {
            public int pos;
        };


    }

}
