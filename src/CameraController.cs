/*
 * Follows the object tagged Player with smoothed movement. Each step it widens the orthographic
 * size in proportion to how far the camera moved, and drags two background layers after it with
 * different lag. On Awake it copies the area list from DataScript, passing a multiplier of 0.5 in
 * the Multiplayer scene and 1 otherwise. Each step it compares the camera's distance from the
 * origin with the area distances to move the static _area index up or down by one. On each change
 * a coroutine fades the background sprite to the new area's color. While the bgChanging flag is
 * set, area checks pause, so only one fade runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class CameraController : MonoBehaviour {

    GameObject _player;
    Vector2 _smoothVelocity;
    Vector2 _backgroundSmoothVelocity;
    Vector2 _secondBackgroundSmoothVelocity;
    Camera _camera;
    public float _cameraSize;

    public GameObject _background;
    public GameObject _secondBackground;
    public static int _area;
    public DataScript _data;

    bool bgChanging;

    /// <summary>
    /// Static, but emptied and rebuilt from _data on every Awake.
    /// </summary>
    public static List<AreaType> areas;

    void Awake () {
        areas = new List<AreaType>();
        _smoothVelocity = new Vector2(0,0);
        _backgroundSmoothVelocity = new Vector2(0,0);
        _secondBackgroundSmoothVelocity = new Vector2(0,0);
        _camera = GetComponent<Camera>();
        _cameraSize = _camera.orthographicSize;
        float cameraMult = 1;
        if(SceneManager.GetActiveScene().name == "Multiplayer")
        {
            cameraMult = 0.5f;
        }
        foreach(AreaType area in _data.areas){
            areas.Add(area.Copy(cameraMult));
        }
    }
    
    void FixedUpdate () {
        if(_player != null){
            // Within 20 units the camera eases toward the player. Any larger gap makes the camera
            // and both backgrounds jump straight to the player instead of being smoothed across.
            if((_player.transform.position - transform.position).magnitude < 20){
                // SmoothDamp uses a 0.3 s smooth time and a top speed of 100. Because the result
                // is a Vector2, assigning it to the position below sets z to 0.
                Vector2 newPosition = Vector2.SmoothDamp(transform.position,_player.transform.position,ref _smoothVelocity, 0.3f,100,Time.deltaTime);
                if(Time.timeScale == 1){
                    // The zoom grows with this step's travel: base size 10 and a 0.2 unit step
                    // give 10 + 10 * 0.2 * 1.5 = 13. The size is only updated at a time scale of
                    // 1, so under pause or slow motion it stays as it was.
                    _camera.orthographicSize = _cameraSize + _cameraSize*new Vector2(transform.position.x - newPosition.x, transform.position.y - newPosition.y).magnitude * 1.5f;
                }
                transform.position = newPosition;
            }else{
                Transform bgTransform = _background.transform;
                Vector3 playerPosition = _player.transform.position;
                transform.position = playerPosition;
                _secondBackground.transform.position = playerPosition;
                bgTransform.position = playerPosition;
            }
        }else{
            // Searched again every fixed step until a Player-tagged object exists.
            _player = GameObject.FindGameObjectWithTag("Player");
        }
        //change background color
        if(!bgChanging){
            bool areaChanged = false;
            // Moving outward: passing the current area's distance enters the next area, with at
            // most one step per fixed update.
            if(_area < areas.Count-1){
                if(transform.position.magnitude > areas[_area].distance){
                    _area++;
                    StartCoroutine(ChangeBackgroundColor(areas[_area].color));
                    areaChanged = true;
                }
            }
            // areaChanged blocks stepping back in the same tick. Moving inward uses the previous
            // area's distance. With distances 50 and 100, area 1 is entered above 50 and left
            // again below 50.
            if(!areaChanged && _area > 0){
                if(transform.position.magnitude < areas[_area - 1].distance){
                    _area--;
                    StartCoroutine(ChangeBackgroundColor(areas[_area].color));
                }
            }
        }
        MoveBackground();
    }

    void MoveBackground(){
        // The far layer uses a 0.35 s smooth time and the near one 0.2 s, so the two layers trail
        // the camera by different amounts.
        Vector2 newPosition = Vector2.SmoothDamp(_background.transform.position,transform.position,ref _backgroundSmoothVelocity, 0.2f,100,Time.deltaTime);
        _background.transform.position = newPosition;
        newPosition = Vector2.SmoothDamp(_secondBackground.transform.position,transform.position,ref _secondBackgroundSmoothVelocity, 0.35f,100,Time.deltaTime);
        _secondBackground.transform.position = newPosition;
    }

    /// <summary>
    /// Each frame closes 1/40 of the remaining RGB gap, for 150 frames, so about (39/40)^150 ≈ 2%
    /// of the gap is left. The color then snaps to the target, alpha included. Only the first
    /// background's sprite is tinted.
    /// </summary>
    IEnumerator ChangeBackgroundColor(Color toChange){
        bgChanging = true;
        float r = toChange.r;
        float g = toChange.g;
        float b = toChange.b;
        SpriteRenderer currentRender = _background.GetComponent<SpriteRenderer>();
        Color nextColor = currentRender.color;

        for (int i = 0; i < 150; i++)
        {
            nextColor.r += (r - nextColor.r)/40;
            nextColor.g += (g - nextColor.g)/40;
            nextColor.b += (b - nextColor.b)/40;

            currentRender.color = nextColor;
            yield return null;
        }
        currentRender.color = toChange;
        bgChanging = false;
    }
}
