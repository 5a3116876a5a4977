/*
 * Attaches a jaw's SpringJoint2D either to its own unit or to a nearby resource; ChangeJoint flips
 * between the two and keeps _isDigging in step. While latched, Collect runs every second, moving
 * corruption from the resource into the unit's corruption and health. It lets go when the resource
 * is marked for destruction or yields nothing. Collisions with units or weapons outside its own
 * unit deal damage.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Jaw : Weapon
{
    private UnitController _unitCtrl;

    private GameObject _resource;

    private Vector2 _springPosition;

    public int _corruptionCollector;
    public int _difficulty;

    private void Awake()
    {
        // Particles play only while latched, so they start off.
        GetComponent<ParticleSystem>().Stop();
        _unitCtrl = GetComponentInParent<UnitController>();
        SpringJoint2D _joint = GetComponent<SpringJoint2D>();
        // The starting anchor is saved so it can be restored whenever the joint returns to the
        // unit.
        _springPosition = _joint.connectedAnchor;
    }

    private void OnCollisionEnter2D(Collision2D coll)
    {
        if(coll.collider.tag == "Resource" && !_unitCtrl._isInRush)
        {
            Dig();
        }
        else if(coll.collider.tag == "Enemy" || coll.collider.tag == "Player" || coll.collider.tag == "Weapon")
        {
            // Skips parts of its own unit and the unit itself.
            if(coll.transform.parent != transform.parent && transform.parent != coll.transform)
            {
                WeaponHit(coll.collider, _damage);
            }
        }
    }

    private void OnCollisionStay2D(Collision2D coll)
    {
        // A rushing unit doesn't dig (enter collisions skip it), so rushing while latched lets go:
        // Dig toggles the latch off.
        if(_unitCtrl._isDigging && coll.collider.tag == "Resource" && _unitCtrl._isInRush)
        {
            Dig();
        }
    }

    public void Dig()
    {
        ChangeJoint();
        // After the toggle, Collect is scheduled (0.5 s delay, then every 1 s) only if the jaw is
        // now latched and Collect is not already scheduled.
        if(_resource.transform != transform.parent && !IsInvoking("Collect"))
        {
            InvokeRepeating("Collect", 0.5f, 1f);
        }
    }

    private void Collect()
    {
        if(_resource != null)
        {
            ResourceController _rCtrl = _resource.GetComponent<ResourceController>();
            if(_unitCtrl._isDigging && !_rCtrl._toDestroy)
            {
                int _corruptionCollected = _rCtrl.CollectCorruption(_corruptionCollector, _difficulty);

                if(SceneManager.GetActiveScene().name == "Multiplayer"
                && transform.parent.tag == "Player")
                {
                    transform.parent.GetComponentInChildren<MultiObjectController>()
                    .Hit(_corruptionCollected, _rCtrl.gameObject);
                }
                // A positive amount feeds corruption and health. Zero or less warns the unit, hits
                // it by the negated amount (e.g. -3 becomes 3), and calls Dig to release the
                // latch.
                if(_corruptionCollected > 0)
                {
                    _unitCtrl._corruption += _corruptionCollected;
                    _unitCtrl.AddHp(_corruptionCollected);
                    if(_unitCtrl is PlayerController)
                    {
                        PlayerController _controller = _unitCtrl as PlayerController;
                        _controller.UpdateCorruption(_corruptionCollected);
                        GetComponent<AudioSource>().Play();
                    }
                }  
                else
                {
                    if(transform.parent.GetComponent<GameWarnings>())
                    {
                        transform.parent.GetComponent<GameWarnings>()
                        .CreateWarning("You need to evolve your jaw first!");
                    }
                    _corruptionCollected *= -1;
                    WeaponHit(transform.parent.GetComponent<Collider2D>(), _corruptionCollected);
                    Dig();
                }
            }
            if(_rCtrl != null && _rCtrl._toDestroy)
            {
                // The reference is kept because ChangeJoint replaces _resource with the unit's own
                // object.
                GameObject _latchedResource = _resource;
                ChangeJoint();
                // ToDestroy is called here only outside multiplayer.
                if(SceneManager.GetActiveScene().name != "Multiplayer")
                {
                    _latchedResource.GetComponent<ResourceController>().ToDestroy(true);
                }
            }
        }
        else
        {
            // With the resource object gone, ChangeJoint re-points the joint.
            ChangeJoint();
        }
        // Stops the repeating Collect once the latch is off, including after each release path
        // above.
        if(_unitCtrl._isDigging == false)
        {
            CancelInvoke("Collect");
        }
    }

    public void ResetRotation()
    {
        SpringJoint2D _joint = GetComponent<SpringJoint2D>();
        // Rotation is reset only while the jaw is attached to its unit.
        if(_joint.connectedBody.transform == transform.parent)
        {
            transform.localRotation = Quaternion.identity;
        }
    }

    public void ChangeJoint()
    {
        _resource = FindResource();
        SpringJoint2D _joint = GetComponent<SpringJoint2D>();
        _joint.connectedBody = _resource.GetComponent<Rigidbody2D>();
        // Attached to the unit, the saved anchor is restored; attached to a resource, the anchor
        // sits at that body's origin.
        if(_joint.connectedBody.transform == transform.parent)
        {
            _joint.connectedAnchor = _springPosition;
        }
        else
        {
            _joint.connectedAnchor = new Vector2(0,0);
        }
        ParticleSystem _ps = GetComponent<ParticleSystem>();
        if(_joint.connectedBody.transform == transform.parent)
        {
            _ps.Stop();
        }
        else
        {
            _ps.Play();
        }
    }

    private GameObject FindResource()
    {
        // When not digging, the first Resource-tagged collider within radius 1 becomes the latch
        // and _isDigging turns true. When already digging, or when nothing is found, _isDigging
        // turns false and the unit itself is returned, so each call toggles.
        if(_unitCtrl._isDigging == false)
        {
            Collider2D[] _colliders = Physics2D.OverlapCircleAll(transform.position, 1f);
            foreach(Collider2D _coll in _colliders)
            {
                if(_coll.gameObject.tag == "Resource")
                {
                    _unitCtrl._isDigging = true;
                    return _coll.gameObject;
                }
            }
        }
        _unitCtrl._isDigging = false;
        return transform.parent.gameObject;
    }
}
