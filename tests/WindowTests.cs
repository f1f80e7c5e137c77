/*
 * Drives the phone client's commands through a Pilot and checks what comes back: the status text,
 * the byte layout of a poll reply, the sim variables a command changes and the event lines it
 * writes to the console. The last two tests build a Server alone in a fresh folder to check how it
 * reads settings.json and picks its port. Offsets below are fixed positions in the 282-byte reply.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace MSFS
{
    /// <summary>
    /// The phone client's jobs, through the main window as the program joins MSFS and Server.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// Values are read and written in the machine's byte order, as BitConverter does; Doubles
        /// joins 8-byte values, so Doubles(51.5, -0.12, 2500) is 24 bytes.
        /// </summary>
        static double Double(byte[] state, int offset) => BitConverter.ToDouble(state, offset);
        static int Int(byte[] state, int offset) => BitConverter.ToInt32(state, offset);
        static byte[] Doubles(params double[] values) => values.SelectMany(value => BitConverter.GetBytes(value)).ToArray();

        /// <summary>
        /// Lines are joined with Environment.NewLine, as Console.WriteLine ends them, so Contains
        /// on a joined block checks that the events came consecutively and in this order.
        /// </summary>
        static string Events(params string[] lines) => string.Join(Environment.NewLine, lines.Select(line => "SimConnect event: " + line));

        [Fact]
        public void The_window_shows_the_simulator_connected_and_the_server_listening_with_its_ip_and_port()
        {
            using (var pilot = new Pilot())
            {
                // The server reaches Listening on its own time, so the test pumps until the label
                // shows it.
                Assert.True(Pilot.Pump(() => pilot.form.Controls[0].Text.Contains("Server: Listening"), 3000));
                string text = pilot.form.Controls[0].Text;
                Assert.Contains("Simulator: connected", text);
                Assert.Contains("IP: " + Server.GetLocalIP(), text);
                Assert.Contains("Port: " + pilot.port, text);
            }
        }

        [Fact]
        public void A_poll_gets_the_aircraft_state_in_the_order_the_server_writes_it()
        {
            using (var pilot = new Pilot())
            {
                // From the aircraft file: latitude, longitude and altitude at 0, 8 and 16, the
                // engine count 2 at 96, the 5 flap handle positions at 188 and the autopilot
                // altitude 12000 at 226.
                byte[] state = pilot.Poll();
                Assert.Equal(282, state.Length);
                Assert.Equal(47.45, Double(state, 0));
                Assert.Equal(-122.31, Double(state, 8));
                Assert.Equal(430, Double(state, 16));
                Assert.Equal(2, Int(state, 96));
                Assert.Equal(1, Int(state, 172));
                Assert.Equal(5, Int(state, 188));
                Assert.Equal(1, Int(state, 200));
                Assert.Equal(1700, BitConverter.ToInt16(state, 204));
                Assert.Equal(12000, Double(state, 226));
            }
        }

        [Fact]
        public void Title_makes_the_next_poll_answer_with_the_aircraft_title()
        {
            using (var pilot = new Pilot())
            {
                // With 0 this resolves to Send(params byte[]), a two-byte packet; the next reply
                // is expected to be the UTF-8 title instead of the state.
                pilot.Send((byte)Server.RecvCmd.Title, 0);
                Assert.NotNull(pilot.Poll(reply => Encoding.UTF8.GetString(reply) == "Airbus A320 Neo"));
            }
        }

        [Fact]
        public void Teleport_moves_the_aircraft_and_without_an_altitude_puts_it_at_10000_ft()
        {
            using (var pilot = new Pilot())
            {
                pilot.Send((byte)Server.RecvCmd.Teleport, Doubles(51.5, -0.12, 2500));
                Assert.NotNull(pilot.Poll(state => Double(state, 0) == 51.5 && Double(state, 8) == -0.12 && Double(state, 16) == 2500));
                // Two doubles leave out the altitude, and the reply is expected to show 10000.
                pilot.Send((byte)Server.RecvCmd.Teleport, Doubles(40.6, -73.8));
                Assert.NotNull(pilot.Poll(state => Double(state, 0) == 40.6 && Double(state, 8) == -73.8 && Double(state, 16) == 10000));
            }
        }

        [Fact]
        public void Throttle_mixture_prop_flaps_spoilers_and_trim_show_in_the_next_poll()
        {
            using (var pilot = new Pilot())
            {
                // Throttle, mixture, prop and trim travel as 8-byte doubles, flaps and spoilers as
                // 4-byte ints.
                pilot.Send((byte)Server.RecvCmd.Throttle, Doubles(75));
                pilot.Send((byte)Server.RecvCmd.Mixture, Doubles(80));
                pilot.Send((byte)Server.RecvCmd.PropAngle, Doubles(90));
                pilot.Send((byte)Server.RecvCmd.Flaps, BitConverter.GetBytes(3));
                pilot.Send((byte)Server.RecvCmd.Spoilers, BitConverter.GetBytes(50));
                pilot.Send((byte)Server.RecvCmd.Trim, Doubles(-0.25));
                // Trim is sent last, so its value at 176 is the one waited on.
                byte[] state = pilot.Poll(reply => Double(reply, 176) == -0.25);
                Assert.NotNull(state);
                Assert.Equal(75, Double(state, 164));
                Assert.Equal(80, Double(state, 262));
                Assert.Equal(90, Double(state, 270));
                Assert.Equal(3, Int(state, 184));
                Assert.Equal(50, Int(state, 278));
            }
        }

        [Fact]
        public void Gear_parking_brake_and_autopilot_master_reach_the_simulator_as_events()
        {
            using (var pilot = new Pilot())
            {
                // Each sends one byte after the command, and the expected events carry that byte
                // as their data.
                pilot.Send((byte)Server.RecvCmd.Gear, 0);
                pilot.Send((byte)Server.RecvCmd.ParkingBRK, 1);
                pilot.Send((byte)Server.RecvCmd.AP_Master, 1);
                // Waits for the last event, then checks all three as consecutive lines.
                Assert.True(Pilot.Pump(() => pilot.Output.Contains(Events("AP_MASTER 1")), 2000));
                Assert.Contains(Events("GEAR_SET 0", "PARKING_BRAKES 1", "AP_MASTER 1"), pilot.Output);
            }
        }

        [Fact]
        public void Autopilot_speed_goes_through_the_speed_slot_on_a_320_and_through_flight_level_change_elsewhere()
        {
            using (var pilot = new Pilot())
            {
                // 251.8 is expected to reach AP_SPD_VAR_SET as 251, cut off rather than rounded.
                pilot.Send((byte)Server.RecvCmd.AutopilotSpeed, Doubles(251.8));
                Assert.True(Pilot.Pump(() => pilot.Output.Contains(Events("SPEED_SLOT_INDEX_SET 1")), 2000));
                Assert.Contains(Events("SPEED_SLOT_INDEX_SET 2", "AP_SPD_VAR_SET 251", "SPEED_SLOT_INDEX_SET 1"), pilot.Output);
            }
            // Only the title differs, so the title alone picks the flight-level-change path with
            // no speed slot events.
            using (var pilot = new Pilot(Pilot.Aircraft.Replace("Airbus A320 Neo", "Cessna 172")))
            {
                pilot.Send((byte)Server.RecvCmd.AutopilotSpeed, Doubles(251.8));
                Assert.True(Pilot.Pump(() => pilot.Output.Contains(Events("FLIGHT_LEVEL_CHANGE_ON 0")), 2000));
                Assert.Contains(Events("AP_SPD_VAR_SET 251", "FLIGHT_LEVEL_CHANGE_ON 0"), pilot.Output);
                Assert.DoesNotContain("SPEED_SLOT_INDEX_SET", pilot.Output);
            }
        }

        [Fact]
        public void A_command_too_short_for_its_payload_changes_nothing()
        {
            using (var pilot = new Pilot())
            {
                // Each payload is short of its full size: one double instead of at least two, four
                // bytes for an 8-byte double, two for a 4-byte int.
                pilot.Send((byte)Server.RecvCmd.Teleport, Doubles(10));
                pilot.Send((byte)Server.RecvCmd.Throttle, 1, 2, 3, 4);
                pilot.Send((byte)Server.RecvCmd.Flaps, 3, 0);
                // A whole command after them shows that they have been handled.
                pilot.Send((byte)Server.RecvCmd.Trim, Doubles(0.5));
                byte[] state = pilot.Poll(reply => Double(reply, 176) == 0.5);
                Assert.NotNull(state);
                // Latitude keeps the file's 47.45; throttle and flaps are absent from the file and
                // read 0, so 0 means unchanged.
                Assert.Equal(47.45, Double(state, 0));
                Assert.Equal(0, Double(state, 164));
                Assert.Equal(0, Int(state, 184));
            }
        }

        [Fact]
        public void Without_settings_json_the_server_writes_port_0_and_listens_on_a_port_that_it_picks()
        {
            // A fresh empty folder means no settings.json exists.
            Environment.CurrentDirectory = Pilot.Folder();
            var server = new Server();
            try
            {
                // The port is filled in after construction, so it is awaited.
                Assert.True(Pilot.Pump(() => server.port != 0, 2000));
                Assert.Equal("{\"port\":0,\"customPort\":false}", File.ReadAllText("settings.json"));
                using (var client = new UdpClient())
                {
                    client.Client.ReceiveTimeout = 2000;
                    client.Send(new byte[] { 0 }, 1, new IPEndPoint(IPAddress.Loopback, server.port));
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    // No MSFS is attached to this server, yet the poll is expected to get a full
                    // 282-byte reply.
                    Assert.Equal(282, client.Receive(ref from).Length);
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void A_custom_port_already_in_use_gives_PortBusy()
        {
            Environment.CurrentDirectory = Pilot.Folder();
            // Binding port 0 holds a port the system picks, and settings.json then asks for that
            // same port.
            using (var busy = new UdpClient(0))
            {
                File.WriteAllText("settings.json", "{\"port\":" + ((IPEndPoint)busy.Client.LocalEndPoint).Port + ",\"customPort\":true}");
                Assert.Equal(Server.ServerState.PortBusy, new Server().state);
            }
        }
    }
}
