/*
 * Destroys its GameObject two seconds after Start.
 */
using UnityEngine;

public class EffectDestroyer : MonoBehaviour {

    void Start () {
        Invoke("Destroy", 2);
    }

    void Destroy(){
        Destroy(gameObject);
    }
}
