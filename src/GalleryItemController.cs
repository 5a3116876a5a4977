/*
 * Drives one gallery entry for a body, weapon, jaw or special part; its item index is its parent's
 * sibling index. On Start it shows that part from DataScript, or builds a full body preview
 * through UnitChanger. ButtonCheck then sets the button label and interactivity from PlayerPrefs:
 * the current selection, a per-part unlock flag, and the required level taken from the order of
 * DataScript.Upgrades. Buttons call the Change* methods, which go through BuyItem. If the player's
 * level is high enough, BuyItem marks the part unlocked and asks GalleryController to switch to
 * it. It then reruns ButtonCheck on every sibling entry so all labels stay in step.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class GalleryItemController : MonoBehaviour {

    public Wep _Type;
    public bool _Body;
    public Text _ButtonText;
    public Text _infoText;
    public DataScript _DataSource;
    public GalleryController _GalleryCtrl;

    void Start ()
    {
        _GalleryCtrl = FindObjectOfType<GalleryController>();
        int itemId = transform.parent.GetSiblingIndex();
        if(_Body){
            BuildBody(itemId);
        }else{

            SpriteRenderer render = GetComponent<SpriteRenderer>();

            if(_Type == Wep.weapon){
                
                render.sprite = _DataSource.Weapons[itemId].look;
                render.color = _DataSource.Weapons[itemId].lookColor;
                Vector3 newScale = transform.localScale;
                newScale.x *= _DataSource.Weapons[itemId].scale.x;
                newScale.y *= _DataSource.Weapons[itemId].scale.y;
                newScale.z *= _DataSource.Weapons[itemId].scale.z;
                transform.localScale = newScale;
                // Damage is a multiplier shown as a bonus percent. The 0.0001 guards the int cast
                // against float error: 1.25 gives (0.25 + 0.0001) * 100 = 25.01, which prints
                // "Damage: + 25%".
                _infoText.text = "Damage: + " + ((int)((_DataSource.Weapons[itemId].Damage - 1 + 0.0001) * 100)).ToString() + "%";

            }else if(_Type == Wep.jaw){

                render.sprite = _DataSource.Jaws[itemId].look;
                render.color = _DataSource.Jaws[itemId].lookColor;
                // Difficulty is shown one higher, so 0 reads "Might: 1".
                _infoText.text = "Might: " + (_DataSource.Jaws[itemId].Difficulty + 1);

            }else if(_Type == Wep.special){

                render.sprite = _DataSource.Specials[itemId].look;
                render.color = _DataSource.Specials[itemId].lookColor;

            }
        }
        ButtonCheck();
    }

    /// <summary>
    /// Hides child 2 and removes every child from index 3 up, then rebuilds the unit as body index
    /// with the saved jaw, weapon and special. Destroy is deferred to the end of the frame, so
    /// childCount does not shrink during the loop. Body 0 is scaled to 17 and all others to 25.
    /// </summary>
    public void BuildBody(int index){
        //Jaw
        transform.GetChild(2).gameObject.SetActive(false);
        //Weapon
        for(int i = 3; i < transform.childCount; i++){
            Destroy(transform.GetChild(i).gameObject);
        }
        //Body
        GetComponent<UnitChanger>().ChangeUnit(index,PlayerPrefs.GetInt("playerJaw"),PlayerPrefs.GetInt("playerWeapon"),PlayerPrefs.GetInt("playerSpecial"));

        if(index == 0){
            transform.localScale = new Vector3(17,17,17);
        }else
        {
            transform.localScale = new Vector3(25,25,25);
        }
    }

    /// <summary>
    /// Returns the 1-based position in Upgrades of the goodPart-th entry for that category,
    /// scanning the first 100 entries. For example, with Upgrades = weapon, jaw, weapon…, weapon 2
    /// is found at i = 2 and needs level 3. Index 0 of weapon, jaw or body needs level 0. Special
    /// index 0 goes through the loop like the others. If no match is found, the result is 100.
    /// </summary>
    int GetItemLevel(UnlockPart part, int goodPart){
        int itemCount = 0;
        if(part == UnlockPart.weapon || part == UnlockPart.jaw || part == UnlockPart.body){
            if(goodPart == 0){
                return 0;
            }
        }
        for(int i = 0; i < 100; i++){
            if(_DataSource.Upgrades[i] == part){
                itemCount++;
            }
            if(goodPart == itemCount){
                return i + 1;
            }
        }
        return 100;
    }

    void ButtonCheck(){
        int itemId = transform.parent.GetSiblingIndex();
        string toCheck;
        int itemLevel;
        if(_Body){
            toCheck = "playerBody";
            itemLevel = GetItemLevel(UnlockPart.body, itemId);
        }else if(_Type == Wep.weapon){
            toCheck = "playerWeapon";
            itemLevel = GetItemLevel(UnlockPart.weapon, itemId);
        }else if(_Type == Wep.jaw){
            toCheck = "playerJaw";
            itemLevel = GetItemLevel(UnlockPart.jaw, itemId);
        }else{
            toCheck = "playerSpecial";
            itemLevel = GetItemLevel(UnlockPart.special, itemId);
        }
        //if it's current
        if(PlayerPrefs.GetInt(toCheck) == itemId){
               _ButtonText.transform.parent.gameObject.GetComponent<Button>().interactable = false;
            _ButtonText.text = "Current";
        }else{
              _ButtonText.transform.parent.gameObject.GetComponent<Button>().interactable = true;
            _ButtonText.text = "Get";
        }
        //if it's unlocked
        toCheck += itemId.ToString();
        // Item 0 of each category gets its unlock flag set whenever it reads 0.
        if(PlayerPrefs.GetInt(toCheck) == 0 && itemId == 0){
            PlayerPrefs.SetInt(toCheck,1);
        }
        //if it's available
        if(itemLevel > PlayerPrefs.GetInt("level")){
            _ButtonText.text = "level " + itemLevel.ToString();
            Color colorA = _ButtonText.transform.parent.gameObject.GetComponent<Button>().
                GetComponentInChildren<Text>().color;
            colorA.a = 0.7f;
            _ButtonText.transform.parent.gameObject.GetComponent<Button>().interactable = false;
            _ButtonText.transform.parent.gameObject.GetComponent<Button>().
                GetComponentInChildren<Text>().color = colorA;
        }else if(PlayerPrefs.GetInt(toCheck) == 0){
            PlayerPrefs.SetInt(toCheck,1);
            _GalleryCtrl.AddUnlockedPart(transform.parent.gameObject);
        }
        _GalleryCtrl.UpdatePlayerStatistics();
    }

    /// <summary>
    /// Type codes: 0 body, 1 weapon, 2 jaw, anything else special.
    /// </summary>
    int GetPartLevel(int part, int type)
    {
        int itemLevel = 0;
        if(type == 0)
        {
            itemLevel = GetItemLevel(UnlockPart.body, part);
        }
        else if(type == 1)
        {
            itemLevel = GetItemLevel(UnlockPart.weapon, part);
        }
        else if(type == 2)
        {
            itemLevel = GetItemLevel(UnlockPart.jaw, part);
        }
        else
        {
            itemLevel = GetItemLevel(UnlockPart.special, part);
        }
        return itemLevel;
    }

    /// <summary>
    /// Does nothing when the part's level is above the saved player level.
    /// </summary>
    void BuyItem(int part, int type){
        int itemLevel = GetPartLevel(part, type);
        int playerCurrentLevel = PlayerPrefs.GetInt("level");
        //check if it's unlocked
        if(itemLevel <= playerCurrentLevel){
            string toCheck;
            if(type == 0){
                toCheck = "playerBody";
            }else if(type == 1){
                toCheck = "playerWeapon";
            }else if(type == 2){
                toCheck = "playerJaw";
            }else{
                toCheck = "playerSpecial";
            }
            // Both branches switch to the part; only a first unlock also writes the flag and calls
            // PlayerPrefs.Save.
            if(PlayerPrefs.GetInt(toCheck + part.ToString()) == 0){
                PlayerPrefs.SetInt(toCheck + part.ToString(), 1);
                PlayerPrefs.Save();
                _GalleryCtrl.ChangePart(toCheck,part);
            }else{
                _GalleryCtrl.ChangePart(toCheck,part);
            }
            // The grandparent holds all entries in this list, so every button is refreshed after a
            // change.
            GalleryItemController[] itemCtrls = transform.parent.parent.GetComponentsInChildren<GalleryItemController>();
            for(int i = 0; i < itemCtrls.Length; i++){
                itemCtrls[i].ButtonCheck();
            }
        }
    }

    /// <summary>
    /// Button entry points that map to BuyItem type codes: body 0, jaw 2, special 3, weapon 1.
    /// </summary>
    public void ChangeBody(int body){
        BuyItem(body, 0);
    }

    public void ChangeJaw(int jaw){
        BuyItem(jaw, 2);
    }

    public void ChangeSpecial(int special){
        BuyItem(special, 3);
    }

    public void ChangeWeapon(int weapon){
        BuyItem(weapon, 1);
    }

}
