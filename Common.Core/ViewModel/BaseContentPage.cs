using Common.Core.Interfaces;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
    /// <summary>
    /// A page bound to its view model: BindingContext is ViewModel. OnLoaded runs once, when the
    /// page first appears (so after the derived constructor has finished), and
    /// OnOrientationChanged runs when a size change turns the page.
    /// </summary>
    public class BaseContentPage<TViewModel> : ContentPage
        where TViewModel : BaseViewModel, new()
    {
        private bool _isLoaded;
        private DeviceOrientation? _orientation;

        /// <summary>
        /// Creates the page with a new view model.
        /// </summary>
        public BaseContentPage() : this(new TViewModel())
        {
        }

        public BaseContentPage(TViewModel viewModel)
        {
            ViewModel = viewModel;
            BindingContext = viewModel;
        }

        public TViewModel ViewModel { get; }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_isLoaded)
                return;

            _isLoaded = true;
            OnLoaded();
        }

        /// <summary>
        /// Runs once, on the first appearance of the page.
        /// </summary>
        protected virtual void OnLoaded()
        {
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The first real size sets the orientation too; sizes before layout (-1) are skipped.
            if (width <= 0 || height <= 0)
                return;

            var orientation = width > height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
            if (orientation == _orientation)
                return;

            _orientation = orientation;
            OnOrientationChanged(orientation);
        }

        protected virtual void OnOrientationChanged(DeviceOrientation orientation)
        {
        }
    }
}
