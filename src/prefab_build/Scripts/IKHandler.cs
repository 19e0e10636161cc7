/*
 * Drives the Animator's head look-at IK toward a point that SetLookAt can change at any time.
 */
using UnityEngine;

public class IKHandler : MonoBehaviour
{
    private Vector3 lookAt;

    [SerializeField] private Animator animator;

    private void Start()
    {
        // The default target is one unit up and one unit forward from the starting position.
        lookAt = transform.position + transform.up + transform.forward;
    }

    public void SetLookAt(Vector3 position)
    {
        lookAt = position;
    }

    private void OnAnimatorIK(int layerIndex)
    {
        // Runs on every IK pass at full weight, which needs IK Pass enabled on the Animator layer.
        animator.SetLookAtWeight(1);
        animator.SetLookAtPosition(lookAt);
    }
}
