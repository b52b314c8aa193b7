using System;
using Common.Core.ViewModel;

namespace Common.Core.Helpers
{
    /// <summary>
    /// Marks the view model busy for the lifetime of a using block.
    /// </summary>
    public class Busy : IDisposable
    {
        private readonly BaseViewModel _viewModel;

        public Busy(BaseViewModel viewModel)
        {
            _viewModel = viewModel;
            _viewModel.IsBusy = true;
        }

        public void Dispose()
        {
            _viewModel.IsBusy = false;
        }
    }
}
