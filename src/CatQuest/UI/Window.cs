/*
 * Base UI window component with empty, overridable initialize, show and hide hooks.
 */
using UnityEngine;

namespace CatQuest.UI
{
	public class Window : MonoBehaviour
	{
		public Window()
		{
		}

		public virtual void Initialize(Game game)
		{
		}

		public virtual void Hide()
		{
		}

		public virtual void Show()
		{
		}
	}
}
