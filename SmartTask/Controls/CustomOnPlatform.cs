/*
 * Adds a Windows value that the implicit conversion returns on UWP; other platforms fall back to
 * the base OnPlatform conversion.
 */
using Xamarin.Forms;

namespace SmartTask.Controls
{
	public class CustomOnPlatform<T> : OnPlatform<T>
	{
		public T Windows { get; set; }

		public static implicit operator T(CustomOnPlatform<T> onPlatform) {
			if (Device.RuntimePlatform == Device.UWP) {
				return onPlatform.Windows;
			}

			return (T)(OnPlatform<T>)onPlatform;
		}
	}
}
