using DG.Tweening;
using UnityEngine;

/// <summary>
/// A pooled pickup (xp orb or gold coin) lying in the world grid. isActive is the pool's "in use"
/// flag: Show sets it and Reset clears it. Its animator only runs while its grid cell is active.
/// </summary>
public class Collectible : MonoBehaviour, IWorldGridCellElement
{
	public enum Type
	{
		EXP,
		GOLD,
		INVISIBLE_GOLD,
	}

	public Type type;
	public int value;
	public Animator animator;

	public CollectibleSpawner spawner;

	public bool isActive { get; private set; }
	public Transform cachedTransform { get; private set; }
	public Collider2D cachedCollider { get; private set; }
	public SpriteRenderer[] cachedRenderers { get; private set; }

	public WorldGridCell cell { get; set; }

	void Awake()
	{
		cachedTransform = transform;
		cachedCollider = GetComponent<Collider2D>();
		cachedCollider.isTrigger = true;
		cachedRenderers = GetComponentsInChildren<SpriteRenderer>(true);
	}

	public void Show()
	{
		isActive = true;
		animator.enabled = true;
		cachedCollider.enabled = true;
	}

	/// <summary>
	/// Frees the collectible for the pool: stops its tweens and animation and takes it out of the
	/// grid.
	/// </summary>
	public void Reset()
	{
		isActive = false;
		cachedTransform.DOKill();
		animator.enabled = false;
		cachedCollider.enabled = false;
		spawner = null;

		if (cell != null)
		{
			cell.RemoveElement(this);
		}
	}

	public Vector3 GetPosition()
	{
		return cachedTransform.position;
	}

	public void OnGridCellBecameActive()
	{
		animator.enabled = isActive;
	}

	public void OnGridCellBecameInactive()
	{
		animator.enabled = false;
	}

	public void OnGridCellReset()
	{
	}
}
