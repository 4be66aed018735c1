/*
 * Reads values in the order and format NetworkWriter wrote them, moving a cursor through a
 * received buffer. Length counts the bytes left before the given length, and the message loops
 * test it to stop.
 */
using System;
using System.Text;
using UnityEngine;

public class NetworkReader
{
    byte[] data;
    int length;
    int position;
    /// <summary>
    /// Start of the bytes not yet returned by DequeueReadBuffer.
    /// </summary>
    int dequeued;

    public int Length { get { return length - position; } }

    public NetworkReader(byte[] data, int length)
    {
        this.data = data;
        this.length = length;
    }

    public int ReadInt32()
    {
        // The cursor moves first, and the value is read from the 4 bytes just passed.
        position += 4;
        return BitConverter.ToInt32(data, position - 4);
    }

    float ReadSingle()
    {
        position += 4;
        return BitConverter.ToSingle(data, position - 4);
    }

    public string ReadString()
    {
        // A length-prefixed UTF-8 string: for a 3-byte name the cursor moves 4 + 3 = 7 bytes.
        int byteCount = ReadInt32();
        position += byteCount;
        return Encoding.UTF8.GetString(data, position - byteCount, byteCount);
    }

    Vector3 ReadVector3()
    {
        return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
    }

    // The bytes read since the last call.
    public byte[] DequeueReadBuffer()
    {
        // With dequeued at 4 and position at 12, the 8 bytes from offset 4 are copied and the mark
        // moves to 12.
        byte[] read = new byte[position - dequeued];
        Array.Copy(data, dequeued, read, 0, read.Length);
        dequeued = position;
        return read;
    }

    public void ReadDatagram_Movement(NetworkPlayerController networkPlayerController)
    {
        Vector3 position = ReadVector3();
        Vector3 forward = ReadVector3();
        if (networkPlayerController)
        {
            networkPlayerController.transform.position = position;
            networkPlayerController.transform.forward = forward;
        }
    }
}
