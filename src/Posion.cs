/*
 * A poison cloud particle effect. It sets _poisoned on units it touches, other than its owner.
 * Looping stops two seconds before _liveTime runs out, and the object is destroyed when it does.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Posion : Weapon {

    public Transform _owner; 
    public float _liveTime;
    public float _posionLength;

    ParticleSystem.MainModule main;

    void Start () {
        main = GetComponent<ParticleSystem>().main;
        // Turning looping off at _liveTime - 2 stops the system from repeating before the object
        // is destroyed.
        Invoke("EndOfLoop", _liveTime-2);
        Invoke("EndOfLife", _liveTime);
    }

    void EndOfLife()
    {
        Destroy(gameObject);
    }
    void EndOfLoop()
    {
        main.loop = false;
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if(coll.tag == "Enemy" || coll.tag == "Player")
        {
            if(coll.transform != _owner){
                // In the Game scene any unit is poisoned; in Multiplayer only Player-tagged ones.
                // The value is set rather than added, so a second touch resets the length instead
                // of stacking it.
                if(SceneManager.GetActiveScene().name == "Game" || (SceneManager.GetActiveScene().name == "Multiplayer" && coll.tag == "Player"))
                    coll.GetComponent<UnitController>()._poisoned = (int) _posionLength;
            }
        }
    }
	
}
