// Stand-in for the Rg.Plugins.Popup package (not served by NuGet here): only the members the
// project calls. A PopupPage is an ordinary content page shown through the modal navigation of
// Application.Current.MainPage.
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        // A text screen has no background around the popup to tap; the back button closes it.
#pragma warning disable CS0067
        public event EventHandler BackgroundClicked;
#pragma warning restore CS0067
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new ModalPopupNavigation();
    }

    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }

    internal class ModalPopupNavigation : IPopupNavigation
    {
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.Navigation.PushModalAsync(page, animate));
        }

        /// <summary>
        /// Pops the modal page on top when it is a popup; other modal pages are left alone.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                var navigation = Application.Current.MainPage.Navigation;
                return navigation.ModalStack.LastOrDefault() is PopupPage
                    ? navigation.PopModalAsync(animate)
                    : Task.CompletedTask;
            });
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }
    }
}
