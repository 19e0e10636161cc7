/*
 * Marks an object that can be interacted with, toggles its highlight through shader properties and
 * fires OnInteract when used.
 */
using UnityEngine;
using UnityEngine.Events;

public class Interactable : MonoBehaviour
{
    public UnityEvent OnInteract;
    private MeshRenderer r;
    public bool isInteractable { get; private set; } = true;

    private void Awake()
    {
        // Accessing r.material later gives this renderer its own material instance, so highlights
        // do not spread to other objects.
        r = GetComponent<MeshRenderer>();
    }

    public void SetInteractable(bool isInteractable)
    {
        this.isInteractable = isInteractable;
        if (!isInteractable) Highlight(false);
    }

    public void Highlight(bool isActive)
    {
        Highlight(isActive, true);
    }
    public void Highlight(bool isActive, bool canInteract)
    {
        // The highlight only changes while interactable, but canInteract is always written.
        if (isInteractable) r.material.SetInt("highlight", isActive ? 1 : 0);
        r.material.SetInt("canInteract", canInteract ? 1 : 0);
    }

    public void Interact()
    {
        // The highlight is cleared before listeners run.
        Highlight(false);
        OnInteract.Invoke();
    }
}
