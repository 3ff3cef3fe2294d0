/*
 * A TCP client for a server that speaks in 4-byte integers and payloads. Numbers go out through
 * BitConverter in machine byte order, and after most sends the client waits for the server to
 * acknowledge with a '#' word. The constructor only prepares the socket; testConnection connects
 * it and must run before any exchange, and close ends it. Results come back in three steps: the
 * server announces a length, the client answers with a request code, and then that many bytes are
 * read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace toSocketWin32
{
    public class clientTOWinsock32
    {
        /// <summary>
        /// This is the one socket every method uses. The parameterless constructor leaves it and
        /// the endpoint unset, so only an instance built with an address and port can reach a
        /// server.
        /// </summary>
        Socket serverSocket;
        IPAddress localAddress;
        SocketType sockType;
        ProtocolType sockProtocol;
        int localPort;
        IPEndPoint localEndPoint;

        /// <summary>
        /// Copies lenght bytes into a zeroed 4-byte buffer and reads an Int32 from them, so with
        /// fewer than 4 bytes the high bytes are zero. ConstrainedCopy throws if lenght exceeds 4
        /// or runs past the end of d.
        /// </summary>
        private int toInt(byte[] d , int start,int lenght)
        {
            byte[] w = new byte[4];
            Array.ConstrainedCopy(d, start, w, 0, lenght);
            return BitConverter.ToInt32(w, 0);
        }

        public clientTOWinsock32(){ }

        /// <summary>
        /// IPAddress.Parse throws FormatException on a bad string. The socket's family follows the
        /// parsed address, so an IPv6 literal gives an IPv6 socket. Nothing is connected here.
        /// </summary>
        public clientTOWinsock32(string address, int port)
        {
            sockType = SocketType.Stream;
            sockProtocol = ProtocolType.Tcp;

            localAddress = IPAddress.Parse(address);

            localPort = port;

            serverSocket = new Socket(localAddress.AddressFamily, sockType, sockProtocol);

            
            
            localEndPoint = new IPEndPoint(localAddress, localPort);

        }

        /// <summary>
        /// Reads exactly lenght bytes unless the server closes early, in which case the shorter
        /// array is returned. Zero gives an empty array without calling Receive. Data arrives in
        /// chunks of at most 8192 bytes, so for 20000 the reads ask for 8192, 8192 and then 3616.
        /// </summary>
        private byte[] ricevirisultati(int lenght)
        {
            if (lenght < 0)
                throw new InvalidDataException("Invalid result length received from server: " + lenght);
            using (MemoryStream bRes = new MemoryStream())
            {
                byte[] chunk = new byte[Math.Min(lenght, 8192)];
                int received = 0;
                while (received < lenght)
                {
                    int l = serverSocket.Receive(chunk, 0, Math.Min(chunk.Length, lenght - received), SocketFlags.None);
                    if (l == 0)
                        break;
                    bRes.Write(chunk, 0, l);
                    received += l;
                }
                return bRes.ToArray();
            }
        }


        /// <summary>
        /// Reads one 4-byte word, a part after the one before until 4 bytes have come; throws if
        /// the server closes first.
        /// </summary>
        private byte[] riceviParola()
        {
            byte[] bRes = new byte[4];
            int offset = 0;
            while (offset < 4)
            {
                int l = serverSocket.Receive(bRes, offset, 4 - offset, SocketFlags.None);
                if (l == 0)
                    throw new EndOfStreamException("Connection closed by the server in the middle of a 4-byte word");
                offset += l;
            }
            return bRes;
        }

        /// <summary>
        /// The server sends this length before it sends any result bytes.
        /// </summary>
        private int riceviLunghezzaRisultati()
        {
            return BitConverter.ToInt32(riceviParola(), 0);
        }

        /// <summary>
        /// Only the first two bytes of each 4-byte word are decoded as a UTF-16 char; words that
        /// are not '#' are dropped and the wait continues. Throws if the server closes first.
        /// </summary>
        private bool riceviConfermaRicezione()
        {
            while (true)
            {
                char e = BitConverter.ToChar(riceviParola(), 0);

                if (e == '#')
                    break;
            }
            return true;
        }

        /// <summary>
        /// Sends the request length, the expected answer size and the payload, each acknowledged,
        /// then reads each part of the answer into bRes after the one before, until the server
        /// closes the connection.
        /// </summary>
        public byte[] sendAndWaitAnswer(byte[] sendBuffer,int bufferSizeAnswer)
        {
            // The returned array always has bufferSizeAnswer bytes. Any part the server leaves
            // unfilled stays zero, and the caller gets no count of the bytes that actually
            // arrived.
            byte[] bRes = new byte[bufferSizeAnswer];
            byte[] bLengh = BitConverter.GetBytes(sendBuffer.Length);

            // The server must acknowledge each step before the next one is sent: first the payload
            // length, then the expected answer size, then the payload itself.
            serverSocket.Send(bLengh);
            riceviConfermaRicezione();
            bLengh = BitConverter.GetBytes(bufferSizeAnswer);
            serverSocket.Send(bLengh);
            riceviConfermaRicezione();
            serverSocket.Send(sendBuffer);
            riceviConfermaRicezione();

            int offset = 0;
            while (true)
            {
                int l = serverSocket.Receive(bRes, offset, bRes.Length - offset, SocketFlags.None);
                if(l == 0)
                    break;
                offset += l;
            }
            return bRes;
        }

        public void close()
        {
            // Shutting down the send side first tells the server no more data will come before the
            // socket is released.
            serverSocket.Shutdown(SocketShutdown.Send);
            serverSocket.Close();
        }

        public void sendDAtiBarrell(byte[] bck)
        {
            // Code -33 starts this exchange, and the length is acknowledged. The payload gets no
            // acknowledgement: the next word read is the result length. The client answers -35 and
            // reads that many bytes, which are then discarded.
            byte[] w = BitConverter.GetBytes(-33);
            serverSocket.Send(w);
            riceviConfermaRicezione();
            w = BitConverter.GetBytes(bck.Length);
            serverSocket.Send(w);
            riceviConfermaRicezione();
            serverSocket.Send(bck);

            int l = riceviLunghezzaRisultati();
            w = BitConverter.GetBytes(-35);
            serverSocket.Send(w);
            ricevirisultati(l);

        }

        public List<int[]> sendDAti4(string topicName, string tempFolder, byte[][] bmtl, byte[][] rotAndScaledImage)
        {
            // Code -3 opens the first group and -4 the second. Each group sends its count, then
            // every item's length and bytes, and each of these is acknowledged.
            byte[] bLengh = BitConverter.GetBytes(-3);
            serverSocket.Send(bLengh);
            riceviConfermaRicezione();
            bLengh = BitConverter.GetBytes(bmtl.Length);
            serverSocket.Send(bLengh);
            riceviConfermaRicezione();
            foreach (var item in bmtl)
            {
                serverSocket.Send(BitConverter.GetBytes(item.Length));
                riceviConfermaRicezione();
                serverSocket.Send(item);
                riceviConfermaRicezione();

            }
            bLengh = BitConverter.GetBytes(-4);
            serverSocket.Send(bLengh);
            riceviConfermaRicezione();
            bLengh = BitConverter.GetBytes(rotAndScaledImage.Length);
            serverSocket.Send(bLengh);
            riceviConfermaRicezione();
            foreach (var item in rotAndScaledImage)
            {
                serverSocket.Send(BitConverter.GetBytes(item.Length));
                riceviConfermaRicezione();
                serverSocket.Send(item);
                riceviConfermaRicezione();

            }
            // Code -2 closes the upload and gets no '#'. The server replies with the result length
            // instead, and -5 asks it to send that many bytes.
            bLengh = BitConverter.GetBytes(-2);
            serverSocket.Send(bLengh);


            int l = riceviLunghezzaRisultati();
            bLengh = BitConverter.GetBytes(-5);
            serverSocket.Send(bLengh);
            byte[] res= ricevirisultati(l);
            // A result of 4 bytes or fewer gives an empty list. Otherwise the word count uses
            // integer division, so trailing bytes beyond a multiple of 4 are ignored. For example,
            // 36 bytes give 9 words and one record.
            if(res.Length<=4)
            {
                return new List<int[]>();
            }
            else
                return convertiRisultati(res, (res.Length / 4));

        }


        /// <summary>
        /// lenght is the number of 4-byte words. Records of seven ints start at byte 4 and advance
        /// a whole record at a time; with 15 words, i is 1 and 8 and gives 2 records.
        /// </summary>
        private List<int[]> convertiRisultati(byte[] res,int lenght)
        {
            List<int[]> iRes = new List<int[]>();
            // Each record uses words i to i+6. The bound keeps at least one word after the last
            // record, so 8 words give exactly one record and 7 words give none.
            for (int i = 1; i <= (lenght - 7); i += 7)
            {
                int ik = i*4;
                int[] rW = new int[]
                {
                    toInt(res,ik,4),
                    toInt(res,ik+4,4),
                    toInt(res,ik+8,4),
                    toInt(res,ik+12,4),
                    toInt(res,ik+16,4),
                    toInt(res,ik+20,4),
                    toInt(res,ik+24,4)
                };

                iRes.Add(rW);


            }

            return iRes;

        }


        /// <summary>
        /// Any exception from Connect returns false. Once connected, the client sends -1 and waits
        /// for '#'. A failure during that exchange throws instead of returning false.
        /// </summary>
        public bool testConnection()
        {
            try
            {
                serverSocket.Connect(localEndPoint);
            }
            catch
            {
                return false;
            }

            byte[] bLengh = BitConverter.GetBytes(-1);
            serverSocket.Send(bLengh);
            riceviConfermaRicezione();
            
            return true;
        }
    }
}
