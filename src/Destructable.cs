using UnityEngine;

/// <summary>
/// Whatever can be destroyed in the game: units, resources, pickups. Holds its corruption.
/// </summary>
public class Destructable : MonoBehaviour {

    public int _corruption;
    public GameObject _effectPrefab;

    /// <summary>
    /// Removes the object, and a unit's hp bar with it, with the effect when asked.
    /// </summary>
    public void ToDestroy(bool effect){
        if(effect){
            CreateEffect(1f);
        }
        UnitController unit = this as UnitController;
        if(unit != null && unit._hpBar != null){
            Destroy(unit._hpBar);
        }
        Destroy(gameObject);
    }

    public void CreateEffect(float size){
        GameObject effect = Instantiate(_effectPrefab, transform.position, Quaternion.identity);
        effect.transform.localScale = new Vector3(size, size, size);
    }
}
