using UnityEngine;

/// <summary>
/// Anything that fights: enemies and the player.
/// </summary>
public interface ICombatEntity
{
	Collider2D GetHitbox();
	Vector3 GetPosition();
}
