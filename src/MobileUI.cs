/*
 * When started, hides both assigned buttons.
 */
using UnityEngine;

public class MobileUI : MonoBehaviour {

	public GameObject _firstButton;
	public GameObject _secondButton;

	// Use this for initialization
	void Start () {
		_firstButton.SetActive(false);
		_secondButton.SetActive(false);
	}
}
