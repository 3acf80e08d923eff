using UnityEngine;

/// <summary>
/// The game's UI canvas: maps world points onto it and creates elements on it.
/// </summary>
public class GUISystem : MonoBehaviour {
	[SerializeField] private Canvas canvas;

	public Canvas Canvas {
		get {
			if (canvas == null) {
				canvas = GetComponentInChildren<Canvas>(true);
			}
			return canvas;
		}
	}

	/// <summary>
	/// Where a world point seen by the world camera lies on the canvas, as a world position for a
	/// RectTransform (a screen point on an overlay canvas).
	/// </summary>
	public Vector3 WorldToCanvasPoint(Vector3 worldPosition) {
		Vector3 screen = Game.instance.worldCamera.WorldToScreenPoint(worldPosition);
		return ScreenToCanvasPoint(screen);
	}

	Vector3 ScreenToCanvasPoint(Vector3 screen) {
		Canvas c = Canvas;
		if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || c.worldCamera == null) {
			return new Vector3(screen.x, screen.y, 0f);
		}
		Vector3 point = c.worldCamera.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f));
		point.z = c.transform.position.z;
		return point;
	}

	/// <summary>
	/// A copy of the prefab on the canvas, placed at the screen point.
	/// </summary>
	public T InstantiateElement<T>(T prefab, Vector3 screenPosition) where T : Component {
		Transform parent = Canvas != null ? Canvas.transform : transform;
		T element = Instantiate(prefab, parent, false);
		element.transform.position = ScreenToCanvasPoint(screenPosition);
		return element;
	}
}
