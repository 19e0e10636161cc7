/*
 * Base for networked objects, holding an ID and the position setter used by movement datagrams.
 */
using UnityEngine;

public class NetworkObject : MonoBehaviour
{
    public int id;

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }
}
