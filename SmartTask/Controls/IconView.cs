/*
 * Draws a circular image button as two nested frames: the outer frame is Size across with
 * BorderThickness padding, and the inner white frame holds the image. Every bindable property
 * change calls update, which recomputes all sizes, corner radii and colours from the current
 * values.
 */
using Xamarin.Forms;

namespace SmartTask.Controls
{
	/// <summary>
	/// A round icon button of the given size; when highlighted it gets a ring of the app colour,
	/// BorderThickness wide.
	/// </summary>
	public class IconView : ContentView
	{
		public static readonly BindableProperty IconSourceProperty =
			BindableProperty.Create(nameof(IconSource), typeof(string), typeof(IconView), null, propertyChanged: onChanged);

		public static readonly BindableProperty SizeProperty =
			BindableProperty.Create(nameof(Size), typeof(double), typeof(IconView), 40d, propertyChanged: onChanged);

		public static readonly BindableProperty BorderThicknessProperty =
			BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(IconView), 0d, propertyChanged: onChanged);

		public static readonly BindableProperty HighlightProperty =
			BindableProperty.Create(nameof(Highlight), typeof(bool), typeof(IconView), false, propertyChanged: onChanged);

		/// <summary>
		/// Ring colour when Highlight is true; otherwise the outer frame is transparent and its
		/// padding shows as empty space.
		/// </summary>
		static readonly Color highlightColor = Color.FromHex("#91C04F");

		readonly Frame _frame;
		readonly Frame _innerFrame;
		readonly Image _image;

		public IconView()
		{
			_image = new Image
			{
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			_innerFrame = new Frame
			{
				HasShadow = false,
				Padding = new Thickness(0),
				BackgroundColor = Color.White,
				Content = _image
			};
			// The outer frame's background shows around the inner one as the ring.
			_frame = new Frame
			{
				HasShadow = false,
				Content = _innerFrame
			};
			Content = _frame;
			// Applies the defaults (Size 40, no ring) once all frames exist.
			update();
		}

		public string IconSource
		{
			get { return (string)GetValue(IconSourceProperty); }
			set { SetValue(IconSourceProperty, value); }
		}

		public double Size
		{
			get { return (double)GetValue(SizeProperty); }
			set { SetValue(SizeProperty, value); }
		}

		public double BorderThickness
		{
			get { return (double)GetValue(BorderThicknessProperty); }
			set { SetValue(BorderThicknessProperty, value); }
		}

		public bool Highlight
		{
			get { return (bool)GetValue(HighlightProperty); }
			set { SetValue(HighlightProperty, value); }
		}

		static void onChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as IconView)?.update();
		}

		void update()
		{
			// Guards against update running before the constructor has built the frames.
			if (_frame == null)
				return;

			_image.Source = IconSource;
			_frame.WidthRequest = Size;
			_frame.HeightRequest = Size;
			// A radius of half the Size makes the outer frame a circle.
			_frame.CornerRadius = (float)(Size / 2);
			_frame.Padding = new Thickness(BorderThickness);
			_frame.BackgroundColor = Highlight ? highlightColor : Color.Transparent;
			// The inner diameter is Size minus the ring on both sides, clamped at 0; e.g. Size 40
			// and BorderThickness 3 give 34, so the radius is 17.
			_innerFrame.CornerRadius = (float)(System.Math.Max(Size - 2 * BorderThickness, 0) / 2);
		}
	}
}
