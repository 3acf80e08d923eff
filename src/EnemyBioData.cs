/// <summary>
/// An enemy's level, the only field of its bio data.
/// </summary>
public class EnemyBioData
{
	public int level;
}
