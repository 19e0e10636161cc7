//stand-in for Unity's built-in components: what they keep is printed by the start's show command
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public class Material
    {
        public readonly Dictionary<string, int> values = new Dictionary<string, int>();
        public void SetInt(string name, int value) => values[name] = value;
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
    }

    public class Light : Behaviour { }

    public class Camera : Behaviour { }

    public class Animator : Behaviour
    {
        public readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public Vector3 lookAtPosition;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => values[name] = value;
        public void SetLookAtWeight(float weight) => values["lookAtWeight"] = weight;
        public void SetLookAtPosition(Vector3 lookAtPosition) => this.lookAtPosition = lookAtPosition;
    }

    //blank placeholder for a sound
    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    //the speaker: a sound is heard by reading it
    public class AudioSource : Behaviour
    {
        public float pitch = 1;
        public void PlayOneShot(AudioClip clip) => Debug.Log($"[sound] {clip.name} pitch {pitch:0.00}");
    }

    public class CharacterController : Component
    {
        /// <summary>
        /// Unity adds gravity, stops at colliders and returns whether the controller is grounded;
        /// this stub only drops y, moves by speed times deltaTime and always returns true.
        /// </summary>
        public bool SimpleMove(Vector3 speed)
        {
            speed.y = 0;
            transform.position += speed * Time.deltaTime;
            return true;
        }
    }

    //a box of one unit around its object's position
    public class BoxCollider : Component { }

    public struct RaycastHit
    {
        public Transform transform;
    }

    public static class Physics
    {
        /// <summary>
        /// Unity tests each collider's real shape and normalizes direction; here every box is a
        /// unit cube that ignores rotation and scale, and distances are counted in lengths of
        /// direction.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            foreach (BoxCollider box in Engine.objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<BoxCollider>()).Where(b => b))
            {
                Vector3 c = box.transform.position;
                float near = 0, far = maxDistance;
                foreach (var (o, d, m) in new[] { (origin.x, direction.x, c.x), (origin.y, direction.y, c.y), (origin.z, direction.z, c.z) })
                {
                    if (d == 0) { if (System.Math.Abs(o - m) > 0.5f) far = -1; continue; }
                    float t1 = (m - 0.5f - o) / d, t2 = (m + 0.5f - o) / d;
                    near = System.Math.Max(near, System.Math.Min(t1, t2));
                    far = System.Math.Min(far, System.Math.Max(t1, t2));
                }
                if (near <= far && near > 0 && near <= nearest)
                {
                    nearest = near;
                    hitInfo.transform = box.transform;
                }
            }
            return hitInfo.transform;
        }
    }
}

namespace UnityEngine.UIElements
{
    //placeholder: Player.cs names this namespace and uses nothing in it
    class Placeholder { }
}
