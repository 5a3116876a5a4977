// The start: registers the scenes, loads the menu and plays the host's part, reading the player's
// input a line at a time (see README). Frames run in real time, 50 a second.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using CnControls;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

const string usage = "commands: load SCENE | tap OBJECT METHOD [ARG] | type FIELD TEXT | key KEY | drag X Y | release | run FRAMES | show | prefs";

Scenes.Register();
SceneManager.LoadScene("BodyConfigScene");
RunFrames(2);
Console.WriteLine(usage);
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    try
    {
        Console.Write(Command(words[0], words.Skip(1).ToArray()));
    }
    catch (FormatException)
    {
        Console.WriteLine(usage);
    }
}
PlayerPrefs.Save();

static string Command(string verb, string[] args)
{
    switch (verb)
    {
        case "load" when args.Length == 1:
            // One frame builds the scene, the next starts it.
            SceneManager.LoadScene(args[0]);
            RunFrames(2);
            return $"scene: {SceneManager.GetActiveScene().name}\n";
        case "tap" when args.Length is 2 or 3:
            return Tap(args[0], args[1], args.Length == 3 ? args[2] : null);
        case "type" when args.Length >= 2:
            InputField field = GameObject.Find(args[0])?.GetComponent<InputField>();
            if (field == null) return $"no field {args[0]}\n";
            field.text = string.Join(' ', args.Skip(1));
            field.onEndEdit?.Invoke(field.text);
            return "";
        case "key" when args.Length == 1:
            Input.Press(Enum.Parse<KeyCode>(args[0], true));
            RunFrames(1);
            return "";
        case "drag" when args.Length == 2:
        case "release" when args.Length == 0:
            SensitiveJoystick stick = UnityEngine.Object.FindObjectOfType<SensitiveJoystick>();
            if (stick == null) return "no joystick here\n";
            var touch = new PointerEventData { pointerId = 0 };
            if (verb == "release") stick.OnPointerUp(touch);
            else
            {
                touch.position = (Vector2)stick.transform.position + new Vector2(Number(args[0]), Number(args[1]));
                stick.OnDrag(touch);
            }
            return "";
        case "run" when args.Length == 1:
            RunFrames(int.Parse(args[0]));
            return "";
        case "show" when args.Length == 0:
            return Screen.Show();
        case "prefs" when args.Length == 0:
            return string.Concat(PlayerPrefs.All.Select(p => $"{p.Key} = {p.Value}\n"));
    }
    throw new FormatException();
}

static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

static void RunFrames(int count)
{
    for (int i = 0; i < count; i++)
    {
        Host.Frame();
        Thread.Sleep((int)(Time.fixedDeltaTime * 1000));
    }
}

// What a button would call: a public method of a component of the named object, or of the object
// itself. As a button's target, the object may be inactive, as a hidden panel is.
static string Tap(string name, string method, string arg)
{
    GameObject target = GameObject.Find(name) ?? Host.Objects.FirstOrDefault(g => g.name == name);
    if (target == null) return $"no object {name}\n";
    int argCount = arg == null ? 0 : 1;
    foreach (object owner in target.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == target).Cast<object>().Append(target))
    {
        var mi = owner.GetType().GetMethods().FirstOrDefault(m => m.Name == method && m.GetParameters().Length == argCount);
        if (mi == null) continue;
        object[] values = arg == null ? null : new[] { Convert.ChangeType(arg, mi.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
        try
        {
            // The press is seen a frame later; a scene it loads starts in the frame after that.
            mi.Invoke(owner, values);
            RunFrames(2);
        }
        catch (System.Reflection.TargetInvocationException e)
        {
            return $"{e.InnerException.GetType().Name}: {e.InnerException.Message}\n";
        }
        return "";
    }
    return $"{name} has no method {method} taking {argCount} argument(s)\n";
}
