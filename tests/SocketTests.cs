/*
 * These tests check clientTOWinsock32 against ImageServer.exe, which is started under Mono for
 * each test and killed in Dispose. They also use in-process listeners that script the server side
 * byte by byte. The scripted servers test reads that arrive in pieces and a server that closes
 * early.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using toSocketWin32;
using Xunit;

public class SocketTests : IDisposable
{
    const int Port = 15123;
    readonly Process server;

    public SocketTests()
    {
        server = Helpers.Mono(Helpers.BinDir, "ImageServer.exe", "127.0.0.1", Port.ToString());
        // Blocking until the server prints its first line keeps the test from connecting before it
        // listens.
        server.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        // Waiting for exit frees the fixed port before the next test starts a new server.
        server.Kill();
        server.WaitForExit();
    }

    static clientTOWinsock32 Connected()
    {
        var c = new clientTOWinsock32("127.0.0.1", Port);
        Assert.True(c.testConnection());
        return c;
    }

    [Fact]
    public void TestConnectionIsFalseWithNothingListening()
    {
        // No server listens on Port + 1.
        Assert.False(new clientTOWinsock32("127.0.0.1", Port + 1).testConnection());
        Connected().close();
    }

    [Fact]
    public void SendAndWaitAnswerReturnsTheWholeAnswerComputedFromThePayload()
    {
        // an answer this large arrives in more than one read
        byte[] payload = Enumerable.Range(0, 251).Select(i => (byte)i).ToArray();
        byte[] answer = Connected().sendAndWaitAnswer(payload, 131072);
        // Answer byte k is 250 - k % 251. For example, k = 0 gives 250, k = 250 gives 0, and k =
        // 251 gives 250 again.
        Assert.Equal(Enumerable.Range(0, 131072).Select(k => (byte)(250 - k % 251)).ToArray(), answer);
    }

    [Fact]
    public void BarrellAndFourImageExchangesComplete()
    {
        var c = Connected();
        c.sendDAtiBarrell(new byte[] { 9, 8, 7 });
        var records = c.sendDAti4("topic", "/tmp", new[] { new byte[] { 1, 2 }, new byte[] { 3 } }, new[] { new byte[] { 10, 20, 30 } });
        // the server's two records of seven ints after the count
        Assert.Equal(new[] { new[] { 0, 0, 2, 3, 3, 60, 63 }, new[] { 1, 0, 1, 3, 3, 60, 63 } }, records);

        // With no images in the first array, no records come back.
        Assert.Empty(c.sendDAti4("topic", "/tmp", new byte[0][], new[] { new byte[] { 1 } }));
        c.close();
    }

    /// <summary>
    /// The char '#' converts to two bytes; the two added zero bytes make a four-byte word.
    /// </summary>
    static readonly byte[] Ack = BitConverter.GetBytes('#').Concat(new byte[2]).ToArray();

    // a server on a free port that acknowledges testConnection's word, runs the script on the
    // connection, then closes it
    static clientTOWinsock32 ConnectedTo(Action<Socket> script)
    {
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() =>
        {
            using (Socket s = listener.AcceptSocket())
            {
                // This consumes the four-byte word sent by testConnection.
                s.Receive(new byte[4]);
                s.Send(Ack);
                script(s);
            }
            listener.Stop();
        }).Start();
        var c = new clientTOWinsock32("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        Assert.True(c.testConnection());
        return c;
    }

    [Fact]
    public void AWordSentInPartsIsReadWholeAndAClosedServerEndsTheWait()
    {
        var c = ConnectedTo(s =>
        {
            var b = new byte[4];
            s.Receive(b); s.Send(Ack);
            s.Receive(b); s.Send(Ack);
            s.Receive(b);
            // the result length, 3, in two parts
            s.Send(new byte[] { 3, 0 });
            // The pause makes the two halves arrive in separate reads.
            Thread.Sleep(200);
            s.Send(new byte[] { 0, 0 });
            s.Receive(b);
            s.Send(new byte[] { 1, 2, 3 });
        });
        // Wait returns false if the client is still blocked after five seconds.
        Assert.True(Task.Run(() => c.sendDAtiBarrell(new byte[] { 9, 8, 7 })).Wait(5000));

        // the server reads the request length and closes without acknowledging it
        c = ConnectedTo(s => s.Receive(new byte[4]));
        Task t = Task.Run(() => c.sendAndWaitAnswer(new byte[] { 1 }, 4));
        // The faulted task throws an AggregateException that wraps the client's
        // EndOfStreamException.
        Assert.Throws<AggregateException>(() => t.Wait(5000));
        Assert.IsType<EndOfStreamException>(t.Exception.InnerException);
    }
}
