/*
 * Code-behind for a menu cell that derives from NonHighlightViewCell and loads its layout from
 * XAML.
 */
using Xamarin.Forms;

namespace SmartTask.View.Cell
{
	public partial class MenuItemCell : Controls.NonHighlightViewCell
	{
		public MenuItemCell()
		{
			InitializeComponent();
		}
	}
}
