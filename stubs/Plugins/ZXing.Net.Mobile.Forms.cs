// Stand-in for the ZXing.Net.Mobile.Forms package (not served by NuGet here): only the members
// the project calls. The camera is a device: when the scanner page appears it asks the user for
// the scanned text through DisplayPromptAsync and raises OnScanResult with a ZXing.Net Result;
// a cancel pops the page, as leaving the scanner does.
using System.Linq;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public string DefaultOverlayTopText { get; set; }

        public string DefaultOverlayBottomText { get; set; }

        /// <summary>
        /// True while the page waits for a code; the result handler sets it false.
        /// </summary>
        public bool IsScanning { get; set; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;

            var overlay = string.Join("\n", new[] { DefaultOverlayTopText, DefaultOverlayBottomText }.Where(t => !string.IsNullOrEmpty(t)));
            var text = await DisplayPromptAsync(Title ?? "Scan", overlay);
            if (!IsScanning)
                return;

            if (string.IsNullOrEmpty(text))
            {
                IsScanning = false;
                var appNavigation = Application.Current.MainPage.Navigation;
                if (appNavigation.ModalStack.LastOrDefault() == this)
                    await appNavigation.PopModalAsync();
                else
                    await Navigation.PopAsync();
                return;
            }

            OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.QR_CODE));
        }
    }
}
