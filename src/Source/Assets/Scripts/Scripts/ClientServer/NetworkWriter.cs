/*
 * Collects bytes in a growing list that AsArray copies out. Ints and floats take 4 bytes each, in
 * the machine's byte order, and strings carry a byte-count prefix. The datagram helpers put the
 * message type first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// Server to client TCP message types: 0 kicked, 1 connection confirmation, 2 start game, 3 player connected, 4 player disconnected.
public class NetworkWriter
{
    List<byte> buffer = new List<byte>();

    public void Write(int value)
    {
        buffer.AddRange(BitConverter.GetBytes(value));
    }

    public void Write(float value)
    {
        buffer.AddRange(BitConverter.GetBytes(value));
    }

    public void Write(string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        // The prefix counts UTF-8 bytes, not characters: é gives a prefix of 2.
        Write(bytes.Length);
        buffer.AddRange(bytes);
    }

    public void Write(Vector3 value)
    {
        Write(value.x);
        Write(value.y);
        Write(value.z);
    }

    public void Clear()
    {
        buffer.Clear();
    }

    public byte[] AsArray()
    {
        return buffer.ToArray();
    }

    public void WriteDatagram_ServerConnectionConfirmation(int id, int port)
    {
        Write(1);
        Write(id);
        Write(port);
    }

    public void WriteDatagram_ServerConnection(int id, string name)
    {
        Write(3);
        Write(id);
        Write(name);
    }

    public void WriteDatagram_ServerDisconnection(int id)
    {
        Write(4);
        Write(id);
    }

    public void WriteDatagram_ServerDisconnection()
    {
        // These are the same bytes as the lone 0 that Client.Close sends when leaving.
        Write(0);
    }

    // Type 1, the sender's player id, its position and its facing.
    public void WriteUDPDatagram_Movement(Vector3 position, Vector3 forward)
    {
        // 32 bytes in all: 4 for the type, 4 for the id and 12 for each vector.
        Write(1);
        // On the host this is 100.
        Write(NetworkManager.MyID);
        Write(position);
        Write(forward);
    }
}
