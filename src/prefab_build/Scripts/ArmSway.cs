/*
 * Sways an arm model against camera input each frame. The offset from its starting local pose is
 * clamped, scaled and then eased toward, using a frame-rate scaled lerp.
 */
using UnityEngine;

public class ArmSway : MonoBehaviour
{
	[Header("Position")]
	[SerializeField] public float pos_Amount;
	[SerializeField] public float pos_MaxAmount;
	[SerializeField] public float pos_SmoothAmount;

	[Header("Rotation")]
	[SerializeField] public float rot_Amount;
	[SerializeField] public float rot_MaxAmount;
	[SerializeField] public float rot_SmoothAmount;

	[Header("References")]
	[SerializeField] public PlayerController controller;
	/// <summary>
	/// Reads as zero unless the controller is in the Moving state, so the arms ease back to their
	/// rest pose.
	/// </summary>
	private Vector2 cameraInput
	{
		get
        {
			if (controller.state != PlayerController.State.Moving) return Vector2.zero;
			else return controller.cameraInput;
        }
	}

	// Initial data
	private Vector3 initialPosition = new Vector3();
	private Quaternion initialRotation = new Quaternion();

	// Start is called before the first frame update
	private void Start()
    {
		// Get initial data
		initialPosition = transform.localPosition;
		// The rest pose is captured once at Start, and all later offsets are relative to it.
		initialRotation = transform.localRotation;
    }

    // Update is called once per frame
    private void Update()
    {
		PositionUpdate();
		RotationUpdate();
	}

	private void PositionUpdate()
    {
		// Each axis is negated and clamped before scaling. For example, x = 3, max 1 and amount
		// 0.05 give clamp(-3) = -1, so the offset is -0.05.
		Vector3 positionOffset = new Vector3(Mathf.Clamp(-cameraInput.x, -pos_MaxAmount, pos_MaxAmount), Mathf.Clamp(-cameraInput.y, -pos_MaxAmount, pos_MaxAmount)) * pos_Amount;
		// The lerp factor is deltaTime × smooth, so at 60 fps with smooth 6 it moves about 10% of
		// the way each frame.
		transform.localPosition = Vector3.Lerp(transform.localPosition, positionOffset + initialPosition, Time.deltaTime * pos_SmoothAmount);
    }

	private void RotationUpdate()
    {
		// Vertical input tilts the pitch and horizontal input the yaw, both clamped to
		// ±rot_MaxAmount before scaling.
		Quaternion rotationOffset = Quaternion.Euler(new Vector3(Mathf.Clamp(cameraInput.y, -rot_MaxAmount, rot_MaxAmount), Mathf.Clamp(-cameraInput.x, -rot_MaxAmount, rot_MaxAmount)) * rot_Amount);
		// The offset is multiplied on the left of the rest rotation.
		transform.localRotation = Quaternion.Lerp(transform.localRotation, rotationOffset * initialRotation, Time.deltaTime * rot_SmoothAmount);
	}
}
