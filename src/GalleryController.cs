/*
 * Runs the main menu. It seeds PlayerPrefs on first launch and shows the saved level and nickname.
 * It rebuilds the player preview from the saved part indices and draws hp and energy bars scaled
 * by the body's stat upgrades. It also decides when to show the rate prompt, handles Escape for
 * the options and credits panels, and loads the game or multiplayer scenes. BodyStatisticsPanel
 * calls UpdatePlayerStatistics after every upgrade, and that method refreshes BodyStatisticsPanel
 * in turn.
 */
using UnityEngine;




using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GalleryController : MonoBehaviour
{
    public GameObject _playerViewPrefab;
    public Transform _playerSlot;
    public UnitChanger _playerChanger;

    public PanelScript _statistics;
    public GameObject _energyBar;
    public GameObject _hpBar;
    public Text _levelText;

    public DataScript SourceData;
    public WindowMessage UnlockPanel;
    public GameObject RatePanel;
    public GameObject OptionsPanel;
    public GameObject CreditsPanel;

    public InputField nickname;
    public GameObject noAdsButton;


    // Use this for initialization
    void Start()
    {
        #region settings in first run  
        // There is no return after the Intro load, so the rest of Start still runs with the values
        // just written.
        if (PlayerPrefs.GetInt("firstRun") == 0)
        {
            PlayerPrefs.SetInt("level", 1);
            PlayerPrefs.SetInt("firstRun", 1);
            PlayerPrefs.SetFloat("sound", 1);
            // Starting at 11 means the first Start that passes the level check pushes the count to
            // 12 and shows the prompt at once.
            PlayerPrefs.SetInt("rateCount", 11);
            AdsManager.ChangeMusicVolume(1);
            SceneManager.LoadScene("Intro");

        }
        #endregion
        // show LVL value
        _levelText.text = "Level " + PlayerPrefs.GetInt("level").ToString();
        // Stores _statistics in both PanelScript static fields, making it the current and the
        // default panel.
        PanelScript.showed = PanelScript.mainPanel = _statistics;
        nickname.text = PlayerPrefs.GetString("name", "Player");
        CreatePlayer();

        // The counter only advances while the game is unrated. ShowRatePanel sets "rated" to 1, so
        // once the prompt is shown this block is skipped from then on.
        if (PlayerPrefs.GetInt("level") > 10 && PlayerPrefs.GetInt("rated") == 0)
        {
            PlayerPrefs.SetInt("rateCount", PlayerPrefs.GetInt("rateCount") + 1);
            if (PlayerPrefs.GetInt("rateCount") > 10)
            {
                ShowRatePanel();
                PlayerPrefs.SetInt("rateCount", 0);
            }
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // With options or credits open, Escape closes all three panels, including the rate
            // panel. Otherwise it only opens options.
            if (OptionsPanel.activeInHierarchy || CreditsPanel.activeInHierarchy)
            {
                OptionsPanel.SetActive(false);
                CreditsPanel.SetActive(false);
                RatePanel.SetActive(false);
            }
            else
            {
                OptionsPanel.SetActive(true);
            }
        }
    }

    public void ShowRatePanel()
    {
        PlayerPrefs.SetInt("rated", 1);
        RatePanel.SetActive(true);
    }


    public void ChangePart(string partName, int part)
    {
        // The part index is saved first because CreatePlayer reads every part back from
        // PlayerPrefs.
        PlayerPrefs.SetInt(partName, part);
        CreatePlayer();


    }

    public void CreatePlayer()
    {
        // The old preview is destroyed and replaced by a new prefab instance under _playerSlot,
        // and _playerChanger then points at the new instance.
        Destroy(_playerChanger.gameObject);
        _playerChanger = Instantiate(_playerViewPrefab, _playerSlot).GetComponent<UnitChanger>();
        _playerChanger.ChangeUnit(PlayerPrefs.GetInt("playerBody"),
            PlayerPrefs.GetInt("playerJaw"),
            PlayerPrefs.GetInt("playerWeapon"),
            PlayerPrefs.GetInt("playerSpecial"));
    }


    public void AddUnlockedPart(GameObject source)
    {

        UnlockPanel.gameObject.SetActive(true);
        UnlockPanel.AddPanel(source);
    }

    public void StartGame()
    {
        SceneManager.LoadScene("LoadingScene");
    }


    public void StartMultiplayer()
    {
        SceneManager.LoadScene("Multiplayer");
    }

    // change energy and hp bars pos and width in panel by stat value
    public void UpdatePlayerStatistics()
    {
        // Passing true lets it find the panel even while it is inactive.
        _statistics.GetComponentInChildren<BodyStatisticsPanel>(true).UpdateBars();
        // default unit stats
        var body = PlayerPrefs.GetInt("playerBody");
        float hp = SourceData.Bodies[body].Hp;
        float energy = SourceData.Bodies[body].Energy;
        // feel vs stats and bonuses from stat menu
        energy *= (float)(PlayerPrefs.GetInt("body" + body.ToString() + "Movement") * 0.1 + 1);
        hp *= (float)(PlayerPrefs.GetInt("body" + body.ToString() + "Health") * 0.1 + 1);
        //change panel bars
        RectTransform barRectE = _energyBar.GetComponent<RectTransform>();
        //resize
        barRectE.sizeDelta = new Vector2(energy * 2, 50);
        //pos
        barRectE.anchoredPosition = new Vector2(-energy * 2 / 2 - 20, -100);

        // Width is twice the value and x is -value - 20. With hp 130 the bar is 260 wide and
        // anchored at x = -150, at y = -40, while the energy bar sits at y = -100.
        RectTransform barRectH = _hpBar.GetComponent<RectTransform>();
        //resize
        barRectH.sizeDelta = new Vector2(hp * 2, 50);
        //pos
        barRectH.anchoredPosition = new Vector2(-hp * 2 / 2 - 20, -40);
    }


    // Name input from Inputfield
    public void ChangeNickname(string name)
    {
        // Saves the nickname that Start loads back, with "Player" used when no name is stored.
        PlayerPrefs.SetString("name", name);
    }
    public void ActiveCredits()
    {
        CreditsPanel.SetActive(true);
    }

    public void BuyNoAds()
    {
        Purchaser.Instance.BuyNoAds();
    }


}
