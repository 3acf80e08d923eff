namespace CatQuest.Data.Toggle
{
	/// <summary>
	/// Lines of a message shown outside a quest, carried by MessageEvent.SHOW_MESSAGE.
	/// </summary>
	public class MMessageBlock
	{
		public LocalizedString[] lines = new LocalizedString[0];
	}
}
