using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace screenSet
{
    /// <summary>
    /// The Screenset class is created in order to maintain the respect of the number of exhibition channels connected.
    /// Once reflexControl is started, it controls the options *extend* or *internal* to maintain the correct number
    /// of exhibitors connected. Typically to the projection by reflection system, a screen is connected.
    /// If it is disconnected and restored, the extend and internal options must be reactivated.
    /// </summary>
    public class Screenset
    {
        /// <summary>
        /// The three processes are static, so every Screenset shares them; each runs
        /// DisplaySwitch.exe with a different argument.
        /// </summary>
        private static Process dysplayExtend = new Process()
        {
            StartInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "DisplaySwitch.exe",
                Arguments = "/extend",
            }
        };
        private static Process dysplayinternal = new Process()
        {
            StartInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "DisplaySwitch.exe",
                Arguments = "/internal",
            }
        };
        private static Process dysplayClone = new Process()
        {
            StartInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "DisplaySwitch.exe",
                Arguments = "/clone",
            }
        };

        public Screen[] screenConnected;

        /// <summary>
        /// timeout is in seconds and is compared with the TotalSeconds elapsed after the mode
        /// switch ends.
        /// </summary>
        public Screenset(int timeout, int dyslayMode)
        {
            bool errormsg = false;

            // getting the number of screens connected.
            screenConnected = Screen.AllScreens;

            // If no screens are reported, no mode is forced and no warning is shown.
            if (screenConnected.Length != 0)
            {

                // we execute any forcing depending on the parameters entered (0 = extend, 1 = internal, 2 = clone).
                Process p = null;
                if (dyslayMode == 0) p = dysplayExtend;
                if (dyslayMode == 1) p = dysplayinternal;
                if (dyslayMode == 2) p = dysplayClone;

                p.Start();
                // The id is read right after Start, and the loop spins while checkIfRun still
                // reports that id.
                int procesID = p.Id;
                while (checkIfRun(procesID)) ;

                // now we check that there are no changes in the following seconds
                DateTime startTime = DateTime.Now;
                bool cycle = true;

                // branchTime stays fixed while startTime is overwritten on each pass, so elapsed
                // time counts from the first poll. With timeout 5 and one screen throughout, the
                // wait ends just after 5 s and the warning follows.
                DateTime branchTime = DateTime.Now;
                do
                {

                    screenConnected = Screen.AllScreens;
                    // A second screen, or the internal mode that keeps one by design, ends the wait
                    // at once, without the warning.
                    if (screenConnected.Length > 1 || dyslayMode == 1)
                    {
                        cycle = false;
                    }
                    else
                    {
                        startTime = DateTime.Now;
                        TimeSpan span = startTime.Subtract(branchTime);
                        var lapsedSecond = span.TotalSeconds;
                        if (lapsedSecond > timeout)
                        {
                            errormsg = true;
                            cycle = false;
                        }
                    }


                } while (cycle);

            }

            if (errormsg) MessageBox.Show("solo uno schermo collegato");

        }

        /// <summary>
        /// Returns true only when a process named DisplaySwitch, the one started above, has exactly
        /// this id. With none running it returns false.
        /// </summary>
        public static bool checkIfRun(int procesID)
        {
            Process[] procLista = Process.GetProcessesByName("DisplaySwitch");
            if (procLista.Length != 0)
            {
                foreach (Process proc in procLista)
                {
                    if (proc.Id == procesID) return true;
                }
            }
            else return false;

            return false;
        }
    }
}
