using UnityEngine;

/// <summary>
/// The game's UI canvas (an overlay: canvas points are screen points), on this object: maps world
/// points onto it and creates elements on it.
/// </summary>
public class GUISystem : MonoBehaviour {
	/// <summary>
	/// Where a world point seen by the world camera lies on the canvas.
	/// </summary>
	public Vector3 WorldToCanvasPoint(Vector3 worldPosition) {
		Vector3 screen = Game.instance.worldCamera.WorldToScreenPoint(worldPosition);
		return new Vector3(screen.x, screen.y, 0f);
	}

	/// <summary>
	/// A copy of the prefab on the canvas, placed at the screen point.
	/// </summary>
	public T InstantiateElement<T>(T prefab, Vector3 screenPosition) where T : Component {
		T element = Instantiate(prefab, transform, false);
		element.transform.position = new Vector3(screenPosition.x, screenPosition.y, 0f);
		return element;
	}
}
