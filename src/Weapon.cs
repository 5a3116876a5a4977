/*
 * Turns a contact between this weapon and a unit or another weapon into damage and knockback.
 * Outside Multiplayer, units lose HP directly. When a player is involved, the struck collider
 * plays its sound. Both bodies are pushed apart with impulses. In Multiplayer, a player hitting an
 * enemy reports it through MultiObjectController.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Weapon : MonoBehaviour
{
    public float _damage;

    void OnCollisionEnter2D(Collision2D coll){
        if(coll.collider.tag == "Enemy" || coll.collider.tag == "Player" || coll.collider.tag == "Weapon"){
            // Skips sibling parts of the same unit and the unit that carries this weapon.
            if(coll.transform.parent != transform.parent && transform.parent != coll.transform){
                WeaponHit(coll.collider , _damage);
            }
        }
    }

    protected void WeaponHit(Collider2D coll, float damage){
        float hitPower = 4;
        float jawPull = 6;
        Rigidbody2D rigidHit;
        Rigidbody2D rigid = GetComponentInParent<Rigidbody2D>();
        if(coll.tag == "Enemy" || coll.tag == "Player") // unit
        {
            // Against a unit the target is pulled at 18 and the attacker recoils at 6, compared
            // with 6 and 4 against a weapon.
            jawPull *= 3;
            hitPower *= 1.5f;
            if(SceneManager.GetActiveScene().name != "Multiplayer")
            {
                coll.gameObject.GetComponent<UnitController>().HitUnit(damage); // remove unit's HP
            }
            rigidHit = coll.GetComponent<Rigidbody2D>();
        } else {
            rigidHit = coll.GetComponentInParent<Rigidbody2D>();
        }

        // sound if player is hitting
        if(transform.parent.GetComponent<PlayerController>() || coll.GetComponent<PlayerController>() || (coll.transform.parent != null && coll.transform.parent.GetComponent<PlayerController>()))
        {
            coll.GetComponent<AudioSource>().Play();
        }

        // The impulse direction runs from this weapon to the struck collider, and the attacker
        // gets the opposite push.
        Vector2 hit = (coll.transform.position - transform.position).normalized;

        // forces
        rigidHit.AddForce(hit * jawPull * rigidHit.mass, ForceMode2D.Impulse);
        if(rigid == null){
            Debug.Log(this);
        }
        
        rigid.AddForce(-hit * hitPower * rigid.mass, ForceMode2D.Impulse);

        // multiplayer
        if(coll.tag == "Enemy"){
            if(SceneManager.GetActiveScene().name == "Multiplayer" && transform.parent.tag == "Player")
            {
                transform.parent.GetComponentInChildren<MultiObjectController>().Hit((int)damage * 2, coll.gameObject);
            }
        }
    }

}
