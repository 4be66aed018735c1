using UnityEngine;

// Another player's avatar: NetworkReader.ReadDatagram_Movement sets its position and facing.
public class NetworkPlayerController : MonoBehaviour
{
    public void Destroy()
    {
        Destroy(gameObject);
    }
}
