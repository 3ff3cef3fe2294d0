/*
 * Reads a thickness gauge over a serial port and turns its raw readings into millimetres with a
 * stored zero and scale factor. The constructor loads the zero, factor and port name from a
 * parameter file in the working directory, then opens the port at 9600 baud, 8N1. readValueOnPort
 * sets Delta and Valuemm from each reading, setZeroThicknessValue uses a reading as the new zero,
 * and saveparam writes the values back to the file.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;

namespace thickness
{
    public class thicknessSensor
    {
        private float _kmm;
        private bool com_connect=false;
        private SerialPort com_port=null;
        private float _zeroValue=100.3f;
        private float _delta;
        private float _valuemm;

        public float ZeroValue
        {
            get { return _zeroValue; }
            set { _zeroValue = value; }
        }

        private string com_port_name= "COM1";
        public float Kmm {
            get { return _kmm; }
            set { _kmm = value; }
        }
        public float Delta { 
            get { return _delta; } 
            set { _delta = value; } 
        }
        public float Valuemm
        {
            get { return _valuemm; }
            set { _valuemm = value; }
        }

        public string Com_port_name
        {
            get { return com_port_name; }
            set { com_port_name = value; }
        }
        public bool Com_connect { 
            get { return com_connect; }
            set { com_connect = value; }
        }

        public string Aa
        {
            get { return aa; }
            set { aa = value; }
        }

        /// <summary>
        /// Starts as "no connect", and each reading is appended with a trailing space, so it grows
        /// with every call.
        /// </summary>
        string aa = "no connect";
        String fileParam= "thicknessSensor.param";
        public thicknessSensor(string comname)
        {
            if (comname!= "")
            {
                com_port_name = comname;
            }
            
            string[] com_port_list = System.IO.Ports.SerialPort.GetPortNames();
            // If the file has no zerovalue line, the field initializer's 100.3 stays as the zero.
            if (System.IO.File.Exists(fileParam))
            {
                readParam();               
            }
            else
            {
                _kmm = 100.3F;
                _zeroValue = 0;
            }
            // A name given by the caller is applied again here, so it wins over a com= line in the
            // file.
            if (comname != "")
            {
                com_port_name = comname;
            }
            // The port is only opened if its name is among the ports present; otherwise
            // com_connect stays false and reading returns "".
            if (com_port_list.Contains(com_port_name)) 
            { 
                // Set before Open so that a failing Open can reset it to false.
                com_connect = true;
                com_port = new SerialPort(com_port_name, 9600, Parity.None, 8, StopBits.One);
                try
                {
                    com_port.Open();
                }
                catch
                {
                    com_connect = false;
                }
            };
        }

        public void readParam()
        {
            StreamReader sr = new StreamReader(fileParam);
            string texto = sr.ReadToEnd();
            sr.Close();
            // Splits on CRLF, which StreamWriter.WriteLine writes on Windows, and on the LF it writes elsewhere.
            string[] filas = texto.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string filaActual in filas)
            {
                
                if (filaActual.Contains("zerovalue="))
                {
                    // Parsed with the current culture, which matches how saveparam writes the
                    // values with ToString(), as long as the culture stays the same.
                    _zeroValue = float.Parse(filaActual.Substring(filaActual.LastIndexOf("=") + 1), CultureInfo.CurrentCulture.NumberFormat);
                }
                if (filaActual.Contains("k="))
                {
                    _kmm = float.Parse(filaActual.Substring(filaActual.LastIndexOf("=") + 1), CultureInfo.CurrentCulture.NumberFormat);
                }
                if (filaActual.Contains("com="))
                {
                    com_port_name =filaActual.Substring(filaActual.LastIndexOf("=") + 1);
                }
            }
        }
        public string readValueOnPort()
        {
            string thickness = "";
            if (com_connect)
            {
                // Drops buffered data so the reading comes from new output; ReadLine then blocks
                // until a full line arrives or the port's ReadTimeout runs out.
                com_port.DiscardInBuffer();
               
                com_port.ReadLine();
                com_port.ReadLine();
                com_port.ReadLine();
                thickness = com_port.ReadLine();
                try
                {
                    aa += thickness + " ";
                }
                catch { }
            };
            // Without an open port there is no reading: "" comes back and Delta and Valuemm stay.
            if (thickness == "") return thickness;
            // The gauge's '.' becomes the culture's decimal separator, so it parses under, for
            // example, a comma culture.
            thickness = thickness.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            _delta = float.Parse(thickness , CultureInfo.CurrentCulture.NumberFormat) - _zeroValue;
            // Example: a raw value of 5.2 with a zero of 5.0 gives a Delta of 0.2, and with Kmm
            // 1.5 a Valuemm of 0.3.
            _valuemm = _delta * _kmm;
            return thickness;
        }
        public String setZeroThicknessValue(string v)
        {
        string thickness = readValueOnPort();
            // Stores the raw reading as the zero, so the same reading then gives a Delta of 0; with
            // no reading the zero stays. The file keeps the old zero until saveparam is called.
            if (thickness != "") this._zeroValue = float.Parse(thickness, CultureInfo.CurrentCulture.NumberFormat);
            return _zeroValue.ToString();
        }
        public void saveparam(float k,float zero)
        {
            _zeroValue = zero;
            _kmm = k;
            // Overwrites the whole file, and the port name in use is written along with the two
            // numbers.
            StreamWriter sw = new StreamWriter(fileParam);
            sw.WriteLine("zerovalue=" + _zeroValue.ToString());
            sw.WriteLine("k=" + _kmm.ToString());
            sw.WriteLine("com=" + com_port_name);
            sw.Close();
        }

        public void Close()
        {
            if (com_connect)
            {
                com_port.Close();
            }
        }

        /// <summary>
        /// Lists the port names the system reports, from which a name for the constructor can be
        /// chosen.
        /// </summary>
        public static string[] getListSerial()
        {
            return System.IO.Ports.SerialPort.GetPortNames();
        }
    }
}
