using System;
using UnityEngine;

/// <summary>
/// Signs the player in to the platform's game service before cloud saves are used.
/// </summary>
public class GBSocialManager {
	public static readonly GBSocialManager instance = new GBSocialManager();

	/// <summary>
	/// Calls onResult with true once the local user is signed in, at once if already signed in.
	/// </summary>
	public void Authenticate(Action<bool> onResult) {
		if (Social.localUser.authenticated) {
			onResult(true);
		} else {
			Social.localUser.Authenticate(onResult);
		}
	}
}
