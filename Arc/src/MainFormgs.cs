/*
 * Loads the parameter file, then listens on the loopback port and appends the UTF-8 text of each
 * incoming connection to the list. ricevi handles one accepted client and then starts the next
 * accept, so connections are served one after another. If the port is already taken, _listener is
 * null and no text ever arrives.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Arc;
using paramM;

namespace AlveRa_Vect
{
    /// <summary>
    /// Main window. It loads the parameter file and, while open, shows every text that a later
    /// start of the program sends to 127.0.0.1:port.
    /// </summary>
    public class MainFormgs : Form
    {
        public param parametri;
        public ListBox listMessaggi;
        private TcpListener _listener;

        public MainFormgs(TipoUtente tipoUtente, string fileparametri, int port, bool debugmode)
        {
            parametri = new param(fileparametri);
            Text = debugmode ? "Arc - debug mode" : "Arc";
            ClientSize = new System.Drawing.Size(640, 400);
            listMessaggi = new ListBox();
            listMessaggi.Dock = DockStyle.Fill;
            Controls.Add(listMessaggi);
            _listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                _listener.Start();
                _listener.BeginAcceptTcpClient(ricevi, null);
            }
            catch (SocketException)
            {
                // Another copy already listens on this port: this window opens without commands.
                _listener = null;
            }
            FormClosed += (s, e) => { if (_listener != null) _listener.Stop(); };
        }

        private void ricevi(IAsyncResult ar)
        {
            TcpClient client;
            try
            {
                client = _listener.EndAcceptTcpClient(ar);
            }
            catch (ObjectDisposedException)
            {
                // After FormClosed stops the listener, the pending accept ends here, and the loop
                // stops because no new accept is started.
                return;
            }
            string messaggio;
            using (client)
            using (StreamReader sr = new StreamReader(client.GetStream(), Encoding.UTF8))
            {
                // The text is read until the sender closes its connection, as sender.sendMessage
                // does right after writing.
                messaggio = sr.ReadToEnd();
            }
            // ricevi runs on a thread-pool thread, so the ListBox is updated through the form's UI
            // thread.
            BeginInvoke((Action)(() => listMessaggi.Items.Add(messaggio)));
            // The next accept starts only after this message is read, so a second sender waits
            // until then.
            _listener.BeginAcceptTcpClient(ricevi, null);
        }
    }
}
