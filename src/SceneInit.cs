/*
 * Component whose Awake hook is empty, so adding it has no effect.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneInit : MonoBehaviour {
	void Awake () {

	}
}
