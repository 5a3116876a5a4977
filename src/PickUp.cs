/*
 * A drifting pickup that hands its _corruption to the unit that touches it and then calls
 * ToDestroy. Start picks a direction that is rerolled at a repeat interval fixed once between 1
 * and 10 s. FixedUpdate pushes the body that way and counts down a 20 s lifetime, after which the
 * pickup also calls ToDestroy.
 */
using UnityEngine;

public class PickUp : Destructable {

    private Vector2 _direction;
    private Rigidbody2D _rigid;
    public float _movementSpeed;
    UnitController unitCtrl;
    float liveTime;


    void OnTriggerEnter2D(Collider2D coll){
        // On a collider named Jaw, the UnitController sits on its parent. Enemy and Player
        // colliders carry it directly.
        if(coll.name == "Jaw"){
            unitCtrl = coll.transform.parent.GetComponent<UnitController>();
        }
        else if(coll.tag == "Enemy" || coll.tag == "Player")
        {
            unitCtrl = coll.GetComponent<UnitController>();
        }
        // Corruption and HP both grow by the same amount. A player also gets its corruption
        // display updated and plays the audio on its Jaw.
        if(unitCtrl != null){
            unitCtrl._corruption += _corruption;
            unitCtrl.AddHp(_corruption);
            if(unitCtrl is PlayerController){
                PlayerController pController = unitCtrl as PlayerController;
                pController.UpdateCorruption(_corruption);

                pController.GetComponentInChildren<Jaw>().GetComponent<AudioSource>().Play();
            }
            ToDestroy(true);
        }
    }

    void Start () {
        _direction = new Vector2(0,0);
        _rigid = GetComponent<Rigidbody2D>();
        InvokeRepeating("GetDirection", 0, Random.Range(1f,10f));
        liveTime = 20;
    }
    
    void FixedUpdate () {

        // The force is scaled by mass, so acceleration depends only on direction and speed. Each
        // direction component lies in [-1, 1].
        _rigid.AddForce(_direction*_movementSpeed*_rigid.mass);

        liveTime -= Time.fixedDeltaTime;
        if(liveTime < 0){
            ToDestroy(true);

        }
	}

    void GetDirection(){
        _direction = new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f,1.0f));
    }


}
