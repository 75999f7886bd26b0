/*
 * Game-list variant of AbstractWheelShadowList that adds nothing to its base class.
 */
using Unbroken.LaunchBox.Plugins.Data;

namespace Caldafen.Bigbox.Plugins
{
	public class GameWheelShadowList : AbstractWheelShadowList
	{
		public GameWheelShadowList() : base()
		{

		}
	}

}
