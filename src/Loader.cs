/*
 * Drives an asynchronous load of the Game scene while LoadingScene is active. The first call
 * starts the load with activation held back. Later calls release it once progress reaches 0.8, and
 * each call mirrors progress on the slider.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Loader : MonoBehaviour
{
    bool _loading;
    AsyncOperation nextScene;
    public Slider loadingBar;
    // Start is called before the first frame update
    void Start()
    {
        PlayerController.ChangeTime(true);
        _loading = false;
    }

    void FixedUpdate()
    {
        if(SceneManager.GetActiveScene().name == "LoadingScene"){
            LoadGame();
        }
    }

    public void LoadGame()
    {
        if (!_loading)
        { 
            _loading = true;
            nextScene = SceneManager.LoadSceneAsync("Game");
            // Held activation stops progress short of 1, so the 0.8 check below is what lets the
            // scene switch.
            nextScene.allowSceneActivation = false;
        }
        else if(nextScene.progress >= 0.8)
        {
            nextScene.allowSceneActivation = true;
        }
        loadingBar.value = nextScene.progress;
    }

    public void LoadCollector(){
        SceneManager.LoadScene("Collector");
    }
}
