/*
 * Smooths a remote player's avatar toward the latest network position and yaw each frame, and
 * turns the head through IK toward the reported look direction. It derives the per-frame movement
 * to feed the Animator's Vertical and Horizontal walk parameters.
 */
using UnityEngine;

public class NetworkPlayerController : NetworkObject
{
    public Player player { get; private set; }

    private Vector3 lastPos = new Vector3();
    private Vector3 velocity = new Vector3();
    private Vector3 targetPosition = new Vector3();
    private Vector3 targetDirection = new Vector3();
    private Quaternion targetRotation = new Quaternion();

    public float followSpeed;
    public float rotationSpeed;

    [Header("Animation")]
    [SerializeField] private Animator animator;
    [SerializeField] private Transform headBone;
    [SerializeField] private IKHandler ikHandler;
    private Vector3 lookAt;

    private void Update()
    {
        // Follow target
        float moveDelta = Time.deltaTime * followSpeed * Mathf.Clamp(Vector3.Distance(transform.position, targetPosition), 1, Mathf.Infinity);
        // The step grows with distance but never drops below 1, so far targets catch up faster.
        // For example, distance 4, followSpeed 2 and dt 0.02 give 0.16 units.
        transform.position = Vector3.MoveTowards(transform.position, targetPosition, moveDelta);

        // Rotate toward look direction
        float rotDelta = Time.deltaTime * rotationSpeed * Mathf.Clamp(Quaternion.Angle(transform.rotation, targetRotation), 1, 180);
        if (targetDirection != Vector3.zero)
        {
            // The head target moves at half the body's rotation step.
            lookAt = Vector3.MoveTowards(lookAt, headBone.position + targetDirection, rotDelta / 2);
            ikHandler.SetLookAt(lookAt);
        }
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotDelta);

        // Calculate speed
        velocity = transform.position - lastPos;
        // velocity is the displacement over one frame, not a per-second rate.
        lastPos = transform.position;

        // This equals magnitude × 500; the dot products project that motion onto the forward and
        // right axes, and the 0.05 damping smooths the result.
        float speedMult = (velocity.magnitude * 0.5f) * 1000;
        // Animate
        animator.SetFloat("Vertical", Vector3.Dot(velocity, transform.forward) * speedMult, 0.05f, Time.deltaTime);
        animator.SetFloat("Horizontal", Vector3.Dot(velocity, transform.right) * speedMult, 0.05f, Time.deltaTime);
    }

    public void SetPositionRotation(Vector3 position, Vector3 lookRotation)
    {
        targetPosition = position;
        // A zero direction has no LookRotation, and an unchanged one needs no new rotation.
        if (lookRotation == targetDirection || lookRotation == Vector3.zero) return;
        targetDirection = lookRotation;
        // Only the yaw is kept, so the body stays upright.
        targetRotation = Quaternion.Euler(new Vector3(0, Quaternion.LookRotation(lookRotation).eulerAngles.y, 0));
    }

    public void SetPlayer(Player player)
    {
        this.player = player;
        // The object's network ID is copied from the player.
        id = player.id;
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
}
