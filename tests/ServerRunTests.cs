/*
 * Checks through the main window that closing it stops poll replies and that one command with
 * nothing after it reaches the simulator exactly once.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MSFS
{
    /// <summary>
    /// Server.Run's loop, through the main window as the program joins it.
    /// </summary>
    public class ServerRunTests
    {
        [Fact]
        public void Closing_the_window_ends_the_server_while_a_client_polls()
        {
            using (var pilot = new Pilot())
            {
                Assert.NotNull(pilot.Poll());
                pilot.form.Close();
                // Replies already under way may still arrive, so up to 10 polls drain them first.
                for (int i = 0; i < 10 && pilot.Poll() != null; i++)
                {
                }
                Assert.Null(pilot.Poll());
            }
        }

        [Fact]
        public void A_command_followed_by_silence_is_carried_out_once()
        {
            using (var pilot = new Pilot())
            {
                pilot.Send((byte)Server.RecvCmd.AutopilotVerticalSpeedIncreese, 0);
                // The condition never holds, so messages are pumped for the full 2.5 s.
                Pilot.Pump(() => false, 2500);
                Assert.Single(Regex.Matches(pilot.Output, "AP_VS_VAR_INC").Cast<Match>());
            }
        }
    }
}
