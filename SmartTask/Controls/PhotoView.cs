/*
 * Shows a square image Size wide. Its source falls back to Placeholder when PhotoSource is null or
 * empty, and its opacity drops to half when Highlight is false. Each property change reruns
 * update, which reapplies all of these.
 */
using Xamarin.Forms;

namespace SmartTask.Controls
{
	/// <summary>
	/// A person's photo of the given size; the placeholder is shown while there is no photo, and a
	/// view that is not highlighted is shown faded.
	/// </summary>
	public class PhotoView : ContentView
	{
		public static readonly BindableProperty PhotoSourceProperty =
			BindableProperty.Create(nameof(PhotoSource), typeof(string), typeof(PhotoView), null, propertyChanged: onChanged);

		public static readonly BindableProperty PlaceholderProperty =
			BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PhotoView), null, propertyChanged: onChanged);

		public static readonly BindableProperty SizeProperty =
			BindableProperty.Create(nameof(Size), typeof(double), typeof(PhotoView), 36d, propertyChanged: onChanged);

		/// <summary>
		/// Defaults to true, so a photo is shown at full opacity until Highlight is set to false.
		/// </summary>
		public static readonly BindableProperty HighlightProperty =
			BindableProperty.Create(nameof(Highlight), typeof(bool), typeof(PhotoView), true, propertyChanged: onChanged);

		readonly Image _image;

		public PhotoView()
		{
			// AspectFill crops the photo to fill the square instead of leaving empty bars.
			_image = new Image
			{
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			Content = _image;
			// Applies the default Size of 36 and full opacity before any property is set.
			update();
		}

		/// <summary>
		/// The path of the photo file.
		/// </summary>
		public string PhotoSource
		{
			get { return (string)GetValue(PhotoSourceProperty); }
			set { SetValue(PhotoSourceProperty, value); }
		}

		public string Placeholder
		{
			get { return (string)GetValue(PlaceholderProperty); }
			set { SetValue(PlaceholderProperty, value); }
		}

		public double Size
		{
			get { return (double)GetValue(SizeProperty); }
			set { SetValue(SizeProperty, value); }
		}

		public bool Highlight
		{
			get { return (bool)GetValue(HighlightProperty); }
			set { SetValue(HighlightProperty, value); }
		}

		static void onChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as PhotoView)?.update();
		}

		void update()
		{
			// Skips calls made before the constructor has created the image.
			if (_image == null)
				return;

			// An empty string counts as no photo, so the placeholder is shown instead.
			_image.Source = string.IsNullOrEmpty(PhotoSource) ? Placeholder : PhotoSource;
			_image.WidthRequest = Size;
			_image.HeightRequest = Size;
			// Not highlighted gives 0.5 opacity; highlighted gives full opacity.
			_image.Opacity = Highlight ? 1 : 0.5;
		}
	}
}
