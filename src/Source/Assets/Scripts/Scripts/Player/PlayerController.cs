/*
 * Drives the single local player through a state machine. Update runs the current state's
 * per-frame work, and ChangeState switches the input action map and the cursor. In Moving it turns
 * the body and camera from look input, walks with the CharacterController, and, when online, sends
 * position and view direction by UDP every frame. In Lockpicking, horizontal look input turns the
 * padlock that OnInteract found with a 2-unit raycast. Input System messages update the input
 * vectors or switch states, and Padlock.Unlock switches back to Moving.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// ChangeState is static and works through this instance, so Padlock and other code can switch
    /// states without holding a reference.
    /// </summary>
    static PlayerController Instance;
    public enum State
    {
        None,
        Moving,
        Lockpicking,
        Paused
    }

    public State state;

    public float walkSpeed = 1f;
    public float sensitivity = 1f;

    public bool online = false;
    NetworkWriter writer = new NetworkWriter();

    [Header("References")]
    public Camera cam;

    public Light torch;
    public Vector2 movementInput { get; private set; }
    public Vector2 cameraInput { get; private set; }
    
    Padlock activePadlock;

    CharacterController cc;
    PlayerInput playerInput;

    float camVertRot;
    public Vector2 cameraVerticalClamp;

    void Awake()
    {
        if (!Instance) 
        {
            Instance = this;
        } 
        else 
        {          
            Destroy(gameObject);
        }

        cc = GetComponent<CharacterController>();
        playerInput = GetComponent<PlayerInput>();
    }

    void Start()
    {
        ChangeState(State.Moving);
    }    
    
    void Update()
    {
        UpdateState();
    }

    public static void ChangeState(State newState)
    {
        // ExitState runs with the old state before it is overwritten; all of its cases are empty.
        Instance.ExitState(Instance.state);
        Instance.state = newState;
        switch (newState)
        {
            case State.Moving:
                GameManager.ToggleCursor(false);
                Instance.playerInput.SwitchCurrentActionMap("Moving");
                break;
            // Lockpicking changes the action map only and leaves the cursor as it was.
            case State.Lockpicking:
                Instance.playerInput.SwitchCurrentActionMap("Lockpicking");
                break;
            case State.Paused:
                GameManager.ToggleCursor(true);
                Instance.playerInput.SwitchCurrentActionMap("UI");
                break;
        }
    }

    private void UpdateState()
    {
        switch (state)
        {
            case State.Moving:
                CameraMovementUpdate();
                MovementUpdate();

                if (online)
                {
                    // Cleared every frame so that only this frame's movement datagram is sent.
                    writer.Clear();
                    writer.WriteUDPDatagram_Movement(transform.position, cam.transform.forward);
                    NetworkManager.SendUDPMessage(writer.AsArray());
                }

                break;
            case State.Lockpicking:
                // activePadlock was set by OnInteract, which is the only place in this class that
                // enters Lockpicking.
                activePadlock.Rotate(cameraInput.x);
                break;
            case State.Paused:
                break;
        }
    }

    void ExitState(State oldState)
    {
        switch (oldState)
        {
            case State.Moving:
                break;
            case State.Lockpicking:
                break;
            case State.Paused:
                break;
        }
    }

    #region Input Messages
    public void OnMove(InputValue value)
    {
        movementInput = value.Get<Vector2>();   
    }

    public void OnCameraMove(InputValue value)
    {
        cameraInput = value.Get<Vector2>();
    }

    public void OnInteract()
    {
        Debug.Log("Interact!");

        if (Physics.Raycast(cam.transform.position, cam.transform.forward, out RaycastHit hit, 2))
        {
            // Any hit replaces activePadlock, even with null when the object has no Padlock. The
            // state changes only for a padlock that is still locked.
            activePadlock = hit.transform.gameObject.GetComponent<Padlock>();
            if (activePadlock != null && activePadlock.IsLocked)
            {
                ChangeState(State.Lockpicking);
            }
        }
    }

    public void OnUse()
    {
        Debug.Log("Use!");

        torch.enabled = !torch.enabled;
    }

    public void OnPause()
    {
        Debug.Log("Pause!");

        GameManager.PauseMenu.Toggle(true);
        ChangeState(State.Paused);
    }

    public void OnUnpause()
    {
        Debug.Log("Unpause!");

        GameManager.PauseMenu.Toggle(false);
        ChangeState(State.Moving);
    }
    #endregion
    #region State
    void MovementUpdate()
    {
        // Walks relative to the body's facing. SimpleMove treats the vector as speed per second
        // and applies gravity itself.
        Vector3 walkVector = transform.forward * movementInput.y + transform.right * movementInput.x;
        cc.SimpleMove(walkVector * walkSpeed);
    }

    void CameraMovementUpdate()
    {
        transform.Rotate(Vector3.up, cameraInput.x * sensitivity * Time.deltaTime);

        // Pitch is clamped between cameraVerticalClamp.x and .y, then negated for the camera's X
        // angle, so positive input tilts the view up.
        camVertRot = Mathf.Clamp(camVertRot + cameraInput.y * sensitivity * Time.deltaTime, cameraVerticalClamp.x, cameraVerticalClamp.y);
        cam.transform.localEulerAngles = new Vector3(-camVertRot, 0, 0);
    }
    #endregion
}
