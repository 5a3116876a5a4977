/*
 * Shows a message on a text object for 1.5 seconds, then hides it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GameWarnings : MonoBehaviour
{
    public GameObject mainText;
    public GameObject windowPrefab;

    private IEnumerator ShowWarning(string msg)
    {
        mainText.SetActive(true);
        mainText.GetComponent<Text>().text = msg;

        var timeLeft = 1.5f;

        while (timeLeft > 0)
        {
            timeLeft -= Time.deltaTime;
            yield return null;
        }

        mainText.SetActive(false);
    }

    public void CreateWarning(string msg)
    {
        // Stopping the earlier timer keeps it from hiding the new message early; the latest
        // warning restarts the full duration.
        StopAllCoroutines();
        StartCoroutine("ShowWarning", msg); 
    }
}
