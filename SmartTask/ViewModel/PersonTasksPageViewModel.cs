/*
 * Task list view model with IsMy set, an icon that falls back to the silhouette image, and a
 * previous_black or menu icon chosen by the HasSubordinates setting.
 */
using Common.Core.Helpers;
using Common.Core.ViewModel;
using SmartTask.Helpers;

namespace SmartTask.ViewModel
{
    public class PersonTasksPageViewModel : TasksViewModel
    {
        string _iconUrl;

        public string IconUrl
        {
            get { return string.IsNullOrEmpty(_iconUrl) ? "siluet.png" : _iconUrl; }
            set { SetPropertyChanged(ref _iconUrl, value); }
        }

        public string MenuIcon => SmartTask.Helpers.Settings.HasSubordinates ? "previous_black.png" : "menu.png";

        public PersonTasksPageViewModel()
        {
            IsMy = true;
        }
    }
}
