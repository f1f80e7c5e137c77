/*
 * Holds the simulator link and the phone client's server in one window. It builds both, routes
 * each server command event to its MSFS handler and shows their state in one label. SimConnect's
 * notifications arrive as a window message, so simulator data is read on the window's thread,
 * while state changes raised elsewhere are marshalled back before the label is touched.
 */
using System;
using System.Windows.Forms;

namespace MSFS
{
    /// <summary>
    /// The main window. It creates the simulator link and the phone client's server, joins every
    /// server command to the MSFS method that carries it out, pumps SimConnect's messages into
    /// MSFS.ReceiveMessage and shows what a user needs to pair the phone client.
    /// </summary>
    public class MainForm : Form
    {
        MSFS msfs;
        Server server;
        Label status = new Label { Dock = DockStyle.Fill };

        public MainForm()
        {
            Text = "MSFS";
            Controls.Add(status);

            // Reading Handle creates the window handle here, before the form is shown, so the link
            // has a target for its message from the start.
            msfs = new MSFS(Handle);
            server = new Server();
            server.msfs = msfs;

            // Event and handler names do not always match, for example OnAutopilotHeadingHold goes
            // to OnAutopilotHeadingOn, so a new command needs its own pair here.
            server.OnTeleport += msfs.OnTeleport;
            server.OnThrottleChange += msfs.OnThrottleChange;
            server.OnFlapsChange += msfs.OnFlapsChange;
            server.OnSpoilersChange += msfs.OnSpoilersChange;
            server.OnTrimChange += msfs.OnTrimChange;
            server.OnGearChange += msfs.OnGearChange;
            server.OnAPActivate += msfs.OnAPActivate;
            server.OnAPAutoThrottle += msfs.OnAPAutoThrottle;
            server.OnAutopilotSpeed += msfs.OnAutopilotSpeedChange;
            server.OnAutopilotFLCHold += msfs.OnAutopilotFLCHold;
            server.OnAutopilotHeadingHold += msfs.OnAutopilotHeadingOn;
            server.OnAutopilotHeadingChange += msfs.OnAutopilotHeadingChange;
            server.OnAutopilotAltitudeSet += msfs.OnAutopilotAltitudeChange;
            server.OnAutopilotAltitudeHoldOn += msfs.OnAutopilotAltitudeHoldOn;
            server.OnAutopilotVerticalSpeed += msfs.OnAutopilotVerticalSpeed;
            server.OnParkingBrake += msfs.OnParkingBrakeChange;
            server.OnAutopilotVerticalSpeedOn += msfs.OnVerticalSpeedOn;
            server.OnAutopilotVerticalSpeedDecreese += msfs.OnaAutopilotVerticalSpeedDecreese;
            server.OnAutopilotVerticalSpeedIncreese += msfs.OnaAutopilotVerticalSpeedIncreese;
            server.OnMixtureChange += msfs.OnMixtureChange;
            server.OnPropAngleChange += msfs.OnPropAngleChange;

            // Both events come from other threads.
            msfs.OnConnectionChange += OnStateChange;
            server.OnServerConnectionChanged += OnStateChange;
            // Draws the state both objects reached before these handlers were attached.
            ShowState();
        }

        void OnStateChange()
        {
            // BeginInvoke throws when the form has no handle, as after it is destroyed, so a
            // change raised then is not shown.
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(ShowState));
            }
        }

        void ShowState()
        {
            status.Text = "Simulator: " + (msfs.connected ? "connected" : "not connected") + Environment.NewLine
                + "Server: " + server.state + Environment.NewLine
                + "IP: " + server.ip + Environment.NewLine
                + "Port: " + server.port;
        }

        protected override void WndProc(ref Message m)
        {
            // SimConnect's posted message is handled on this thread, and every message still goes
            // on to base.WndProc.
            if (m.Msg == MSFS.WM_USER_SIMCONNECT)
            {
                msfs.ReceiveMessage();
            }
            base.WndProc(ref m);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Stopping the server here makes polls go unanswered once the window closes.
            server.Stop();
            base.OnFormClosing(e);
        }
    }
}
