/*
 * Component whose Start and Update hooks are empty, so it does nothing.
 */
using UnityEngine;

public class ShopManager : MonoBehaviour {
	void Start () {
	}
	
	void Update () {
	}
}
