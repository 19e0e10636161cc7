//stand-in for Unity's input system: the start delivers the player's typed actions
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        internal Vector2 value;
        public T Get<T>() => (T)(object)value;
    }

    public class PlayerInput : Behaviour
    {
        public Dictionary<string, string[]> actionMaps = new Dictionary<string, string[]>();
        public string currentActionMap;

        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = mapNameOrId;

        //an action of the current map reaches the object's behaviours as the message On<Action>
        public void Deliver(string action, Vector2 value)
        {
            if (!actionMaps[currentActionMap].Contains(action)) return;
            foreach (Behaviour b in gameObject.GetComponents<Behaviour>())
                Engine.Send(b, "On" + action, new InputValue { value = value });
        }
    }
}
