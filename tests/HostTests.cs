using System;
using System.IO;
using AndroidHost;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The phone that plays the app: it opens the manifest's launcher and replays a user's commands.
    /// </summary>
    public class HostTests : IDisposable
    {
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "hosttests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dataDir))
                Directory.Delete(dataDir, true);
        }

        [Fact]
        public void Start_OpensTheLauncherAndScreenPrintsIt()
        {
            var phone = new Phone(dataDir);

            string started = phone.Start();
            string screen = phone.Execute("screen");

            Assert.Contains("LoginActivity", started);
            Assert.Equal(started, screen);
            Assert.Contains("#loginStaffId", screen);
            Assert.Contains("#loginPassword", screen);
            Assert.Contains("#logOnButton", screen);
        }

        [Fact]
        public void Type_PutsTheTextInTheFieldThatTheScreenShows()
        {
            var phone = new Phone(dataDir);
            phone.Start();

            string screen = phone.Execute("type loginStaffId S0007");

            Assert.Contains("#loginStaffId \"S0007\"", screen);
        }

        [Fact]
        public void Back_OnTheLauncherClosesTheApp()
        {
            var phone = new Phone(dataDir);
            phone.Start();

            string screen = phone.Execute("back");

            Assert.DoesNotContain("LoginActivity", screen);
            Assert.Contains("no activity", screen);
        }

        [Fact]
        public void Tap_OnWhatIsNotShownSaysSoAndLeavesTheScreen()
        {
            var phone = new Phone(dataDir);
            string started = phone.Start();

            string screen = phone.Execute("tap noSuchButton");

            Assert.StartsWith("nothing shown is 'noSuchButton'", screen);
            Assert.EndsWith(started, screen);
        }
    }
}
