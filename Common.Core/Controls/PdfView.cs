using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// Shows the local PDF file whose path is in Uri.
    /// </summary>
    public class PdfView : Xamarin.Forms.View
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(PdfView), default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
