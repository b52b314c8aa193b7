/*
 * A Frame subclass that adds nothing beyond an empty constructor.
 */
using SmartTask.Properties;
using Xamarin.Forms;

namespace SmartTask.Controls 
{
	public class CustomFrame : Frame 
	{
		public CustomFrame()
		{
		}
	}
}
