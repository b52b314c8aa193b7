// Shared by the stand-ins in this folder (not a package): finds the page on top of the running
// Xamarin.Forms application, on which the stand-ins show their page dialogs (DisplayAlert,
// DisplayActionSheet, DisplayPromptAsync) so that whatever hosts the app answers them.
using System.Linq;
using Xamarin.Forms;

namespace PluginStandIns
{
    internal static class PageOnTop
    {
        /// <summary>
        /// The last modal page of the main page, or the main page, followed down through
        /// navigation, flyout and tabbed pages to the page the user sees.
        /// </summary>
        public static Page Get()
        {
            var page = Application.Current?.MainPage;
            if (page == null)
                return null;

            var modal = page.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
                page = modal;

            while (true)
            {
                if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
                    page = navigationPage.CurrentPage;
                else if (page is FlyoutPage flyoutPage && flyoutPage.Detail != null)
                    page = flyoutPage.IsPresented && flyoutPage.Flyout != null ? flyoutPage.Flyout : flyoutPage.Detail;
                else if (page is TabbedPage tabbedPage && tabbedPage.CurrentPage != null)
                    page = tabbedPage.CurrentPage;
                else
                    return page;
            }
        }
    }
}
