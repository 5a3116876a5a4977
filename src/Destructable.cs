using UnityEngine;

/// <summary>
/// Whatever can be destroyed in the game: units, resources, pickups. Holds its corruption.
/// </summary>
public class Destructable : MonoBehaviour {

    public int _corruption;
    public GameObject _effectPrefab;

    public void ToDestroy(bool effect){
        if(effect){
            CreateEffect(1f);
        }
        Destroy(gameObject);
    }

    public void CreateEffect(float size){
        GameObject effect = Instantiate(_effectPrefab, transform.position, Quaternion.identity);
        effect.transform.localScale = new Vector3(size, size, size);
    }
}
