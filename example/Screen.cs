// What the screen holds, written out, since no renderer draws it: the active texts, fields,
// sliders, buttons and bars, the camera, the joystick, and the units with their position and hp.
using System.Linq;
using System.Text;
using CnControls;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Walks every active object in creation order and adds one line per kind of component it finds, so
/// one object can give several lines.
/// </summary>
public static class Screen
{
    public static string Show()
    {
        // The header names the active scene and adds paused when Time.timeScale is 0.
        var s = new StringBuilder($"scene {SceneManager.GetActiveScene().name}{(Time.timeScale == 0 ? " (paused)" : "")}\n");
        foreach (GameObject g in Host.Objects.Where(g => g.activeInHierarchy))
        {
            Vector3 at = g.transform.position;
            string where = $"({at.x:0.0}, {at.y:0.0})";
            // A button line takes its caption from a child Text, and a Text whose parent is a
            // button is skipped, so each caption appears once.
            if (g.GetComponent<Button>() is Button b)
                s.Append($"button {g.name}: {b.GetComponentInChildren<Text>()?.text}{(b.interactable ? "" : " (can't be pressed)")}\n");
            else if (g.GetComponent<Text>() is Text t && g.transform.parent?.GetComponent<Button>() == null)
                s.Append($"text {g.name}: {t.text}\n");
            if (g.GetComponent<InputField>() is InputField f) s.Append($"field {g.name}: {f.text}\n");
            if (g.GetComponent<Slider>() is Slider sl) s.Append($"slider {g.name}: {sl.value:0.00}\n");
            if (g.GetComponent<Image>() is Image i) s.Append($"image {g.name}: {i.color}\n");
            // Only objects given a RectTransform, such as the gallery's HpBar and EnergyBar, print
            // a bar line.
            if (g.GetComponent<RectTransform>() is RectTransform r) s.Append($"bar {g.name}: {r.sizeDelta.x:0} x {r.sizeDelta.y:0}\n");
            if (g.GetComponent<SensitiveJoystick>() is SensitiveJoystick j) s.Append($"joystick: ({j.HorizintalAxis.Value:0.00}, {j.VerticalAxis.Value:0.00})\n");
            if (g.GetComponent<CameraController>() is CameraController c)
                s.Append($"camera at {where} size {g.GetComponent<Camera>().orthographicSize:0.00}, area {CameraController._area}, background {c._background.GetComponent<SpriteRenderer>().color}\n");
            // The chain picks one line. A live unit's state comes first; otherwise the sprite
            // names of a look-only unit such as a gallery view; otherwise a Destructable, which is
            // called a pickup unless it is a ResourceController.
            if (g.GetComponent<UnitController>() is UnitController u)
                s.Append($"unit {g.name} ({g.tag}) at {where} heading {g.transform.rotation.eulerAngles.z:0} hp {u._hp:0}/{u._fullHp:0} energy {u._energy:0}/{u._fullEnergy:0} corruption {u._corruption}{(u._isDigging ? " digging" : "")}{(u._isInRush ? " rush" : "")}{(u._poisoned > 0 ? " poisoned" : "")}\n");
            else if (g.GetComponent<UnitChanger>() != null)
                s.Append($"look {g.name}: {string.Join(", ", g.GetComponentsInChildren<SpriteRenderer>().Select(p => p.sprite?.name))}\n");
            else if (g.GetComponent<Destructable>() is Destructable d)
                s.Append($"{(d is ResourceController ? "resource" : "pickup")} {g.name} at {where} corruption {d._corruption}\n");
        }
        return s.ToString();
    }
}
