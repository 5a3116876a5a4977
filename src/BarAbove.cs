/*
 * Each frame, places this object two units above the assigned unit at a fixed depth of -90.
 */
using UnityEngine;

public class BarAbove : MonoBehaviour {

    public Transform _myUnit;

	void Update () {
        if(_myUnit != null){
            transform.position = new Vector3(_myUnit.position.x, _myUnit.position.y+2, -90);
        }
	}
}
