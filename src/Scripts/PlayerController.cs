/*
 * Drives the local player through a small state machine: Moving runs camera look, walking and
 * interaction raycasts each frame, Lockpicking feeds horizontal look input to the active Padlock,
 * and Paused does nothing. ChangeState swaps the Input System action map, so which input callbacks
 * fire depends on the current state. While online and moving, every frame sends a movement
 * datagram of position and camera forward through NetworkManager. Static accessors reach the
 * single instance set in Awake.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    private static PlayerController Instance;

    /// <summary>
    /// Reused every frame and cleared before each movement datagram.
    /// </summary>
    private NetworkWriter writer = new NetworkWriter();

    public enum State
    {
        None,
        Moving,
        Lockpicking,
        Paused
    }

    public State state;

    public float walkSpeed = 1;
    public float sensitivity = 1;
    public bool online;

    public Vector2 movementInput { get; private set; }
    public Vector2 cameraInput { get; private set; }

    [Header("References")]
    public Camera cam;
    public Light torch;
    public Transform leftHand;
    public static Transform Transform => Instance.transform;
    public static Transform LeftHand => Instance.leftHand;

    private CharacterController cc;
    private UnityEngine.InputSystem.PlayerInput playerInput;
    private Padlock activePadlock;

    private float camVertRot;
    public Vector2 cameraVerticalClamp;
    private Interactable interactable;
    public Holdable heldItem;

    private void Awake()
    {
        if (!Instance) Instance = this;
        else Destroy(this.gameObject);

        cc = GetComponent<CharacterController>();
        playerInput = GetComponent<UnityEngine.InputSystem.PlayerInput>();
    }

    private void Start()
    {
        ChangeState(State.Moving);
    }

    private void Update()
    {
        UpdateState();
    }

    public static void ChangeState(State newState)
    {
        // The old state's exit runs before the new state is set.
        Instance.ExitState(Instance.state);

        Instance.state = newState;
        switch (newState)
        {
            case State.Moving:
                GameManager.ToggleCursor(false);
                Instance.playerInput.SwitchCurrentActionMap("Moving");
                break;
            // Lockpicking swaps the action map but leaves the cursor as the previous state set it.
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
                InteractionUpdate();
                // A datagram goes out every Moving frame, whether or not the player moved.
                if (online)
                {
                    writer.Clear();
                    writer.WriteUDPDatagram_Movement(transform.position, cam.transform.forward);
                    NetworkManager.SendUDPMessage(writer.AsArray());
                }
                break;
            case State.Lockpicking:
                // Relies on StartLockpicking having set activePadlock before this state was
                // entered.
                activePadlock.Rotate(cameraInput.x);
                break;
            case State.Paused:
                break;
        }
    }

    private void ExitState(State oldState)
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

    #region Input Events

    public void OnMove(UnityEngine.InputSystem.InputValue value)
    {
        movementInput = value.Get<Vector2>();
    }

    public void OnCameraMove(UnityEngine.InputSystem.InputValue value)
    {
        cameraInput = value.Get<Vector2>();
    }

    /// <summary>
    /// Priority order: leave lockpicking first, then drop a held item, and only then use the
    /// highlighted interactable.
    /// </summary>
    public void OnInteract()
    {
        Debug.Log("Interact! " + state);

        //check lockpick state first
        if (state == State.Lockpicking)
        {
            ChangeState(State.Moving);
            return;
        }

        //check held item first
        if (heldItem != null)
        {
            DropHeldItem();
            return;
        }

        //check for world objects later
        if (interactable != null)
        {
            interactable.Interact();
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

    private void MovementUpdate()
    {
        // The direction is not normalized, so diagonal input (1, 1) moves about 1.41 times faster
        // than straight input.
        Vector3 moveDir = transform.forward * movementInput.y + transform.right * movementInput.x;
        // SimpleMove takes a speed per second, ignores the y part and applies gravity itself.
        cc.SimpleMove(moveDir * walkSpeed);
    }

    private void CameraMovementUpdate()
    {
        // Yaw turns the whole body, while pitch below turns only the camera; both are scaled by
        // deltaTime.
        transform.Rotate(Vector3.up, cameraInput.x * sensitivity * Time.deltaTime);

        camVertRot += cameraInput.y * sensitivity * Time.deltaTime;
        camVertRot = Mathf.Clamp(camVertRot, cameraVerticalClamp.x, cameraVerticalClamp.y);

        // Pitch is negated so positive y input looks up, after clamping between
        // cameraVerticalClamp.x and cameraVerticalClamp.y degrees.
        cam.transform.localEulerAngles = new Vector3(-camVertRot, 0);
    }

    private void InteractionUpdate()
    {
        RaycastHit hit;
        // Only objects within 2 units straight ahead of the camera can be highlighted.
        if (Physics.Raycast(cam.transform.position, cam.transform.forward, out hit, 2))
        {
            //check if hit object has an interactable script
            Interactable hitInteractable = hit.transform.gameObject.GetComponent<Interactable>();

            if (hitInteractable != null)
            {
                //check if it is the same as current interactable
                if (interactable != null)
                {
                    //if it is not the same, then turn off the highlight of the previous
                    if (hitInteractable != interactable)
                    {
                        // Only one object stays highlighted: the previous one is switched off
                        // before the new one takes its place.
                        interactable.Highlight(false);
                        interactable = hitInteractable;
                    }

                    //turn on highlight
                    interactable.Highlight(true, heldItem == null);
                }
                else
                {
                    interactable = hitInteractable;
                    // The second argument is true only when the player's hands are empty.
                    interactable.Highlight(true, heldItem == null);
                }
            }
            else
            {
                if (interactable != null)
                {
                    interactable.Highlight(false);
                    interactable = null;
                }
            }

        }
        else
        {
            if (interactable != null)
            {
                interactable.Highlight(false);
                interactable = null;
            }
        }
    }

    public static void StartLockpicking(Padlock padlock)
    {
        Instance.activePadlock = padlock;
        ChangeState(State.Lockpicking);
    }

    public static void PickUp(Holdable holdable)
    {
        Instance.heldItem = holdable;
        // Parents the item to the left hand without changing its position.
        holdable.transform.parent = LeftHand;
    }

    private void DropHeldItem()
    {
        // The item is dropped one unit in front of the camera, since the camera's forward vector
        // has length one.
        heldItem.Drop(cam.transform.position + cam.transform.forward);
        heldItem = null;
    }
}
