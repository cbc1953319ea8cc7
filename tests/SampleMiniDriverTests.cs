/*
 * Checks the driver through its interface the way a host calls it, comparing the returned statuses
 * and the lines each playback stream writes to the console. xUnit builds a new instance for each
 * test, so the constructor points Console.Out at the footage writer and Dispose restores it,
 * keeping each test's lines apart. Play sends a request for 10:00 UTC, and LastFootageLine and
 * ControlOk read back what the latest call wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Company.Product.OemDvrMiniDriver;
using Paxton.Net2.OemDvrInterfaces;
using Xunit;

namespace Company.Product.OemDvrMiniDriver.Tests
{
    /// <summary>
    /// Calls the driver as the host does, against the stand-in DVRs of stubs/dvr.txt. The driver
    /// keeps its state in static fields, so all tests stay in this one class and run one by one.
    /// </summary>
    public class SampleMiniDriverTests : IDisposable
    {
        private readonly IOemDvrMiniDriver driver = new SampleMiniDriver();
        private readonly Panel surface = new Panel();
        private readonly StringWriter footage = new StringWriter();
        /// <summary>
        /// Captured by the field initializer, which runs before the constructor swaps the writer,
        /// so Dispose can put the real console back.
        /// </summary>
        private readonly TextWriter console = Console.Out;

        public SampleMiniDriverTests()
        {
            Console.SetOut(footage);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            surface.Dispose();
        }

        private static OemDvrConnection Dvr(string port, string user, string password)
        {
            return new OemDvrConnection { HostName = "127.0.0.1", Port = port, UserId = user, Password = password };
        }

        private static readonly OemDvrConnection Admin = Dvr("37777", "admin", "admin123");
        private static readonly OemDvrConnection Operator = Dvr("37778", "operator", "op123");

        private OemDvrStatus Play(OemDvrConnection connection, OemDvrPlaybackFunction function, params string[] cameraIds)
        {
            OemDvrFootageRequest request = new OemDvrFootageRequest
            {
                DvrCameras = cameraIds.Select(id => new OemDvrCamera(id, "")).ToArray(),
                StartTimeUtc = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc),
                PlaybackFunction = function,
                PlaybackSpeed = 100
            };
            return driver.PlayFootage(connection, request, surface);
        }

        private string LastFootageLine()
        {
            // TrimEnd drops the final newline so that Last is not an empty string; a '\r' left on
            // earlier lines never matters, since only the last line is returned.
            return footage.ToString().TrimEnd().Split('\n').Last();
        }

        /// <summary>
        /// Returns whatever line was written last, so if the call wrote nothing, the caller sees
        /// the previous line.
        /// </summary>
        private string ControlOk(OemDvrPlaybackFunction function, uint speed)
        {
            Assert.Equal(OemDvrStatus.OemDvrOk, driver.ControlFootage(function, speed));
            return LastFootageLine();
        }

        [Fact]
        public void SupplierIdentityAndKey()
        {
            Assert.Equal("Melnonex DVR System", driver.GetSupplierIdentity());
            Assert.Equal("127.0.0.1_37777_admin_admin123", driver.CreateKeyByConnectionInfo(Admin));
        }

        [Fact]
        public void VerifyDvrCredentialsAcceptsListedUser()
        {
            Assert.Equal(OemDvrStatus.OemDvrOk, driver.VerifyDvrCredentials(Admin));
        }

        [Fact]
        public void VerifyDvrCredentialsMapsFailures()
        {
            // A wrong password and an unknown user both map to InvalidCredentials, a locked user
            // maps to Locked, and port 37779, where no DVR listens, maps to GeneralFailure.
            Assert.Equal(OemDvrStatus.OemDvrFailureInvalidCredentials, driver.VerifyDvrCredentials(Dvr("37777", "admin", "wrong")));
            Assert.Equal(OemDvrStatus.OemDvrFailureInvalidCredentials, driver.VerifyDvrCredentials(Dvr("37777", "nobody", "admin123")));
            Assert.Equal(OemDvrStatus.OemDvrFailureLocked, driver.VerifyDvrCredentials(Dvr("37777", "guard", "guard123")));
            Assert.Equal(OemDvrStatus.OemDvrGeneralFailure, driver.VerifyDvrCredentials(Dvr("37779", "admin", "admin123")));
            // 70000 exceeds the 65535 a ushort port can hold, and "port" is not a number; both are
            // expected as Denied, not as a login failure.
            Assert.Equal(OemDvrStatus.OemDvrFailureDenied, driver.VerifyDvrCredentials(Dvr("70000", "admin", "admin123")));
            Assert.Equal(OemDvrStatus.OemDvrFailureDenied, driver.VerifyDvrCredentials(Dvr("port", "admin", "admin123")));
        }

        [Fact]
        public void GetListOfCamerasSkipsUnreadableChannel()
        {
            List<OemDvrCamera> cameras = new List<OemDvrCamera>();
            Assert.Equal(OemDvrStatus.OemDvrOk, driver.GetListOfCameras(Admin, cameras));
            // Channel 2 has no readable title, so it is left out, and the ids stay channel numbers
            // rather than being renumbered.
            Assert.Equal(new[] { "0 Front door", "1 Car park", "3 Loading bay" }, cameras.Select(c => c.CameraId + " " + c.CameraName));

            cameras.Clear();
            // A failed login leaves the caller's list untouched.
            Assert.Equal(OemDvrStatus.OemDvrFailureLocked, driver.GetListOfCameras(Dvr("37777", "guard", "guard123"), cameras));
            Assert.Empty(cameras);
        }

        [Fact]
        public void PlayFootageChecksCamerasBeforeLogin()
        {
            OemDvrConnection nowhere = Dvr("37779", "admin", "admin123");
            // Port 37779 has no DVR, so a login attempt would give GeneralFailure; getting the
            // camera statuses instead shows that the camera count is checked first, with both zero
            // cameras and seventeen refused.
            Assert.Equal(OemDvrStatus.OemDvrFailureCameraNotRecognised, Play(nowhere, OemDvrPlaybackFunction.StartPlaback));
            string[] seventeen = Enumerable.Range(0, 17).Select(i => "0").ToArray();
            Assert.Equal(OemDvrStatus.OemDvrFailureMultiplexNotSupported, Play(nowhere, OemDvrPlaybackFunction.StartPlaback, seventeen));
        }

        [Fact]
        public void PlayFootagePlaysFirstCameraFromTenSecondsBeforeToEndOfDay()
        {
            // Only the first camera, 3, plays: the range starts ten seconds before the 10:00:00
            // request and ends at 23:59:59 that day.
            Assert.Equal(OemDvrStatus.OemDvrOk, Play(Admin, OemDvrPlaybackFunction.StartPlaback, "3", "0"));
            Assert.Contains("DVR 127.0.0.1:37777 channel 3 \"Loading bay\": Open, 2026-12-01 09:59:50 to 2026-12-01 23:59:59, forward", LastFootageLine());
        }

        [Fact]
        public void PlayFootageFailsForOtherFunctions()
        {
            Assert.Equal(OemDvrStatus.OemDvrFailurePlaybackFail, Play(Admin, OemDvrPlaybackFunction.ForwardPlayback, "0"));
        }

        [Fact]
        public void PlayFootageOnSecondDvrStopsAndLogsOutFirst()
        {
            Assert.Equal(OemDvrStatus.OemDvrOk, Play(Admin, OemDvrPlaybackFunction.StartPlaback, "0"));
            Assert.Equal(OemDvrStatus.OemDvrOk, Play(Operator, OemDvrPlaybackFunction.StartPlaback, "1"));
            // Searched in all the output, since the second stream's Open line follows the first
            // stream's Stop line.
            Assert.Contains("DVR 127.0.0.1:37777 channel 0 \"Front door\": Stop", footage.ToString());

            // Control now goes to the newer stream, channel 1 on the second DVR.
            Assert.StartsWith("DVR 127.0.0.1:37778 channel 1 \"Server room\": Pause", ControlOk(OemDvrPlaybackFunction.PausePlayback, 100));
        }

        [Fact]
        public void ControlFootagePausesAndResumesForward()
        {
            Play(Admin, OemDvrPlaybackFunction.StartPlaback, "0");
            Assert.Contains("paused", ControlOk(OemDvrPlaybackFunction.PausePlayback, 100));
            // Forward after a pause is expected to open the stream again over the same range,
            // unpaused at 1x, rather than just resuming.
            Assert.Contains(": Open, 2026-12-01 09:59:50 to 2026-12-01 23:59:59, forward, 1x, at", ControlOk(OemDvrPlaybackFunction.ForwardPlayback, 100));
        }

        [Fact]
        public void ControlFootageChangesSpeedUpToTheDvrsTop()
        {
            Play(Admin, OemDvrPlaybackFunction.StartPlaback, "0");
            Assert.Contains("Fast", ControlOk(OemDvrPlaybackFunction.ForwardPlayback, 200));
            Assert.Contains("Slow", ControlOk(OemDvrPlaybackFunction.ForwardPlayback, 50));
            Assert.Contains("NormalPlay", ControlOk(OemDvrPlaybackFunction.ForwardPlayback, 100));

            // After NormalPlay the speed is 1x, so these three doublings reach 2x, 4x and 8x,
            // which is the SDK's MAX_SPEED.
            foreach (uint speed in new uint[] { 200, 400, 800 })
            {
                Assert.Contains("Fast", ControlOk(OemDvrPlaybackFunction.ForwardPlayback, speed));
            }
            Assert.Contains("8x", LastFootageLine());
            // A further doubling would give 16x, above that limit, so 1600 is refused.
            Assert.Equal(OemDvrStatus.OemDvrFailureFootageSpeedNotSupported, driver.ControlFootage(OemDvrPlaybackFunction.ForwardPlayback, 1600));
        }

        [Fact]
        public void ControlFootagePlaysBackwardAfterPauseOrForward()
        {
            Play(Admin, OemDvrPlaybackFunction.StartPlaback, "0");
            driver.ControlFootage(OemDvrPlaybackFunction.PausePlayback, 100);
            // Backward reopens over the same range, and a backward stream starts from the end of
            // its range, 23:59:59.
            Assert.Contains(": Open, 2026-12-01 09:59:50 to", ControlOk(OemDvrPlaybackFunction.BackwardPlayback, 100));
            Assert.Contains("backward", LastFootageLine());

            Assert.Contains("forward", ControlOk(OemDvrPlaybackFunction.ForwardPlayback, 100));
            Assert.Contains(": Open, 2026-12-01 09:59:50 to", ControlOk(OemDvrPlaybackFunction.BackwardPlayback, 100));
            Assert.Contains("backward", LastFootageLine());
        }

        [Fact]
        public void ControlFootageIsDeniedAfterStop()
        {
            Play(Admin, OemDvrPlaybackFunction.StartPlaback, "0");
            Assert.Contains("Stop", ControlOk(OemDvrPlaybackFunction.StopPlayback, 100));
            // The SDK removes a stopped stream, and with no stream left to control, the call is
            // expected to be denied.
            Assert.Equal(OemDvrStatus.OemDvrFailureDenied, driver.ControlFootage(OemDvrPlaybackFunction.ForwardPlayback, 100));
        }
    }
}
