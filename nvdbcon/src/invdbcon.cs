/*
 * Lets a user pick a model from an SQL database in a dialog, along with its set and sizes, then
 * runs an external exporter that writes DXF files for that choice. The constructor opens one
 * SqlConnection, and every query reuses it. openDialog wires the form's events to handlers that
 * fill the model and size lists through executeCommand and executequery; on confirmation they
 * store the model, set name and size string in fields. generateFile writes a job file, starts the
 * exporter on it, waits until its process is gone and collects the DXF files from a per-session
 * output folder. ExePAth must be set before generateFile is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace nvdbcon
{
    /// <summary>
    /// Holds one database connection and the last dialog choice, so one instance serves both
    /// openDialog and generateFile.
    /// </summary>
    public class invdbcon
    {
        /// <summary>
        /// A fresh GUID for each generateFile call; it names both the job file and the output
        /// folder, so each run starts with an empty folder.
        /// </summary>
        string idsession;
        private string _nomeset = "";
        private SqlConnection _sqlc;
        private string _stringconnection;
        private string _fileterDBa;
        private bool _isOpen;
        private List<string> _fileCreated=new List<string>();
        private string _modSelect;
        private string _exePAth;
        /// <summary>
        /// The dialog exists only while openDialog runs; every handler below reaches its controls
        /// through this field.
        /// </summary>
        private opendbModForm _omf;
        /// <summary>
        /// Holds "T" or "S" as markers, or a comma list such as "38,40", as set by the dialog
        /// buttons and size clicks.
        /// </summary>
        private string _elencoTaglie = "";
        /// <summary>
        /// The starting values of these paths are replaced by creafileParametriPX before they are
        /// read.
        /// </summary>
        private string _pathOut = ".\\dxf";
        private string _pathParampx = ".\\dxflog";
        private string dxfOutpx = ".\\out01.dxf";

        /// <summary>
        /// A failed open is not thrown to the caller: IsOpen stays false and only a console line
        /// reports it.
        /// </summary>
        public invdbcon(string connectionString)
        {
            _isOpen = false;
            _stringconnection = connectionString;
            _sqlc = new SqlConnection(_stringconnection);
            try
            {

                // The connection stays open for the life of the instance, because every query
                // below runs on it.
                _sqlc.Open();
                _isOpen = true;
            }
            catch
            {
                _isOpen = false;
                Console.WriteLine("connessione sql al db invmark   non riuscita ");
            }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
            set { _isOpen = value; }
        }

        public List<string> FileCreated
        {
            get { return _fileCreated; }
            set { _fileCreated = value; }
        }

        public string ModSelect
        {
            get { return _modSelect; }
            set { _modSelect = value; }
        }

        public string FileterDBa
        {
            get { return _fileterDBa; }
            set { _fileterDBa = value; }
        }

        public string ExePAth
        {
            get { return _exePAth; }
            set { _exePAth = value; }
        }

        public string ElencoTaglie
        {
            get { return _elencoTaglie; }
            set { _elencoTaglie = value; }
        }

        public string Nomeset
        {
            get { return _nomeset; }
            set { _nomeset = value; }
        }

        /// <summary>
        /// Returns the model's sizes and writes its set name to nomeset; when the model matches no
        /// set or several, nomeset is left as passed and the list is empty.
        /// </summary>
        private List<string> aggiornalistaTaglie(string nomeModello, ref string nomeset)
        {
            List<string> listatagliemodello = new List<string>();

            //trovo il nome del set
            string querysetname =
                "select TSET.nombre as setName from TSET inner join MODS on tset.id = mods.tset where mods.NOMBRE = @nomeModello";
            // A null model name becomes DBNull, and the equality test then matches no row.
            var lst = executeCommand(querysetname, 1,
                new[] { new SqlParameter("@nomeModello", (object)nomeModello ?? DBNull.Value) });
            if (lst.Count == 1)
            {
                nomeset = lst[0];

                //trovo l'elenco delle taglie
                var q =
                    "select tsim.nombre as ts  from tsim inner join   TSET on  tsim.idset = tset.id inner join MODS on  tset.id = mods.tset where mods.NOMBRE = @nomeModello";
                // executeCommand with one column returns each size as its bare value, one entry
                // per row.
                listatagliemodello.AddRange(executeCommand(q, 1,
                    new[] { new SqlParameter("@nomeModello", (object)nomeModello ?? DBNull.Value) }));
            }

            return listatagliemodello;
        }

        /// <summary>
        /// Turns the user's "*" into the SQL LIKE wildcard, so "AB*" becomes "AB%" and lists every
        /// model starting with AB.
        /// </summary>
        private List<string> aggiornalistamodelli(string filterdb)
        {
            var query = "SELECT   mods.nombre from mods where mods.nombre like @filtro";
            var lst = new List<string>();
            lst.AddRange(executeCommand(query, 1,
                new[] { new SqlParameter("@filtro", filterdb.Replace("*", "%")) }));
            var b = new List<string>();
            foreach (var l in lst)
            {
                // Trailing spaces are stripped from each name, so the list shows "AB1" rather than
                // a padded value.
                b.Add(l.TrimEnd());
            }

            return b;
        }

        /// <summary>
        /// Returns OK only when button1_Click or a double click confirms a model; it returns None
        /// without showing anything when the connection did not open.
        /// </summary>
        public DialogResult openDialog(string filterdb)
        {
            if (_isOpen)
            {
                _omf = new opendbModForm();
                _omf.txtFilter.TextChanged += txtFilter_TextChanged;
                _omf.listMods.DoubleClick += listMods_DoubleClick;
                _omf.listMods.Click += listMods_Click;
                _omf.listBoxTaglie.Click += listBoxTaglie_Click;
                _omf.button1.Click += button1_Click;
                _omf.btoClearSelection.Click += BtoClearSelection_Click;
                _omf.btoSeltutte.Click += BtoSeltutte_Click;
                _omf.btoSoloTB.Click += BtoSoloTB_Click;
                // Assigned after the handlers are wired, so a changed filter text fills the model
                // list through txtFilter_TextChanged before the dialog shows.
                _omf.txtFilter.Text = filterdb;
                _omf.DialogResult = DialogResult.None;

                _omf.ShowDialog();
                // The result is read before Dispose, while the form still holds it.
                DialogResult r = _omf.DialogResult;
                _omf.Dispose();
                return r;
            }
            else return DialogResult.None;
        }

        /// <summary>
        /// "T" is a marker rather than a size, and creafileParametriPX passes it on as it stands.
        /// </summary>
        private void BtoSoloTB_Click(object sender, EventArgs e)
        {
            _omf.listBoxTaglie.SelectedItems.Clear();
            _omf.txtElencoTaglieDAesportare.Text = "T";
        }

        /// <summary>
        /// Every size is selected on screen, but only the marker "S" is stored, not the list of
        /// names.
        /// </summary>
        private void BtoSeltutte_Click(object sender, EventArgs e)
        {
            _omf.listBoxTaglie.SelectedItems.Clear();
            for (int i = 0; i < _omf.listBoxTaglie.Items.Count; i++)
            {
                var talia = _omf.listBoxTaglie.Items[i];
                _omf.listBoxTaglie.SelectedItems.Add(talia);
            }

            _omf.txtElencoTaglieDAesportare.Text = "S";
        }

        private void BtoClearSelection_Click(object sender, EventArgs e)
        {
            _omf.listBoxTaglie.SelectedItems.Clear();
            _omf.txtElencoTaglieDAesportare.Text = "";
        }

        /// <summary>
        /// Rebuilds the size text from the current selection; with nothing selected the text is
        /// left as it was.
        /// </summary>
        private void listBoxTaglie_Click(object sender, EventArgs e)
        {
            if (_omf.listBoxTaglie.SelectedItems.Count > 0)
            {
                _omf.txtElencoTaglieDAesportare.Text = "";
                foreach (var taglia in _omf.listBoxTaglie.SelectedItems)
                {
                    _omf.txtElencoTaglieDAesportare.Text += taglia.ToString().Trim() + ",";
                }

                // Drops the trailing comma, so selecting "38" and "40" gives "38,40".
                _omf.txtElencoTaglieDAesportare.Text = _omf.txtElencoTaglieDAesportare.Text.Substring(0,
                    _omf.txtElencoTaglieDAesportare.Text.Length - 1);
            }
        }

        /// <summary>
        /// Picking a model clears the chosen sizes and reloads the size list and set label for that
        /// model.
        /// </summary>
        private void listMods_Click(object sender, EventArgs e)
        {
            if (_omf.listMods.SelectedIndex != -1)
            {
                _omf.txtElencoTaglieDAesportare.Text = "";
                string nomeset = "";
                _modSelect = _omf.listMods.SelectedItem.ToString();
                _omf.listBoxTaglie.Items.Clear();
                _omf.listBoxTaglie.Items.AddRange(aggiornalistaTaglie(_modSelect, ref nomeset).ToArray());
                _omf.labelTsetName.Text = nomeset;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (_omf.listMods.SelectedIndex != -1)
            {
                // Confirming with no sizes chosen falls back to the "T" marker.
                if (_omf.txtElencoTaglieDAesportare.Text.Trim() == "")
                {
                    _omf.txtElencoTaglieDAesportare.Text = "T";
                }

                // The set name is taken from the label that listMods_Click filled, so it belongs
                // to the last model clicked.
                _nomeset = _omf.labelTsetName.Text;
                _modSelect = _omf.listMods.SelectedItem.ToString();
                _elencoTaglie = _omf.txtElencoTaglieDAesportare.Text;
                _omf.DialogResult = DialogResult.OK;
                _omf.Close();
            }
        }

        /// <summary>
        /// A double click confirms what the dialog shows, as the Apri button does: its first click
        /// has already shown the model's set and sizes.
        /// </summary>
        private void listMods_DoubleClick(object sender, EventArgs e)
        {
            button1_Click(sender, e);
        }

        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            _fileterDBa = _omf.txtFilter.Text;
            _omf.listMods.Items.Clear();
            _omf.listMods.Items.AddRange(aggiornalistamodelli(_omf.txtFilter.Text).ToArray());
        }

        /// <summary>
        /// Public form of the query helper with no parameters, so the query text must be complete.
        /// </summary>
        internal List<string> executeCommand(string q, int colNumber)
        {
            return executeCommand(q, colNumber, null);
        }

        /// <summary>
        /// Flattens a query result into one string per row, made of the first colNumber columns
        /// joined by commas: with colNumber 2, a row ("A","B") gives "A,B". colNumber must not
        /// exceed the result's column count, or the row indexer throws.
        /// </summary>
        private List<string> executeCommand(string q, int colNumber, SqlParameter[] parameters)
        {
            var ret = new List<string>();

            var dt = executequery(q, parameters);

            foreach (DataRow row in dt.Rows)
            {
                var riga = "";
                for (int i = 0; i < colNumber; i++)
                {
                    riga += row[i].ToString();
                    if (i < colNumber - 1)
                    {
                        riga += ",";
                    }
                }

                ret.Add(riga);
            }

            return ret;
        }

        /// <summary>
        /// esegue una generica query restituisce una datatable
        /// </summary>
        public DataTable executequery(string query)
        {
            return executequery(query, null);
        }

        /// <summary>
        /// SqlDataAdapter.Fill runs the command on the shared connection and loads every returned
        /// row into a new table.
        /// </summary>
        private DataTable executequery(string query, SqlParameter[] parameters)
        {
            DataTable ret = new DataTable();
            SqlDataAdapter sda = new SqlDataAdapter();
            SqlCommand comand = new SqlCommand();
            comand.CommandText = query;
            comand.Connection = _sqlc;
            if (parameters != null)
            {
                comand.Parameters.AddRange(parameters);
            }
            sda.SelectCommand = comand;
            sda.Fill(ret);
            return ret;
        }

        private void creafileParametriPX(string nomeMod, string _sizes, string nomeset)
        {
            //1) creazione file di parametri per PXCadSpools.exe
            idsession = Guid.NewGuid().ToString();
            // Both the parameter and output folders sit beside the running assembly, not under the
            // working directory.
            string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            path = System.IO.Path.GetDirectoryName(path);
            _pathParampx = path + "\\dxfSpoolParam";
            if (!System.IO.Directory.Exists(_pathParampx))
            {
                System.IO.Directory.CreateDirectory(_pathParampx);
            }

            // The job file name is the session GUID alone, without an extension.
            _pathParampx = _pathParampx + "\\" + idsession;
            System.IO.StreamWriter sw = new System.IO.StreamWriter(_pathParampx, false);
            //start with session path
            _pathOut = path + "\\dxfSpool";
            if (!System.IO.Directory.Exists(_pathOut))
            {
                System.IO.Directory.CreateDirectory(_pathOut);
            }

            // A fresh output folder per session means generateFile later sees only files from this
            // run.
            _pathOut = _pathOut + "\\" + idsession;
            if (!System.IO.Directory.Exists(_pathOut))
            {
                System.IO.Directory.CreateDirectory(_pathOut);
            }

            sw.WriteLine("PZ"); //  PZ( start a new job )
            sw.WriteLine("MO " + nomeMod); //  MO( modello preso dal db di riferimento ezclick incisioni )
            // With "T", "S" or no set name, the bare SS line comes first and the size string goes
            // on SZ, e.g. "SS" then "SZ T". Otherwise the size list goes on SS, e.g. "SS 38,40"
            // then a bare "SZ".
            if (_sizes.Trim() == "T" | _sizes.Trim() == "S" || nomeset.Trim() == "")
            {
                sw.WriteLine("SS"); //  SS( taglie option ) 
                sw.WriteLine("SZ " + _sizes); //  SZ( list taglie )
            }
            else
            {
                sw.WriteLine("SS " + _sizes); //  SS( taglie option )
                sw.WriteLine("SZ"); //  SZ( list taglie )
            }

            sw.WriteLine("FL"); //  FL( full graph )
            sw.WriteLine("PH " + _pathOut); //  PH( path to put the created files )
            sw.WriteLine("END"); //  END( finish job )
            sw.Close();
        }

        /// <summary>
        /// Starts the exporter hidden and returns its process id; the id and logPath arguments are
        /// not read.
        /// </summary>
        private int pxcStart(string id, string logPath)
        {
            var _model = _modSelect;
            System.Console.WriteLine("start esportatore " + _exePAth);
            Process p = new Process();
            p.StartInfo = new ProcessStartInfo(_exePAth);
            string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            p.StartInfo.Arguments = System.IO.Path.GetDirectoryName(path) + "\\" + _model;
            // Only this assignment reaches the exporter: the argument is the path of the job file
            // written by creafileParametriPX, which must therefore run first.
            // Quoted, so that the backslashes of the path reach the exporter as they are.
            p.StartInfo.Arguments = "\"" + _pathParampx + "\"";

            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.Start();
            // The handle is released at once: generateFile waits on the pid.
            int pid = p.Id;
            p.Dispose();
            return pid;
        }

        /// <summary>
        /// Runs the whole export for one model: job file, exporter start, wait, then collection of
        /// results. It blocks the caller until the exporter process is gone.
        /// </summary>
        public bool generateFile(string modSelect, string _sizes, string nomeset)
        {
            //1) creo il file di configurazione per il PXCadSpool exe
            creafileParametriPX( modSelect, _sizes, nomeset);
            
            //creo il pezzo e salvo l'id del processo che ha terminato il lavoro
            int id = pxcStart("","");
            
            // The exe name is cut to its bare name to match ProcessName: "C:\tools\pxc.exe"
            // becomes "pxc". The extra backslash cut covers platforms where GetFileName splits
            // only on "/".
            string exename = System.IO.Path.GetFileName(_exePAth);
            exename = exename.Substring(exename.LastIndexOf("\\") + 1);
            exename = exename.Replace(".exe", "");
            //aspetto la chiusura del processo id
            while (checkIfRun(id, exename))
            {
            }

            //leggo tutti i dxf creati nella directori _pathout

            String[] files = System.IO.Directory.GetFiles(_pathOut);
            // FileCreated is replaced on each call, so it lists only this run's files.
            _fileCreated = new List<string>();
            foreach (var file in files)
            {
                // The text after the last dot is compared case-insensitively, so "a.DXF" counts; a
                // name without a dot is compared whole and so never matches.
                if (file.Substring(file.LastIndexOf(".")+1).ToLower().Equals("dxf"))
                {
                    _fileCreated.Add(file);
                }
            }
            
            // The result counts every file in the output folder, while FileCreated keeps only the
            // DXF ones; an output folder holding only other files still gives true.
            if (files.Length!=0)
            {
                return true;
            }
            else
            {
                return false;
            }
           
        }
        
        /// <summary>
        /// True while a process with this pid still exists under the expected name or a name
        /// starting with "mono". If the pid now belongs to a process under another name, it returns
        /// false.
        /// </summary>
        private static bool checkIfRun(int pid, string processName)
        {
            var ps = Process.GetProcesses();
            foreach (var p in ps)
            {
                // Mono reads the name only when asked, and throws if the process ended meanwhile.
                try
                {
                    // Under Mono the name of a process just started is at times its full path, and at
                    // times the runtime's name (/usr/bin/mono-sgen) until its own program is loaded:
                    // only its file name is compared.
                    if (p.Id == pid)
                    {
                        string nome = System.IO.Path.GetFileName(p.ProcessName);
                        // The "mono" prefix keeps a process counted as running during the moment
                        // it still bears the runtime's name.
                        if (nome.Equals(processName) || nome.StartsWith("mono"))
                        {
                            return true;
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }

            return false;
        }
    }
}
