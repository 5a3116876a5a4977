/*
 * A harvestable resource. CollectCorruption removes up to the collector's amount of _corruption
 * when the caller's difficulty is at least _difficulty, and sets _toDestroy once the resource is
 * emptied. After each take the sprite is set to one of three stages by the remaining share of
 * _fullCorruption.
 */
using UnityEngine;

public class ResourceController : Destructable {

    [HideInInspector]
    public bool _toDestroy;
    public int _difficulty;
    [HideInInspector]
    public int _fullCorruption;
    //Max

    public int _maxCorruption;

    public Sprite _firstStage;
    public Sprite _secondStage;
    public Sprite _thirdStage;

    /// <summary>
    /// Returns the amount actually taken. Example: full 90, current 70, collector 20 leaves 50.
    /// That is at or below 2 * 90 / 3 = 60 but above 30, so the second stage is shown.
    /// </summary>
    public int CollectCorruption(int collector, int difficulty){
        if(difficulty >= _difficulty){
            if(_corruption > collector){
                _corruption -= collector;
            }else{
                _toDestroy = true;
                collector = _corruption;
                _corruption = 0;
            }
            // The effect plays only when moving to a lower stage, not when that stage is already
            // shown.
            if(_corruption <= _fullCorruption/3){
                if(GetComponent<SpriteRenderer>().sprite == _secondStage ||
                    GetComponent<SpriteRenderer>().sprite == _firstStage){
                        CreateEffect(0.5f);
                }
                GetComponent<SpriteRenderer>().sprite = _thirdStage;
            }
            else if(_corruption <= 2*_fullCorruption/3){
                if(GetComponent<SpriteRenderer>().sprite == _firstStage){
                    CreateEffect(0.5f);
                }
                GetComponent<SpriteRenderer>().sprite = _secondStage;
            }else{
                GetComponent<SpriteRenderer>().sprite = _firstStage;
            }
            return collector;
        }else{
            // Too low a difficulty returns a negative value, for example collector 10 at
            // difficulty 1 against 3 gives -20.
            return collector*(difficulty - _difficulty);
        }
    }
}
