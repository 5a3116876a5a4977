using UnityEngine;

/// <summary>
/// Builds a unit's look and numbers from the data. The unit shows the body itself, child 1 shows
/// the special, child 2 is the jaw and children from 3 on are the weapons, one a slot of the body.
/// </summary>
public class UnitChanger : MonoBehaviour
{
    public DataScript _data;
    public GameObject _weaponPrefab;

    public void ChangeUnit(int body, int jaw, int weapon, int special)
    {
        BodyType bodyType = _data.Bodies[body];
        SetLook(gameObject, bodyType.look, bodyType.lookColor);
        SetLook(transform.GetChild(1).gameObject, _data.Specials[special].look, _data.Specials[special].lookColor);

        GameObject jawObject = transform.GetChild(2).gameObject;
        jawObject.SetActive(true);
        SetLook(jawObject, _data.Jaws[jaw].look, _data.Jaws[jaw].lookColor);
        jawObject.GetComponent<Jaw>()._difficulty = _data.Jaws[jaw].Difficulty;

        for (int i = 3; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
        foreach (Vector2 slot in bodyType.weaponSlots)
        {
            GameObject newWeapon = Instantiate(_weaponPrefab, transform);
            newWeapon.name = "Weapon";
            newWeapon.transform.localPosition = slot;
            Vector3 scale = newWeapon.transform.localScale;
            newWeapon.transform.localScale = new Vector3(scale.x * _data.Weapons[weapon].scale.x,
                scale.y * _data.Weapons[weapon].scale.y, scale.z * _data.Weapons[weapon].scale.z);
            SetLook(newWeapon, _data.Weapons[weapon].look, _data.Weapons[weapon].lookColor);
            newWeapon.GetComponent<Weapon>()._damage *= _data.Weapons[weapon].Damage;
        }

        // Gallery previews have the look alone.
        UnitController unit = GetComponent<UnitController>();
        if (unit != null)
        {
            unit._fullHp = unit._hp = bodyType.Hp;
            unit._fullEnergy = unit._energy = bodyType.Energy;
            unit._deffence = bodyType.Deffence;
        }
    }

    private void SetLook(GameObject part, Sprite look, Color color)
    {
        SpriteRenderer render = part.GetComponent<SpriteRenderer>();
        render.sprite = look;
        render.color = color;
    }
}
