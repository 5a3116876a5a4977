/*
 * Mirrors another player's parts and changes the visible unit only after enough mismatches pile
 * up. Each UpdateInfo counts the differing parts, then stores the new record.
 */
using UnityEngine;
using ServerTest.Messages;

public class MultiPlayer : PlayerController
{
    /// <summary>
    /// Mismatches accumulate across calls and are reset only when a swap happens.
    /// </summary>
    private int badPart;

    private int body;
    private int jaw;
    private int weapon;
    private int special;

    GameUnitInfo info;

    public MultiPlayer(GameUnitInfo info)
    {
        UpdateInfo(info);

        badPart = 0;

        body = 0;
        jaw = 0;
        weapon = 0;
        special = 0;
    }

    public void UpdateInfo(GameUnitInfo info)
    {
        CheckParts(info);

        this.info = info;
        info.gameObject.GetComponent<UnitController>().HitUnit(0);
    }

    public void UpdateParts(GameUnitInfo info)
    {
        body = info.body;
        jaw = info.jaw;
        weapon = info.weapon;
        special = info.special;
    }

    private void CheckParts(GameUnitInfo other)
    {
        if(body != other.body)
        {
            badPart++;
        }

        if (jaw != other.jaw)
        {
            badPart++;
        }

        if (weapon != other.weapon)
        {
            badPart++;
        }

        if (special != other.special)
        {
            badPart++;
        }

        // For example, two differing parts seen over three updates reach 6, which swaps the parts
        // and clears the count.
        if (badPart > 5 && info.gameObject != null)
        {
            info.gameObject.GetComponent<UnitChanger>().ChangeUnit(other.body, other.jaw, other.weapon, other.special);
            UpdateParts(other);
            badPart = 0;
        }
    }
}
