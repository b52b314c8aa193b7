/*
 * A list cell that loads its XAML layout and exposes a UrlChecked event, whose arguments carry a
 * WebServiceURLViewModel supplied through the constructor or the property.
 */
using System;

using Xamarin.Forms;
using Common.Core.ViewModel.UrlSettingsViewModel;

namespace SmartTask.View.Cell
{
    public partial class UrlViewCell : ViewCell
    {
        public event EventHandler<UrlCheckedEventArgs> UrlChecked;

        public UrlViewCell()
        {
            InitializeComponent();
        }
    }

    public class UrlCheckedEventArgs: EventArgs
    {
        public WebServiceURLViewModel UrlViewModel { get; set; }

        /// <summary>
        /// Leaves UrlViewModel null until it is assigned.
        /// </summary>
        public UrlCheckedEventArgs() { }

        public UrlCheckedEventArgs(WebServiceURLViewModel urlViewModel)
        {
            this.UrlViewModel = urlViewModel;
        }
    }
}
