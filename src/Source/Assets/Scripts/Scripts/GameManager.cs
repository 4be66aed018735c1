using UnityEngine;

// The level's manager: the cursor, the pause menu, and the other players' avatars.
public class GameManager : MonoBehaviour
{
    static GameManager Instance;

    public PauseMenu pauseMenu;
    public PlayerController player;
    public NetworkPlayerController networkPlayerPrefab;

    public static PauseMenu PauseMenu { get { return Instance.pauseMenu; } }

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        if (NetworkManager.Players == null) return;

        // The game was started from a room: each other player gets an avatar, and ours goes online.
        foreach (Player other in NetworkManager.Players)
        {
            other.SetNetworkPlayer(Instantiate(networkPlayerPrefab, transform));
        }
        player.online = true;
    }

    public static void ToggleCursor(bool show)
    {
        Cursor.visible = show;
        Cursor.lockState = show ? CursorLockMode.None : CursorLockMode.Locked;
    }
}
