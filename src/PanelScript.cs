/*
 * Slides UI panels in and out of view. The static showed tracks the panel currently up, and
 * mainPanel is the fallback. MovePanel sends the shown panel down to y -1500, where it deactivates
 * on arrival, and brings this panel up to y -200. Calling it on the panel that is already shown
 * brings mainPanel back instead. Every panel other than mainPanel deactivates shortly after Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PanelScript : MonoBehaviour {

    public static PanelScript showed;
    public static PanelScript mainPanel;

    public void Start(){
        if(this != mainPanel){
            // Deactivation waits 0.1 s, so a non-main panel stays active for its first frames.
            Invoke("DisablePanel",0.1f);
        }
    }

    public void MovePanel(){
        //hide old panel
        showed.StopCoroutine("MovePanelCor");
        showed.StartCoroutine("MovePanelCor", new Vector2(showed.transform.localPosition.x,-1500));
        if(showed != this){
            showed = this;
        }else{
            showed = mainPanel;
        }
        //show new panel
        showed.gameObject.SetActive(true);
        // When this non-main panel's first entry is a body item, each entry's body preview is
        // rebuilt with its own index j.
        if(transform.GetChild(1).GetChild(0).GetChild(1).GetComponent<GalleryItemController>()._Body && this != mainPanel)
        {
            for(int i = transform.GetChild(1).childCount, j = 0; j < i; j++)
            {
                transform.GetChild(1).GetChild(j).GetChild(1).GetComponent<GalleryItemController>().BuildBody(j);
            }
        }
        //show new panel
        showed.StopCoroutine("MovePanelCor");
        showed.StartCoroutine("MovePanelCor", new Vector2(showed.transform.localPosition.x,-200));
    }

    public void DisablePanel(){
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Each frame closes 8 * deltaTime of the gap, an exponential approach. Within 0.2 units it
    /// snaps to the target. Only the -1500 hide target lies below -1000, so only a hidden panel is
    /// deactivated.
    /// </summary>
    public IEnumerator MovePanelCor(Vector2 direction){
        while(Vector2.Distance(transform.localPosition,direction) > 0.2f){
            transform.localPosition = Vector2.Lerp(transform.localPosition,direction,8.0f*Time.deltaTime);
            yield return null;
        }
        transform.localPosition = direction;
        if(direction.y < -1000){
            gameObject.SetActive(false);
        }
    }

}
