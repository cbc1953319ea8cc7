/*
 * Drives the mini driver from the console. Main shows a form whose docked panel serves as the
 * footage surface, then reads standard input until it ends, splitting each line into words and
 * passing them to Run. Run picks the driver call from the first word. The supplier and control
 * commands need no connection, while key, verify, cameras and play take host, port, user and
 * password as words 1 to 4. Every result is printed, and any exception a command throws is printed
 * as an error without ending the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Paxton.Net2.OemDvrInterfaces;

namespace Company.Product.OemDvrMiniDriver.Example
{
    /// <summary>
    /// Does the host program's part: creates the mini driver, gives it a Panel in a Form as the
    /// footage surface, and hands it the commands read from standard input, one a line.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            log4net.Config.BasicConfigurator.Configure();
            IOemDvrMiniDriver driver = new SampleMiniDriver();
            Form form = new Form { Text = "Footage" };
            Panel surface = new Panel { Dock = DockStyle.Fill };
            form.Controls.Add(surface);
            // Show, rather than Application.Run, leaves the thread to the input loop, so the form
            // only handles its messages through the DoEvents call after each command.
            form.Show();

            string sLine;
            while ((sLine = Console.ReadLine()) != null)
            {
                try
                {
                    // Empty entries are dropped, so runs of spaces don't make empty words, and a
                    // blank line gives no words, which Run ignores.
                    Run(driver, sLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), surface);
                }
                catch (Exception exc)
                {
                    Console.WriteLine("Error: " + exc.Message);
                }
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Runs one command and prints its result.
        /// </summary>
        private static void Run(IOemDvrMiniDriver driver, string[] sWords, Panel surface)
        {
            if (sWords.Length == 0)
            {
                return;
            }
            if (sWords[0] == "supplier")
            {
                Console.WriteLine(driver.GetSupplierIdentity());
                return;
            }
            if (sWords[0] == "control")
            {
                // For example, "control PausePlayback 100" parses the function by its exact enum
                // name and the speed as an unsigned number.
                OemDvrPlaybackFunction function = (OemDvrPlaybackFunction)Enum.Parse(typeof(OemDvrPlaybackFunction), sWords[1]);
                Console.WriteLine(driver.ControlFootage(function, Convert.ToUInt32(sWords[2])));
                return;
            }

            // This is built before the switch, so any other command, unknown ones too, needs at
            // least five words; a lone "foo" fails here on a missing word rather than reaching the
            // Unknown command case.
            OemDvrConnection connection = new OemDvrConnection { HostName = sWords[1], Port = sWords[2], UserId = sWords[3], Password = sWords[4] };
            switch (sWords[0])
            {
                case "key":
                    Console.WriteLine(driver.CreateKeyByConnectionInfo(connection));
                    break;
                case "verify":
                    Console.WriteLine(driver.VerifyDvrCredentials(connection));
                    break;
                case "cameras":
                    List<OemDvrCamera> cameras = new List<OemDvrCamera>();
                    Console.WriteLine(driver.GetListOfCameras(connection, cameras));
                    foreach (OemDvrCamera camera in cameras)
                    {
                        Console.WriteLine("{0} {1}", camera.CameraId, camera.CameraName);
                    }
                    break;
                case "play":
                    // Word 5 is the start time, read as UTC when it has no zone, and every later
                    // word is a camera id that also serves as the camera's name.
                    OemDvrFootageRequest request = new OemDvrFootageRequest
                    {
                        DvrCameras = sWords.Skip(6).Select(id => new OemDvrCamera(id, id)).ToArray(),
                        StartTimeUtc = DateTime.Parse(sWords[5], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal),
                        PlaybackFunction = OemDvrPlaybackFunction.StartPlaback,
                        PlaybackSpeed = 100
                    };
                    Console.WriteLine(driver.PlayFootage(connection, request, surface));
                    break;
                default:
                    throw new ArgumentException("Unknown command " + sWords[0]);
            }
        }
    }
}
