using System.Net.Sockets;
using System.Text;

namespace toJustCut
{
    /// <summary>
    /// Hands a text to the copy of the program that listens on 127.0.0.1:port.
    /// </summary>
    public class sender
    {
        public void sendMessage(string message, int port)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                byte[] data = Encoding.UTF8.GetBytes(message);
                client.GetStream().Write(data, 0, data.Length);
            }
        }
    }
}
