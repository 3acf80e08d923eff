/*
 * Keeps a stack of loaded Unity scenes and moves between them behind a full-screen fade. Push
 * loads a scene additively and hides the roots of the one below it. Pop unloads the top scene and
 * brings back the one beneath it. Change loads the new scene, then unloads every scene on the
 * stack. Each public call stops the running coroutine before starting its own, so only the latest
 * request goes on. Scene types come from a resource XML keyed by filename, with name-prefix
 * guesses for unlisted scenes, and they decide on activation whether the game is paused or
 * resumed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class SceneStackManager : MonoBehaviour {
	[XmlRoot("SceneDefinitions")]
	public class SceneDefinitions {
		[XmlArrayItem("scene")]
		public SceneDefinition[] scenes;
	}
	
	[Serializable]
	public class SceneDefinition {
		/// <summary>
		/// The id attribute is the dictionary key built in Awake and is matched against Unity scene
		/// names in GetSceneInfo.
		/// </summary>
		[XmlAttribute("id")]
		public string filename;
		public LocalizedString name;
		public SceneType type;
		public int level;
	}
	
	/// <summary>
	/// Set at the start of each transition and cleared only inside the fade-in tween's OnComplete.
	/// </summary>
	public bool IsInTransition { get; private set; }
	/// <summary>
	/// Looks up the top of the stack by scene name, so it points at a pushed scene as soon as it is
	/// pushed, before the fade ends; Stack.Peek throws on an empty stack.
	/// </summary>
	public SceneDefinition currentScene { get { return GetSceneInfo(sceneStack.Peek().name); } }

	[SerializeField]
	private SceneTransition effect;
	private Stack<Scene> sceneStack = new Stack<Scene>();
	/// <summary>
	/// Mirrors the tween's mask value so the coroutines can poll it to know when the fade-out has
	/// reached 1.
	/// </summary>
	private float transition;
	Dictionary<string, SceneDefinition> sceneDefinitions = new Dictionary<string, SceneDefinition>();
	public event Action BeforeSceneDeactivate;
	/// <summary>
	/// Handle of the running transition, or of the first SetActive, that every public scene call
	/// stops.
	/// </summary>
	Coroutine coroutine;
	
	void Awake () {
		// Dictionary.Add throws on a duplicate key, so each id in the XML must be unique.
		SceneDefinitions sd = XMLUtils.LoadFromText<SceneDefinitions>(Resources.Load<TextAsset>("Database/Scenes").text);
		foreach (SceneDefinition d in sd.scenes) {
			sceneDefinitions.Add(d.filename, d);
		}
		
		Scene scene = SceneManager.GetActiveScene();
		// The scene open at startup becomes the bottom of the stack.
		sceneStack.Push(scene);
		coroutine = StartCoroutine(SetActive(scene));
		effect.enabled = false;
	}
	
	IEnumerator SetActive (Scene newScene) {
		// SetActiveScene only accepts a loaded scene, so this waits one frame at a time until
		// loading finishes.
		while (!newScene.isLoaded) {
			yield return null;
		}
		SceneManager.SetActiveScene(newScene);
		ActivateScene(newScene);
	}
	
	public SceneDefinition GetSceneInfo (string name) {
		// Scene definition exists in resources; use that
		SceneDefinition def;
		if (sceneDefinitions.TryGetValue(name, out def)) {
			return def;
		}
		
		// Otherwise make some assumptions
		if (name.StartsWith("Subscene")) {
			// Prefix checks run in order, so a name like SubsceneCave1 resolves to Subscene;
			// guessed definitions have no filename or name and level 0.
			return new SceneDefinition {
				type = SceneType.Subscene
			};
		}
		
		if (name.StartsWith("Cave")) {
			return new SceneDefinition {
				type = SceneType.Cave
			};
		}

		if (name.StartsWith("Cutscene")) {
			return new SceneDefinition {
				type = SceneType.Cutscene
			};
		}
		
		if (name.StartsWith("Dungeon")) {
			return new SceneDefinition {
				type = SceneType.Dungeon
			};
		}

		// An unlisted name with no known prefix counts as Overworld, so ActivateScene resumes the
		// game for it.
		return new SceneDefinition {
			type = SceneType.Overworld
		};
	}
	
	public void ChangeScene (string name, Color transitionColor, Action onReady = null, Action<float> onProgress = null) {
		StopCoroutine(coroutine);
		coroutine = StartCoroutine(_ChangeScene(name, onReady, onProgress, transitionColor));
	}
	
	public void PushScene (string name, Color transitionColor, Action onReady = null, Action<float> onProgress = null) {
		StopCoroutine(coroutine);
		coroutine = StartCoroutine(_PushScene(name, onReady, onProgress, transitionColor));
	}
	
	public void PopScene (Color transitionColor, Action onReady = null, Action<float> onProgress = null) {
		StopCoroutine(coroutine);
		coroutine = StartCoroutine(_PopScene(onReady, onProgress, transitionColor));
	}
	
	/// <summary>
	/// These overloads without a colour fade through black.
	/// </summary>
	public void ChangeScene (string name, Action onReady = null, Action<float> onProgress = null) {
		StopCoroutine(coroutine);
		coroutine = StartCoroutine(_ChangeScene(name, onReady, onProgress, Color.black));
	}
	
	public void PushScene (string name, Action onReady = null, Action<float> onProgress = null) {
		StopCoroutine(coroutine);
		coroutine = StartCoroutine(_PushScene(name, onReady, onProgress, Color.black));
	}
	
	public void PopScene (Action onReady = null, Action<float> onProgress = null) {
		StopCoroutine(coroutine);
		coroutine = StartCoroutine(_PopScene(onReady, onProgress, Color.black));
	}
	
	IEnumerator _ChangeScene (string name, Action onReady, Action<float> onProgress, Color transitionColor) {
		IsInTransition = true;
		
		effect.enabled = true;
		effect.maskColor = transitionColor;
		effect.maskValue = transition = 0;
		
		// The tween drives both the mask and the transition field; SetUpdate(true) runs it on
		// unscaled time, so the fade still moves when the time scale is zero.
		DOTween.To((f) => effect.maskValue = transition = f, 0f, 1f, .5f).SetUpdate(true);
		
		// Wait for the transition to complete
		while (transition < 1) {
			yield return null;
		}
		
		// Runs while the screen is fully masked, so any pause it causes is hidden.
		GC.Collect();

		// Deactivate the current scene
		DeactivateScene(sceneStack.Peek());
		
		AsyncOperation ao = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
		// With activation held back, Unity stops progress at 0.9, so onProgress gets values up to
		// 0.9 here and the rest only after activation is allowed.
		ao.allowSceneActivation = false;
		
		while (ao.progress < .9f) {
			if (onProgress != null) {
				onProgress(ao.progress);
			}
			yield return null;
		}
		ao.allowSceneActivation = true;
		while (!ao.isDone) {
			if (onProgress != null) {
				onProgress(ao.progress);
			}
			yield return null;
		}
		
		// Pop & destroy all scenes
		while (sceneStack.Count > 0) {
			// Unloads are started but not awaited, so the new scene is activated while old ones
			// may still be unloading.
			Scene s = sceneStack.Pop();
			SceneManager.UnloadSceneAsync(s);
		}
		
		Scene newScene = SceneManager.GetSceneByName(name);
		
		// Push the new scene
		sceneStack.Push(newScene);
		// Waits for activation, so onReady runs with the new scene active and its roots enabled.
		yield return StartCoroutine(SetActive(newScene));
		
		if (onReady != null) {
			onReady();
		}

		effect.maskValue = transition = 1;
		
		DOTween.To((f) => effect.maskValue = transition = f, 1f, 0f, .5f).SetUpdate(true).OnComplete(() => {
			effect.enabled = false;

			IsInTransition = false;
		});
	}
	
	IEnumerator _PushScene (string name, Action onReady, Action<float> onProgress, Color transitionColor) {
		IsInTransition = true;
		
		effect.enabled = true;
		effect.maskColor = transitionColor;
		effect.maskValue = transition = 0;
		
		DOTween.To((f) => effect.maskValue = transition = f, 0f, 1f, .5f).SetUpdate(true)
			.OnStart(() => {
				// Published when the fade-out tween starts playing.
				Game.gameStream.Publish(new SceneEvent { type = SceneEvent.EventType.TransitionStarted });
			});
		
		// Wait for the transition to complete
		while (transition < 1) {
			yield return null;
		}
		
		GC.Collect();
		
		AsyncOperation ao = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
		ao.allowSceneActivation = false;
		
		while (ao.progress < .9f) {
			if (onProgress != null) {
				onProgress(ao.progress);
			}
			yield return null;
		}
		ao.allowSceneActivation = true;
		while (!ao.isDone) {
			if (onProgress != null) {
				onProgress(ao.progress);
			}
			yield return null;
		}
		
		// Deactivate the old scene
		Scene oldScene = sceneStack.Peek();
		// The old scene is deactivated only after the new one loads; it stays loaded with its
		// roots off so PopScene can enable it again.
		DeactivateScene(oldScene);
		
		Scene newScene = SceneManager.GetSceneByName(name);
		
		// Push the new scene
		sceneStack.Push(newScene);
		yield return StartCoroutine(SetActive(newScene));
		
		// Entered is published after activation and before onReady; _ChangeScene publishes none of
		// these SceneEvents.
		Game.gameStream.Publish(new SceneEvent { type = SceneEvent.EventType.Entered } );
		
		if (onReady != null) {
			onReady();
		}
		
		effect.maskValue = transition = 1;

		DOTween.To((f) => effect.maskValue = transition = f, 1f, 0f, .5f).SetUpdate(true).OnComplete(() => {
			effect.enabled = false;
			
			IsInTransition = false;

			// Published after IsInTransition is cleared, so listeners already see the flag as
			// false.
			Game.gameStream.Publish(new SceneEvent { type = SceneEvent.EventType.TransitionCompleted } );
		});
	}
	
	/// <summary>
	/// Needs at least two scenes on the stack: after the pop, Peek must return the scene below, and
	/// Stack.Peek throws on an empty stack.
	/// </summary>
	IEnumerator _PopScene (Action onReady, Action<float> onProgress, Color transitionColor) {
		IsInTransition = true;
		
		effect.enabled = true;
		effect.maskColor = transitionColor;
		effect.maskValue = transition = 0;

		DOTween.To((f) => effect.maskValue = transition = f, 0f, 1f, .5f).SetUpdate(true)
			.OnStart(() => {
				Game.gameStream.Publish(new SceneEvent { type = SceneEvent.EventType.TransitionStarted });
			});
		
		// Wait for the transition to complete
		while (transition < 1) {
			yield return null;
		}
		
		Scene oldScene = sceneStack.Pop();
		Scene newScene = sceneStack.Peek();
		
		// Deactivate, destroy and pop the current scene
		DeactivateScene(oldScene);
		// The unload is started but not awaited before the lower scene is reactivated.
		SceneManager.UnloadSceneAsync(oldScene);

		// The revealed scene's roots were disabled when something was pushed over it;
		// ActivateScene enables them again.
		yield return StartCoroutine(SetActive(newScene));
		
		Game.gameStream.Publish(new SceneEvent { type = SceneEvent.EventType.Exited });
		
		if (onReady != null) {
			onReady();
		}
		
		effect.maskValue = transition = 1;

		DOTween.To((f) => effect.maskValue = transition = f, 1f, 0f, .5f).SetUpdate(true).OnComplete(() => {
			effect.enabled = false;
			
			IsInTransition = false;
			
			Game.gameStream.Publish(new SceneEvent { type = SceneEvent.EventType.TransitionCompleted });
		});
	}
	
	/// <summary>
	/// Subscribers run while the scene's roots are still active.
	/// </summary>
	void DeactivateScene (Scene scene) {
		if (BeforeSceneDeactivate != null) {
			BeforeSceneDeactivate();
		}

		// Only root objects are toggled; their children follow them and keep their own active
		// flags.
		GameObject[] gameObjects = scene.GetRootGameObjects();
		foreach (GameObject go in gameObjects) {
			go.SetActive(false);
		}
		Game.gameStream.Publish(new SystemEvent { type = SystemEvent.EventType.SCENE_DEACTIVATED });
	}
	
	void ActivateScene (Scene scene) {
		SceneDefinition def = GetSceneInfo(scene.name);
		SceneType type = def.type;
		switch (type) {
		// Non-gameplay scene types pause the game; their roots, disabled when a scene was pushed
		// over them, are enabled again.
		case SceneType.Loader:
		case SceneType.Menu:
		case SceneType.Cutscene:
			Game.instance.Deactivate();
			foreach (GameObject root in scene.GetRootGameObjects()) {
				root.SetActive(true);
			}
			break;
		default:
			// Always reactivate game
			Game.instance.Activate();
			
			GameObject[] gameObjects = scene.GetRootGameObjects();
			foreach (GameObject go in gameObjects) {
				go.SetActive(true);
			}
			// Needs an active object tagged SceneSettings that has a SceneInfo;
			// FindGameObjectWithTag returns only active objects, and other scenes' roots are
			// disabled by now.
			Game.gameStream.Publish(new SystemEvent { type = SystemEvent.EventType.SCENE_ACTIVATED, info = GameObject.FindGameObjectWithTag("SceneSettings").GetComponent<SceneInfo>() });
			break;
		}
	}
}
