/*
 * Writes an object's world position with Pack and applies a read Vector3 through SetPosition with
 * Unpack, so the two must stay symmetric.
 */
using UnityEngine;

public class MovementDatagram
{
    public static void Pack(NetworkObject networkObject, NetworkWriter writer)
    {
        writer.Write(networkObject.transform.position);
    }

    public static void Unpack(NetworkObject networkObject, NetworkReader reader)
    {
        networkObject.SetPosition(reader.ReadVector3());
    }
}
