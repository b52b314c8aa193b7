/*
 * A ViewCell subclass that adds nothing beyond an empty constructor.
 */
using Xamarin.Forms;

namespace SmartTask.Controls
{
	public class NonHighlightViewCell : ViewCell
	{
		public NonHighlightViewCell()
		{
		}
	}
}
