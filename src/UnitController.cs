/*
 * Shared health, energy and hazard logic for units built on Destructable. HitUnit and AddHp change
 * _hp and restart HpBarStatus, which eases the unit's bar, and the optional main bar, toward the
 * new fraction. AreaDamage and PosionDamage count calls and act only every few dozen calls.
 * RushControl drains or refills _energy on each call, following the flags set by GoToRush and
 * GoOutRush.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public abstract class UnitController : Destructable
{
    public float _fullHp; // heath of unit
    public float _hp;
    public float _fullEnergy; // if unit goes to quick move, unit will lose energy
    public float _energy;
    public int _deffence;
    public GameObject _hpBarPrefab;
    public GameObject _mainHpBar;
    public GameObject _hpBar;
    public bool _isDigging;
    public bool _isInRush;
    public bool _holdRush;
    public DataScript _dataScript;
    
    private int _areaDamageCount;
    
    public int _poisoned;
    private int _posionCount;

    public void AddHp(int hpToAdd)
    {
        // Bounds scale with full health in steps of 50. With _fullHp 100, add is 2, so heals above
        // 60 become 60. Heals under 20 are tripled with a floor of 10, so 4 becomes 12 and 2
        // becomes 10. With _fullHp under 50, add is 0 and any positive heal becomes 0.
        int add = (int)(_fullHp / 50);
        if(hpToAdd > 30 * add){
            hpToAdd = 30 * add;
        }  else if(hpToAdd < 10 * add){
            hpToAdd *= 3;
            if(hpToAdd < 5 * add){
                hpToAdd = 5 * add;
            }
        }
        _hp += hpToAdd;
        if (_hp > _fullHp)
        {
            _hp = _fullHp;
        }
        if(_hpBar != null){
            // The coroutine is started by name so that this stop can cancel a bar animation that
            // is still running.
            StopCoroutine("HpBarStatus");
            StartCoroutine("HpBarStatus");
        }
    }

    public void GoToRush()
    {
        _isInRush = _holdRush = true;
    }

    public void GoOutRush()
    {
        _isInRush = _holdRush = false;
    }

    public void ResetJawRotation()
    {
        GetComponentInChildren<Jaw>().ResetRotation();
    }

    public void DeleteRigidInChilds()
    {
        // Removes hinge joints and their Rigidbody2D until one joint is left. A joint on an object
        // named Jaw is skipped once it reaches the front, after which the second entry is removed
        // each time, so the Jaw joint is kept.
        var rigids = new System.Collections.Generic.List<HingeJoint2D>();
        foreach (HingeJoint2D rigid in GetComponentsInChildren<HingeJoint2D>())
        {
            rigids.Add(rigid);
        }
        bool secondIteration = false;
        while (rigids.Count > 1)
        {
            HingeJoint2D forRemove = rigids[0];
            if(secondIteration){
                forRemove = rigids[1];
            }
            if (forRemove.gameObject.name != "Jaw")
            {
                rigids.Remove(forRemove);
                Rigidbody2D rig = forRemove.gameObject.GetComponent<Rigidbody2D>();
                Destroy(forRemove);
                Destroy(rig);
            }
            else
            {
                secondIteration = true;
            }
        }
        
    }

    protected void AreaDamage()
    {
		float area = 1f;
		if(SceneManager.GetActiveScene().name == "Multiplayer"){
			area = 0.5f;
		}
        // One counter serves every zone check, so each zone acts on every 51st call spent in it.
        // Being outside the radius for _deffence costs _fullHp / 11. The band 20 units inside that
        // radius (10 in Multiplayer) only warns, so a radius of 100 warns from 80 outward.
        if (CameraController.areas[_deffence].distance < transform.position.magnitude)
        {
            _areaDamageCount++;
            if(_areaDamageCount > 50){
                HitUnit(_fullHp / 11);
                _areaDamageCount = 0;
                if(GetComponent<GameWarnings>()){
                    GetComponent<GameWarnings>().CreateWarning("You need to evolve your body!");
                }
            }
        } else if (CameraController.areas[_deffence].distance - 20 * area < transform.position.magnitude)
        {
            _areaDamageCount++;
            if(_areaDamageCount > 50){
                _areaDamageCount = 0;
                if(GetComponent<GameWarnings>()){
                    GetComponent<GameWarnings>().CreateWarning("You are going too far!");
                }
            }
        }

        // In Multiplayer, units with _deffence above 2 are also kept out of the area two levels
        // lower, with the warning band mirrored outward.
        if(SceneManager.GetActiveScene().name == "Multiplayer" && _deffence > 2){
            if (CameraController.areas[_deffence - 2].distance > transform.position.magnitude)
            {
                _areaDamageCount++;
                if(_areaDamageCount > 50){
                    HitUnit(_fullHp / 11);
                    _areaDamageCount = 0;
                    if(GetComponent<GameWarnings>()){
                        GetComponent<GameWarnings>().CreateWarning("You are too big for this area!");
                    }
                }
            } else if (CameraController.areas[_deffence - 2].distance + 20 * area > transform.position.magnitude)
            {
                _areaDamageCount++;
                if(_areaDamageCount > 50){
                    _areaDamageCount = 0;
                    if(GetComponent<GameWarnings>()){
                        GetComponent<GameWarnings>().CreateWarning("You are going to lower area!");
                    }
                }
            }
        }
    }

    protected void PosionDamage()
    {
        // Fires on every 52nd call, and each pending _poisoned charge costs one hit of _fullHp /
        // 10.
        if(_posionCount > 50){
            if(_poisoned > 0){
                _poisoned--;
                if(GetComponent<GameWarnings>()){
                    GetComponent<GameWarnings>().CreateWarning("Poisoned!");
                }
                HitUnit(_fullHp / 10);
            }
            _posionCount = 0;
        } else{
            _posionCount++;
        }
    }

    public void HitUnit(float damage)
    {
        _hp -= damage;
        // Enemies get a floating bar only once they are damaged.
        if (CompareTag("Enemy") && _hpBar == null)
        {
            _hpBar = Instantiate(_hpBarPrefab, GameObject.FindGameObjectWithTag("EnemyCanvas").transform);
            _hpBar.GetComponentInChildren<Text>().text = "Enemy";
            _hpBar.GetComponent<BarAbove>()._myUnit = transform;
        }
        if(_hpBar != null){
            StopCoroutine("HpBarStatus");
            StartCoroutine("HpBarStatus");
        }
        if (_hp <= 0)
        {
            if (!CompareTag("Player"))
            {
                ToDestroy(true);
            }
            else if(Time.timeScale == 1){
                GetComponent<PlayerController>().GameOver();
            }
        }
    }

    public float GetEnergy()
    {
        return _energy;
    }

    public void RushControl()
    {
        if (_isInRush)
        {
            _energy--;
        }
        else if (!_holdRush)
        {
            // With _fullEnergy 100 this refills 0.2 per call. Running dry ends the rush but leaves
            // _holdRush set, so refilling waits for GoOutRush.
            _energy += 0.002f * _fullEnergy;
        }

        if (_energy > _fullEnergy)
        {
            _energy = _fullEnergy;
        }
        else if (_energy <= 0)
        {
            _energy = 0;
            _isInRush = false;
        }
    }

    public void ChangeNickmane(string nick)
    {
        _hpBar.GetComponentInChildren<Text>().text = nick;
    }

    protected IEnumerator HpBarStatus()
    {
        if(_hp < 0){
            _hp = 0;
        }
        var slider = _hpBar.GetComponent<Slider>();
        float fill = _hp / _fullHp;
        // Each frame closes a tenth of the gap, so 1 heading toward 0.5 gives 0.95 and then 0.905.
        // Once within 0.001, it snaps to the exact value.
        while (Mathf.Abs(slider.value - fill) > 0.001)
        {
            slider.value += (fill - slider.value) / 10;
            if(_mainHpBar != null){
                _mainHpBar.GetComponent<Slider>().value = slider.value;
            }
            yield return null;
        }
        slider.value = fill;
        if(_mainHpBar != null){
            _mainHpBar.GetComponent<Slider>().value = slider.value;
        }
    }
}
