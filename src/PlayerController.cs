using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's unit: built from the saved parts with the saved stat levels, it shows its
/// corruption and ends the run when its hp is gone.
/// </summary>
public class PlayerController : UnitController
{
    public Text _corruptionText;
    public GameObject _gameOverPanel;

    void Start()
    {
        int body = PlayerPrefs.GetInt("playerBody");
        GetComponent<UnitChanger>().ChangeUnit(body, PlayerPrefs.GetInt("playerJaw"),
            PlayerPrefs.GetInt("playerWeapon"), PlayerPrefs.GetInt("playerSpecial"));
        // Each stat level adds 10%, as the statistics panel shows it.
        _fullHp = _hp = _fullHp * StatBonus(body, "Health");
        _fullEnergy = _energy = _fullEnergy * StatBonus(body, "Movement");
        for (int i = 3; i < transform.childCount; i++)
        {
            transform.GetChild(i).GetComponent<Weapon>()._damage *= StatBonus(body, "Damage");
        }
        UpdateCorruption(0);
    }

    private float StatBonus(int body, string stat)
    {
        return (float)(PlayerPrefs.GetInt("body" + body.ToString() + stat) * 0.1 + 1);
    }

    private void FixedUpdate()
    {
        AreaDamage();
        PosionDamage();
        if (Time.timeScale == 1)
        {
            RushControl();
        }
    }

    /// <summary>
    /// true runs the game at normal speed, false stops it.
    /// </summary>
    public static void ChangeTime(bool run)
    {
        Time.timeScale = run ? 1 : 0;
    }

    public void UpdateCorruption(int added)
    {
        _corruptionText.text = _corruption.ToString();
    }

    public void GameOver()
    {
        PlayerPrefs.SetInt("corruption", _corruption);
        PlayerPrefs.Save();
        ChangeTime(false);
        _gameOverPanel.SetActive(true);
    }
}
