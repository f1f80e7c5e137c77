// Stand-in for the flight simulator and its managed SimConnect client, which these machines lack.
// It holds only the members that src/MSFS.cs calls. The user aircraft is a text file named by the
// environment variable SIMCONNECT_AIRCRAFT, one "NAME=value" a line; data writes change its sim
// variables and client events are written to the console. On Windows the simulator SDK's own
// Microsoft.FlightSimulator.SimConnect.dll takes its place.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Microsoft.FlightSimulator.SimConnect
{
    public enum SIMCONNECT_DATATYPE { INT32, FLOAT64, STRING256 }
    public enum SIMCONNECT_PERIOD { VISUAL_FRAME }
    public enum SIMCONNECT_DATA_REQUEST_FLAG { DEFAULT }
    public enum SIMCONNECT_DATA_SET_FLAG { DEFAULT }
    public enum SIMCONNECT_EVENT_FLAG { GROUPID_IS_PRIORITY }
    public enum SIMCONNECT_EXCEPTION { }

    public class SIMCONNECT_RECV { }
    public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV { }
    public class SIMCONNECT_RECV_EVENT : SIMCONNECT_RECV { public uint uEventID; }
    public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV { public uint dwException; }
    public class SIMCONNECT_RECV_SIMOBJECT_DATA : SIMCONNECT_RECV { public uint dwRequestID; public object[] dwData; }
    public class SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE : SIMCONNECT_RECV_SIMOBJECT_DATA { }

    public class SimConnect : IDisposable
    {
        public const uint SIMCONNECT_UNUSED = uint.MaxValue;
        public const uint SIMCONNECT_OBJECT_ID_USER = 0;

        public delegate void RecvOpenEventHandler(SimConnect sender, SIMCONNECT_RECV_OPEN data);
        public delegate void RecvQuitEventHandler(SimConnect sender, SIMCONNECT_RECV data);
        public delegate void RecvEventEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT data);
        public delegate void RecvExceptionEventHandler(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data);
        public delegate void RecvSimobjectDataBytypeEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data);
        public delegate void RecvSimobjectDataEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data);

        public event RecvOpenEventHandler OnRecvOpen;
        public event RecvQuitEventHandler OnRecvQuit;
        public event RecvEventEventHandler OnRecvEvent;
        public event RecvExceptionEventHandler OnRecvException;
        public event RecvSimobjectDataBytypeEventHandler OnRecvSimobjectDataBytype;
        public event RecvSimobjectDataEventHandler OnRecvSimobjectData;

        // The server thread, the retry timer and the window's thread all call in: one lock guards
        // everything below.
        readonly object sync = new object();
        readonly Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<Enum, List<KeyValuePair<string, SIMCONNECT_DATATYPE>>> definitions = new Dictionary<Enum, List<KeyValuePair<string, SIMCONNECT_DATATYPE>>>();
        readonly Dictionary<Enum, Type> structs = new Dictionary<Enum, Type>();
        readonly Dictionary<Enum, Enum> requests = new Dictionary<Enum, Enum>();
        readonly Dictionary<Enum, string> eventNames = new Dictionary<Enum, string>();
        bool opened;
        Timer poster;

        /// <summary>
        /// Throws COMException, as the real client does while the simulator is not running, when
        /// SIMCONNECT_AIRCRAFT is unset or names no file. While open, it posts UserEventWin32 to
        /// hWnd about every 100 ms; with a zero hWnd the caller calls ReceiveMessage itself.
        /// </summary>
        public SimConnect(string szName, IntPtr hWnd, uint UserEventWin32, WaitHandle hEventHandle, uint ConfigIndex)
        {
            string file = Environment.GetEnvironmentVariable("SIMCONNECT_AIRCRAFT");
            if (!File.Exists(file))
            {
                throw new COMException("The simulator is not running: no aircraft file in SIMCONNECT_AIRCRAFT");
            }
            foreach (string line in File.ReadAllLines(file))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    vars[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            if (hWnd != IntPtr.Zero)
            {
                // Under Mono a message reaches a window through the internal XplatUI.PostMessage.
                Assembly forms = typeof(System.Windows.Forms.Form).Assembly;
                Type msg = forms.GetType("System.Windows.Forms.Msg");
                MethodInfo post = forms.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
                object[] message = { hWnd, Enum.ToObject(msg, UserEventWin32), IntPtr.Zero, IntPtr.Zero };
                poster = new Timer(state => post.Invoke(null, message), null, 100, 100);
            }
        }

        public void AddToDataDefinition(Enum DefineID, string DatumName, string UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon, uint DatumID)
        {
            lock (sync)
            {
                if (!definitions.ContainsKey(DefineID))
                {
                    definitions[DefineID] = new List<KeyValuePair<string, SIMCONNECT_DATATYPE>>();
                }
                definitions[DefineID].Add(new KeyValuePair<string, SIMCONNECT_DATATYPE>(DatumName, DatumType));
            }
        }

        public void MapClientEventToSimEvent(Enum EventID, string EventName)
        {
            lock (sync)
            {
                eventNames[EventID] = EventName;
            }
        }

        // The stand-in simulator raises no events of its own, so a notification group has nothing
        // to deliver.
        public void AddClientEventToNotificationGroup(Enum GroupID, Enum EventID, bool bMaskable)
        {
        }

        public void RegisterDataDefineStruct<T>(Enum dwID)
        {
            lock (sync)
            {
                structs[dwID] = typeof(T);
            }
        }

        public void RequestDataOnSimObject(Enum RequestID, Enum DefineID, uint ObjectID, SIMCONNECT_PERIOD Period, SIMCONNECT_DATA_REQUEST_FLAG Flags, uint origin, uint interval, uint limit)
        {
            lock (sync)
            {
                requests[RequestID] = DefineID;
            }
        }

        /// <summary>
        /// Writes a struct's fields, or a single number, into the definition's sim variables in
        /// order, so that the next frame carries them.
        /// </summary>
        public void SetDataOnSimObject(Enum DefineID, uint ObjectID, SIMCONNECT_DATA_SET_FLAG Flags, object pDataSet)
        {
            lock (sync)
            {
                object[] values = pDataSet.GetType().IsPrimitive ? new[] { pDataSet } : pDataSet.GetType().GetFields().Select(field => field.GetValue(pDataSet)).ToArray();
                for (int i = 0; i < values.Length; i++)
                {
                    vars[definitions[DefineID][i].Key] = values[i];
                }
            }
        }

        public void TransmitClientEvent(uint ObjectID, Enum EventID, uint dwData, Enum GroupID, SIMCONNECT_EVENT_FLAG Flags)
        {
            lock (sync)
            {
                Console.WriteLine("SimConnect event: " + eventNames[EventID] + " " + dwData);
            }
        }

        /// <summary>
        /// The first call opens the session. Every call delivers one frame for each data request:
        /// the registered struct, filled in order from its definition's sim variables.
        /// </summary>
        public void ReceiveMessage()
        {
            lock (sync)
            {
                if (!opened)
                {
                    opened = true;
                    OnRecvOpen?.Invoke(this, new SIMCONNECT_RECV_OPEN());
                }
                foreach (KeyValuePair<Enum, Enum> request in requests)
                {
                    Type type = structs[request.Value];
                    FieldInfo[] fields = type.GetFields();
                    object frame = Activator.CreateInstance(type);
                    for (int i = 0; i < fields.Length; i++)
                    {
                        fields[i].SetValue(frame, Read(definitions[request.Value][i]));
                    }
                    OnRecvSimobjectData?.Invoke(this, new SIMCONNECT_RECV_SIMOBJECT_DATA { dwRequestID = Convert.ToUInt32(request.Key), dwData = new[] { frame } });
                }
            }
        }

        // A sim variable that the aircraft file lacks reads 0.
        object Read(KeyValuePair<string, SIMCONNECT_DATATYPE> datum)
        {
            object value;
            if (!vars.TryGetValue(datum.Key, out value))
            {
                value = 0;
            }
            switch (datum.Value)
            {
                case SIMCONNECT_DATATYPE.STRING256:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                case SIMCONNECT_DATATYPE.INT32:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                default:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                poster?.Dispose();
                poster = null;
            }
        }
    }
}
