using System;
using System.Collections.Generic;
using System.Management;
using paramM;
using toJustCut;
using System.IO;
using System.Windows.Forms;
using AlveRa_Vect;


namespace Arc
{
    static class Program
    {

        // metodo per verificare se l'applicazione usa comandi in console
        private static bool getparamallowconsolecommand()
        {
            // Console commands are allowed when the file or the tag is absent.
            bool paramtmp = true;
            if (File.Exists("arc.param"))
            {
                /* lettura parametro allowconsolecommand */
                StreamReader streamparamuser = new StreamReader("arc.param");
                string paramdata = streamparamuser.ReadToEnd();
                streamparamuser.Close();
                int indexini = paramdata.IndexOf("<allowconsolecommand>");
                int indexfin = paramdata.IndexOf("</allowconsolecommand>");
                if (indexini != -1)
                {
                    // If the opening tag is present but the closing one is missing, indexfin is -1
                    // and Substring throws; bool.Parse also throws on any text other than true or
                    // false.
                    string parambool = paramdata.Substring((indexini + "<allowconsolecommand>".Length),
                        (indexfin - (indexini + "<allowconsolecommand>".Length)));
                    paramtmp = bool.Parse(parambool);
                }
            }
            return paramtmp;
        }

        // main
        [STAThread]
        static void Main(string[] args)
        {
            /* recupero parametro allowconsolecommand */
            bool allowconsolecommand = getparamallowconsolecommand();

            /* controllo che non sia già in esecuzione un altro processo */
            string nomeEseguibile = "Arc.exe";
            int port = 12000;
            int indiceargscript = 0;
            // The last argument without "-port" becomes the one forwarded; "-port"
            // arguments override the default port 12000, for this copy's window too.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Contains("-port"))
                {
                    // An argument like "-port 12001", or "-port" then "12001", gives 12001; a
                    // non-numeric value makes int.Parse throw and stops startup.
                    string numeroporta = args[i].Replace("-port","").Trim();
                    if (numeroporta.Length == 0 && i + 1 < args.Length) numeroporta = args[++i];
                    port = int.Parse(numeroporta);
                }
                else
                {
                    indiceargscript = i;
                }
            }
            if (allowconsolecommand)
            {
                List<string> risultato = new List<string>();
                ManagementClass processClass = new ManagementClass("Win32_Process");
                foreach (ManagementObject process in processClass.GetInstances())
                {
                    // Only processes whose image name is exactly "Arc.exe" are counted; a renamed
                    // executable is not detected as another copy.
                    if (process["Name"].Equals(nomeEseguibile))
                    {
                        risultato.Add((string)process["Name"]);
                    }
                }

                // The running process itself appears in the list, so two or more entries mean
                // another copy is already running.
                if (risultato.Count>=2)
                {
                    if (args.Length != 0)
                    {
                        sender o = new sender();
                        o.sendMessage(args[indiceargscript], port);
                    }
                    else
                    {
                        MessageBox.Show("application already running");
                    }
                    // This copy exits without opening a window once the argument is passed on or
                    // the message is shown.
                    return;
                }
            }
            bool debugmode = false;
            if (args.Length != 0)
            {
                // Debug mode is recognised only in the first argument.
                if (args[0].Contains("-debugmode"))
                {
                    debugmode = true;
                }
            }
            /* fine controllo che non sia già in esecuzione un altro processo */

            string fileparametri = "arc.param";
            fileparametri = param.fileparametrigestione(TipoUtente.singlefilegestionale, fileparametri);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.Run(new MainFormgs(TipoUtente.singlefilegestionale, fileparametri, port, debugmode));

        }


    }
}
