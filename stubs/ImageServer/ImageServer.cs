// Stand-in for the image server that clientTOWinsock32 talks to, which can't be had here.
// Usage: ImageServer address port (use 127.0.0.1). It speaks the client's framing: 4-byte
// little-endian ints, each acknowledged with 4 bytes holding the UTF-16 char '#' where the client
// waits for one. Its answers are computed from what it received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

static class ImageServer
{
    static void Main(string[] args)
    {
        var listener = new TcpListener(IPAddress.Parse(args[0]), int.Parse(args[1]));
        listener.Start();
        Console.WriteLine("listening on " + listener.LocalEndpoint);
        while (true)
        {
            Socket s = listener.AcceptSocket();
            new Thread(() => Serve(s)) { IsBackground = true }.Start();
        }
    }

    static void Serve(Socket s)
    {
        try
        {
            using (s)
            {
                while (true)
                {
                    byte[] first = ReadExactly(s, 4);
                    if (first == null) return;
                    int code = BitConverter.ToInt32(first, 0);
                    if (code == -1) Ack(s);
                    else if (code == -33) Barrell(s);
                    else if (code == -3) Dati4(s);
                    else if (code >= 0) { Answer(s, code); return; }
                    else throw new InvalidDataException("unknown code " + code);
                }
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
        }
    }

    static void Ack(Socket s) => s.Send(new byte[] { (byte)'#', 0, 0, 0 });

    static byte[] ReadExactly(Socket s, int n)
    {
        byte[] b = new byte[n];
        int got = 0;
        while (got < n)
        {
            int l = s.Receive(b, got, n - got, SocketFlags.None);
            if (l == 0) return got == 0 ? null : throw new EndOfStreamException();
            got += l;
        }
        return b;
    }

    static int ReadInt(Socket s) => BitConverter.ToInt32(ReadExactly(s, 4), 0);

    static int Sum(byte[] b)
    {
        int sum = 0;
        foreach (byte x in b) sum += x;
        return sum;
    }

    static void Expect(Socket s, int code)
    {
        int got = ReadInt(s);
        if (got != code) throw new InvalidDataException("expected " + code + ", got " + got);
    }

    // length, answer size, payload; the answer is the payload reversed, repeated to the size asked
    static void Answer(Socket s, int length)
    {
        Ack(s);
        int size = ReadInt(s);
        Ack(s);
        byte[] payload = length == 0 ? new byte[0] : ReadExactly(s, length);
        Ack(s);
        byte[] answer = new byte[size];
        for (int k = 0; k < size && length > 0; k++)
            answer[k] = payload[length - 1 - k % length];
        s.Send(answer);
        s.Shutdown(SocketShutdown.Both);
    }

    // length and data; the result is the data's length and byte sum, sent after -35
    static void Barrell(Socket s)
    {
        Ack(s);
        int length = ReadInt(s);
        Ack(s);
        byte[] data = ReadExactly(s, length);
        SendResult(s, new[] { data.Length, Sum(data) }, -35);
    }

    static List<byte[]> Items(Socket s)
    {
        Ack(s);
        int count = ReadInt(s);
        Ack(s);
        var items = new List<byte[]>();
        for (int i = 0; i < count; i++)
        {
            int length = ReadInt(s);
            Ack(s);
            items.Add(ReadExactly(s, length));
            Ack(s);
        }
        return items;
    }

    // images after -3, rotated images after -4, then -2; the result is the number of records,
    // then a record of seven ints for each image and rotated image: their indices, lengths and
    // byte sums, and the sum of both; sent after -5
    static void Dati4(Socket s)
    {
        List<byte[]> images = Items(s);
        Expect(s, -4);
        List<byte[]> rotated = Items(s);
        Expect(s, -2);
        var result = new List<int> { images.Count * rotated.Count };
        for (int i = 0; i < images.Count; i++)
            for (int j = 0; j < rotated.Count; j++)
                result.AddRange(new[] { i, j, images[i].Length, Sum(images[i]), rotated[j].Length, Sum(rotated[j]), Sum(images[i]) + Sum(rotated[j]) });
        SendResult(s, result.ToArray(), -5);
    }

    static void SendResult(Socket s, int[] words, int go)
    {
        byte[] result = new byte[words.Length * 4];
        for (int i = 0; i < words.Length; i++)
            BitConverter.GetBytes(words[i]).CopyTo(result, i * 4);
        s.Send(BitConverter.GetBytes(result.Length));
        Expect(s, go);
        s.Send(result);
    }
}
