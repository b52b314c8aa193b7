using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Common.Core.ViewModel
{
    /// <summary>
    /// Base of all view models: change notification for XAML bindings and the busy flag.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool _isBusy;
        private string _title;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True while the view model runs a long operation; IsNotBusy changes with it.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsNotBusy));
            }
        }

        public bool IsNotBusy
        {
            get { return !_isBusy; }
        }

        public string Title
        {
            get { return _title; }
            set { SetPropertyChanged(ref _title, value); }
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged for the calling property when it changed.
        /// </summary>
        protected bool SetPropertyChanged<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
