/*
 * Reads values from a received byte buffer in the order NetworkWriter wrote them, in the machine's
 * byte order through BitConverter, taking bytes from the front of a queue. Every byte read is also
 * copied into a side buffer, and DequeueReadBuffer returns and clears it so a caller can re-send
 * exactly the bytes it just parsed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class NetworkReader
{
    private Queue<byte> data;

    public int Length { get; private set; }
    public byte[] Data { get => data.ToArray(); }

    private List<byte> recentDatagram = new List<byte>();

    public NetworkReader(byte[] data, int dataLength)
    {
        this.data = new Queue<byte>(data);
        // Length counts the bytes left to read and starts at dataLength, not data.Length, so the
        // unused tail of a 1024-byte receive buffer is never read.
        this.Length = dataLength;
    }

    public int ReadInt32()
    {
        return BitConverter.ToInt32(Dequeue(4), 0);
    }

    public float ReadFloat()
    {
        return BitConverter.ToSingle(Dequeue(4), 0);
    }

    public Vector3 ReadVector3()
    {
        return new Vector3(ReadFloat(), ReadFloat(), ReadFloat());
    }

    public string ReadString()
    {
        int length = ReadInt32();
        return Encoding.UTF8.GetString(Dequeue(length));
    }

    private byte[] Dequeue(int range)
    {
        byte[] result = new byte[range];

        for (int i = 0; i < range; i++)
        {
            // When the counted bytes run out, the rest of result stays zero, so a short read
            // returns zero-filled values rather than throwing.
            if (this.Length < 1)
            {
                Debug.Log("Out of bytes!");
                break;
            }

            result[i] = data.Dequeue();
            this.Length--;
        }
        // Zero padding from a short read is recorded here too.
        recentDatagram.AddRange(result);
        return result;
    }

    public byte[] DequeueReadBuffer()
    {
        byte[] result = this.recentDatagram.ToArray();
        recentDatagram.Clear();
        return result;
    }

    public void ReadDatagram_Movement(NetworkPlayerController networkPlayerController)
    {
        Vector3 position = ReadVector3();
        Vector3 lookDirection = ReadVector3();

        networkPlayerController.SetPositionRotation(position, lookDirection);
    }
}
