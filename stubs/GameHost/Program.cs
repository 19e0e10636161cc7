//stand-in for Unity's player: runs the player loop at about 60 frames a second from a scene and carries out typed commands
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    static void Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Scenes.Register();
        SceneManager.LoadSceneAsync(args.Length > 0 ? args[0] : "MainMenu_1");
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        int waiting = 0;
        while (!Engine.quit)
        {
            DateTime start = DateTime.Now;
            Engine.Frame();
            while (waiting == 0 && !Engine.quit && commands.TryTake(out string command))
            {
                try { waiting = Run(command.Trim().Split(' ')); }
                catch (Exception e) { Debug.Log(e); }
            }
            if (waiting > 0) waiting--;
            Thread.Sleep(Math.Max(0, 16 - (int)(DateTime.Now - start).TotalMilliseconds));
        }
        Environment.Exit(0);
    }

    //carries out one command; returns the frames to let pass before the next
    static int Run(string[] words)
    {
        switch (words[0])
        {
            case "type":
                var field = Find(words[1]).transform.GetComponentInChildren<InputField>();
                field.text = string.Join(" ", words.Skip(2));
                field.onEndEdit.Invoke(field.text);
                break;
            case "click":
                GameObject target = Find(words[1], words.Length > 2 ? int.Parse(words[2]) : 1);
                Button button = target.GetComponent<Button>();
                if (button && button.interactable) button.onClick.Invoke();
                foreach (var handler in target.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(new PointerEventData());
                break;
            case "hover":
                foreach (var handler in Find(words[1]).GetComponents<IPointerEnterHandler>()) handler.OnPointerEnter(new PointerEventData());
                break;
            case "unhover":
                foreach (var handler in Find(words[1]).GetComponents<IPointerExitHandler>()) handler.OnPointerExit(new PointerEventData());
                break;
            case "slide":
                Find(words[1]).transform.GetComponentInChildren<Slider>().value = float.Parse(words[2]);
                break;
            case "input":
                UnityEngine.Object.FindObjectOfType<PlayerInput>().Deliver(words[1], words.Length > 3 ? new Vector2(float.Parse(words[2]), float.Parse(words[3])) : Vector2.zero);
                break;
            case "wait":
                return int.Parse(words[1]);
            case "show":
                foreach (GameObject root in Engine.objects.Where(g => !g.transform.parent)) Show(root, "");
                Debug.Log($"cursor {Cursor.lockState} visible {Cursor.visible}");
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Debug.Log("unknown command: " + words[0]);
                break;
        }
        return 0;
    }

    static GameObject Find(string name, int n = 1) =>
        Engine.objects.Where(g => g.activeInHierarchy && g.name == name).Skip(n - 1).FirstOrDefault()
        ?? throw new ArgumentException("no active object " + name);

    //one line an active object: its texts, field, button, slider, colour, light, material, animator and position
    static void Show(GameObject g, string indent)
    {
        if (!g.activeSelf) return;
        string line = indent + g.name;
        foreach (Component c in g.GetComponents<Component>())
            switch (c)
            {
                case TextMeshProUGUI t: line += $" \"{t.text}\""; break;
                case InputField f: line += $" [{f.text}]"; break;
                case Button b: line += b.interactable ? " (enabled)" : " (disabled)"; break;
                case Slider s: line += $" slider {s.value:0.00}"; break;
                case Image i: line += " colour " + i.color; break;
                case Light l: line += l.enabled ? " light on" : " light off"; break;
                case MeshRenderer r: line += string.Concat(r.material.values.Select(v => $" {v.Key}={v.Value}")); break;
                case Animator a: line += string.Concat(a.values.Select(v => $" {v.Key}={v.Value:0.00}")) + " lookAt " + a.lookAtPosition; break;
                case Transform t when !g.GetComponent<TextMeshProUGUI>() && !g.GetComponent<Button>() && !g.GetComponent<InputField>():
                    line += $" at {t.position} turned {t.rotation.eulerAngles}"; break;
            }
        Debug.Log(line);
        foreach (Transform child in g.transform) Show(child.gameObject, indent + "  ");
    }
}
