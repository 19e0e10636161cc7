/*
 * Moves an object between being held and free. Picking up hands it to the player controller,
 * zeroes its local pose and makes its Rigidbody kinematic. Dropping reverses this and blocks
 * interaction for a short cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Holdable : MonoBehaviour
{
    private Rigidbody rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    public void PickUp()
    {
        // The local pose is zeroed after this call, so it is relative to the parent the object has
        // by then.
        PlayerController.PickUp(this);

        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        // Kinematic stops physics from pulling the held object away.
        rb.isKinematic = true;
    }

    public void Drop(Vector3 dropPos)
    {
        // The 0.2 second block keeps the item from being picked up again at once.
        StartCoroutine(InteractionCooldown(0.2f));

        transform.parent = null;
        transform.position = dropPos;
        rb.isKinematic = false;
    }

    /// <summary>
    /// Needs an Interactable component on the same object.
    /// </summary>
    IEnumerator InteractionCooldown(float cooldownTime)
    {
        Interactable interactable = GetComponent<Interactable>();
        interactable.SetInteractable(false);
        yield return new WaitForSeconds(cooldownTime);
        interactable.SetInteractable(true);
    }
}
