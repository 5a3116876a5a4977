using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's data: the areas, what each level unlocks, and the look and numbers of every part.
/// </summary>
public class DataScript : ScriptableObject
{
    public List<AreaType> areas;
    public List<UnlockPart> Upgrades;
    public List<BodyType> Bodies;
    public List<WeaponType> Weapons;
    public List<JawType> Jaws;
    public List<SpecialType> Specials;
    public List<GameObject> Resources;
}

[System.Serializable]
public class AreaType
{
    public float distance;
    public Color color;

    public AreaType Copy(float mult)
    {
        return new AreaType { distance = distance * mult, color = color };
    }
}

[System.Serializable]
public class BodyType
{
    public float Hp;
    public float Energy;
    public int Deffence; // the last area, as an index into areas, that the body stands unhurt
    public Sprite look;
    public Color lookColor;
    public List<Vector2> weaponSlots;
}

[System.Serializable]
public class WeaponType
{
    public Sprite look;
    public Color lookColor;
    public Vector3 scale;
    public float Damage; // a multiplier: 1.25 is +25%
}

[System.Serializable]
public class JawType
{
    public Sprite look;
    public Color lookColor;
    public int Difficulty;
}

[System.Serializable]
public class SpecialType
{
    public Sprite look;
    public Color lookColor;
}
