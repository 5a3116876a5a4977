using UnityEngine;

/// <summary>
/// The unlock window: shows a copy of each gallery entry that the level has just reached.
/// </summary>
public class WindowMessage : MonoBehaviour
{
    public Transform _content;

    public void AddPanel(GameObject source)
    {
        GameObject panel = Instantiate(source, _content);
        // The copy only shows the entry; it must not act as one.
        foreach (GalleryItemController item in panel.GetComponentsInChildren<GalleryItemController>())
        {
            item.enabled = false;
        }
    }
}
