/*
 * Builds a message by appending values in the machine's byte order through BitConverter, matching
 * what NetworkReader reads back. Each WriteDatagram method writes its flag ints followed by its
 * fields. AsArray copies the bytes out, and Clear lets one writer be reused for the next message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class NetworkWriter
{
    private List<byte> data;
    public int Length { get => data.Count; }

    public NetworkWriter()
    {
        this.data = new List<byte>();
    }

    public void Clear()
    {
        this.data.Clear();
    }

    public void Write(int data)
    {
        this.data.AddRange(BitConverter.GetBytes(data));
    }

    public void Write(float data)
    {
        this.data.AddRange(BitConverter.GetBytes(data));
    }

    /// <summary>
    /// A char adds two bytes, one UTF-16 code unit.
    /// </summary>
    public void Write(char data)
    {
        this.data.AddRange(BitConverter.GetBytes(data));
    }

    /// <summary>
    /// Length-prefixed: a four-byte count of UTF-8 bytes, then the bytes, so "Ana" becomes 3
    /// followed by three bytes, seven bytes in all.
    /// </summary>
    public void Write(string data)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(data);

        Write(bytes.Length);
        this.data.AddRange(bytes);
    }

    /// <summary>
    /// Twelve bytes: x, y, z as four-byte floats.
    /// </summary>
    public void Write(Vector3 data)
    {
        Write(data.x);
        Write(data.y);
        Write(data.z);
    }

    public byte[] AsArray()
    {
        return data.ToArray();
    }

    /// <summary>
    /// Layout is 1, 1, id, then the length-prefixed name.
    /// </summary>
    public void WriteDatagram_ServerConnection(int id, string name)
    {
        Write(1);           //Connect flag
        Write(1);           //client connect flag
        Write(id);
        Write(name);
    }

    public void WriteDatagram_ServerConnectionConfirmation(int id, int port)
    {
        Write(1);           //Connect flag
        Write(2);           //confirmation flag
        Write(id);
        Write(port);
    }

    /// <summary>
    /// Carries no flag, only the name; Server.HandleClientConnection reads it with ReadString as
    /// the first and only field.
    /// </summary>
    public void WriteDatagram_ClientConnection(string name)
    {
        Write(name);
    }

    public void WriteDatagram_ClientDisconnection()
    {
        Write(0);           //disconnect flag
    }

    public void WriteDatagram_ServerDisconnection(int id)
    {
        Write(0);           //disconnect flag
        Write(id);          //id of the disconnecting player
    }

    public void WriteDatagram_ServerDisconnection()
    {
        Write(0);           //disconnect flag
        Write(100);     //id 100 => server
    }

    /// <summary>
    /// Layout is flag 1, MyID, position, look direction: 4 + 4 + 12 + 12 = 32 bytes, the order
    /// Server.ReadUDPMessage reads.
    /// </summary>
    public void WriteUDPDatagram_Movement(Vector3 position, Vector3 lookDirection)
    {
        Write(1);           //movement update flag
        Write(NetworkManager.MyID);       //client id
        Write(position);    //client position
        Write(lookDirection);      //client rotation
    }
}
