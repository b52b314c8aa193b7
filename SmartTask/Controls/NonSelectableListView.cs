/*
 * A ListView subclass that adds nothing beyond an empty constructor.
 */
using Xamarin.Forms;

namespace SmartTask.Controls
{
	public class NonSelectableListView : ListView
	{
		public NonSelectableListView()
		{
		}
	}
}
