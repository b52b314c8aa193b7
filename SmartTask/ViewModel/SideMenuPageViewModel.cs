/*
 * Backs the side menu: the signed-in user's name, photo and current service title, the task folder
 * list, and a list of other configured services to switch to. Folders appear in stages, each
 * replacing the list: first from settings, then from the local database cache, then from the
 * server when a reload is needed. The user contact is likewise shown from the local database first
 * and then refreshed through the contacts repository. Bool properties drive icons and grid row
 * lengths, and IsLoggingEnabled writes through to the shared settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Helpers;
using Common.Core.Model;
using Common.Core.Tools;
using Common.Core.ViewModel;
using SmartTask.Tools;
using System;
using SmartTask.Helpers;
using SmartTask.Model;
using SmartTask.Repository;
using Xamarin.Forms;

namespace SmartTask.ViewModel
{
    public class SideMenuPageViewModel : BaseViewModel
    {
        private string _iconUrl;
        private string _userName = Common.Core.Helpers.Settings.UserName;
        private ObservableCollectionFast<FolderViewModel> _folders;
        private ObservableCollectionFast<ServiceViewModel> _services;
        private string _servicesName;
        private string _commonIcon = "arrow_down_white.png";
        private bool _isCommon;
        private GridLength _foldersLength;
        private GridLength _commonLength;
        private GridLength _checkUpdateLength;
        private bool _isLoggingEnabled;
        private string _loggingEnabledImage;

        public SideMenuPageViewModel()
        {
            // These go through the setters so the dependent icons and lengths get their values.
            // Setting IsLoggingEnabled also writes true into the shared settings whenever a menu
            // model is created.
            IsCommon = false;
            IsLoggingEnabled = true;
            // The update row takes its natural height only when UpdateHelper reports an update is
            // possible; otherwise it collapses to zero.
            CheckUpdateLength = UpdateHelper.CanUpdate()
                ? new GridLength(1, GridUnitType.Auto)
                : new GridLength(0, GridUnitType.Absolute);
            Folders = new ObservableCollectionFast<FolderViewModel>();
            RefreshServices();
        }

        public string IconUrl
        {
            get { return _iconUrl; }
            set { SetPropertyChanged(ref _iconUrl, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetPropertyChanged(ref _userName, value); }
        }

        public ObservableCollectionFast<FolderViewModel> Folders
        {
            get { return _folders; }
            set { SetPropertyChanged(ref _folders, value); }
        }

        public ObservableCollectionFast<ServiceViewModel> Services
        {
            get { return _services; }
            set { SetPropertyChanged(ref _services, value); }
        }

        public string ServicesName
        {
            get { return _servicesName; }
            set { SetPropertyChanged(ref _servicesName, value); }
        }

        public bool IsCommon
        {
            get { return _isCommon; }
            // Switches between the folders area and the common area. Exactly one of the two rows
            // gets the star height and the other collapses to 0, and the arrow points up while the
            // common area is open.
            set
            {
                SetPropertyChanged(ref _isCommon, value);
                CommonIcon = IsCommon ? "arrow_up_white.png" : "arrow_down_white.png";
                CommonLength = IsCommon ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
                FoldersLength = !IsCommon ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
            }
        }

        public string CommonIcon
        {
            get { return _commonIcon; }
            set { SetPropertyChanged(ref _commonIcon, value); }
        }

        public GridLength FoldersLength
        {
            get { return _foldersLength; }
            set { SetPropertyChanged(ref _foldersLength, value); }
        }

        public GridLength CommonLength
        {
            get { return _commonLength; }
            set { SetPropertyChanged(ref _commonLength, value); }
        }

        public GridLength CheckUpdateLength
        {
            get { return _checkUpdateLength; }
            set { SetPropertyChanged(ref _checkUpdateLength, value); }
        }

        public bool IsLoggingEnabled
        {
            get { return _isLoggingEnabled; }
            set
            {
                // The shared settings are updated on every set, including when the value is
                // unchanged.
                SetPropertyChanged(ref _isLoggingEnabled, value);
                Common.Core.Helpers.Settings.IsLoggingEnabled = IsLoggingEnabled;
                LoggingEnabledImage = IsLoggingEnabled ? "switch_enable_clean.png" : "switch_disable.png";
            }
        }

        public string LoggingEnabledImage
        {
            get { return _loggingEnabledImage; }
            set { SetPropertyChanged(ref _loggingEnabledImage, value); }
        }

        /// <summary>
        /// This is async void, so callers cannot await it or observe its errors. The cached
        /// contact, when a user id exists, is shown first. Then one contact is sent for refresh:
        /// the cached one with reset false, or a contact built from the login with reset true when
        /// nothing was cached.
        /// </summary>
        public async void UpdateAuthenticatedContact()
        {
            Contact userContact = null;
            if (!string.IsNullOrEmpty(Common.Core.Helpers.Settings.UserId))
            {
                userContact = await LocalDatabase.Instance.GetContactAsync(Common.Core.Helpers.Settings.UserId);
                setContact(userContact);
                await Task.Delay(1000);//небольшая задержка, чтобы не стоять в списке на обновлении
            }
            var reset = userContact == null;
            var users = new List<Contact> { userContact ?? new Contact(Common.Core.Helpers.Settings.UserLogin) };
            var updatedUsers = await Common.Core.Repository.ContactsRepository.UpdateContacts(users, reset, true);
            // A null or empty result leaves the cached display as it is.
            if (updatedUsers == null || updatedUsers.Count <= 0)
            {
                return;
            }
            // Only the first returned contact is used, since exactly one was sent.
            var updatedUser = updatedUsers[0];
            await LocalDatabase.Instance.UpdateOrSaveContactAsync(updatedUser);
            setContact(updatedUser);
        }

        /// <summary>
        /// This is async void as well, so the callers above continue before the photo path and
        /// database steps finish. A null contact changes nothing.
        /// </summary>
        private async void setContact(Contact contact)
        {
            if (contact == null)
            {
                return;
            }
            UserName = contact.Name;
            // A contact without a photo name shows the silhouette image instead.
            IconUrl = string.IsNullOrEmpty(contact.PhotoName)
                    ? "siluet.png"
                    : await ContactHelper.GetPhotoPath(contact);
            // The contact is saved only when no record exists yet for the current user id, so an
            // existing record is not overwritten here.
            if (await LocalDatabase.Instance.GetContactAsync(Common.Core.Helpers.Settings.UserId) == null)
            {
                await LocalDatabase.Instance.UpdateOrSaveContactAsync(contact);
            }

            // The title is shown only when a configured entry's full web service URL equals the
            // current URL. Otherwise ServicesName keeps its previous value.
            var curUrl = Common.Core.Helpers.Settings.Urls.FirstOrDefault(url => url.FullWebServiceUrl == Common.Core.Helpers.Settings.Url);
            if (curUrl == null)
            {
                return;
            }
            ServicesName = string.Format("({0})", curUrl.Title);
        }

        /// <summary>
        /// Chooses the members: an empty userId takes the saved members (or just the current user
        /// when none are saved), while a given userId takes only that user.
        /// </summary>
        public async Task ReloadFolders(bool isMyFilter, string userId, bool needReload)
        {
            resetFolders(SmartTask.Helpers.Settings.Folders);

            List<Member> members = new List<Member>();
            if (string.IsNullOrEmpty(userId))
            {
                members = new List<Member>(SmartTask.Helpers.Settings.Members);
                if (members.Count == 0)
                {
                    members.Add(new Member { UserId = Common.Core.Helpers.Settings.UserId });
                }
            }
            else
            {
                members.Add(new Member { UserId = userId });
            }

            string currUserId;
            Model.TaskFilter filter;
            // The cache key depends on the member count. Several members use the current user with
            // filter All; one member uses that member with Doers when isMyFilter is true and
            // Observers otherwise. Example: two saved members and isMyFilter false give the key
            // (current user, All).
            if (members.Count > 1)
            {
                currUserId = Common.Core.Helpers.Settings.UserId;
                filter = Model.TaskFilter.All;
            }
            else
            {
                currUserId = members[0].UserId;
                filter = isMyFilter ? Model.TaskFilter.Doers : Model.TaskFilter.Observers;
            }

            var cachedFolders = await LocalDatabase.Instance.GetFoldersAsync(currUserId, filter);
            // A cache miss forces a server load even when the caller passed needReload false.
            if (cachedFolders == null)
            {
                needReload = true;
            }
            else
            {
                resetFolders(cachedFolders);
            }
            
            if (needReload)
	        {
                // The server result is stored under the same cache key and in settings, so the
                // next call's first resetFolders already shows it.
                var folders = await FolderRepository.GetFolders(members, isMyFilter);
                await LocalDatabase.Instance.UpdateOrSaveFoldersAsync(currUserId, filter, folders);
                SmartTask.Helpers.Settings.Folders = folders;
                resetFolders(folders);
            }
		}

        /// <summary>
        /// A null list becomes empty and so clears the display. Reset refills the existing Folders
        /// collection rather than assigning a new one, so the Folders property raises no change
        /// here.
        /// </summary>
        private void resetFolders(IEnumerable<Folder> folders)
        {
            var foldersViewModel = new List<FolderViewModel>();
            var folderList = folders ?? new List<Folder>();
            foreach (var folder in folderList)
            {
                foldersViewModel.Add(new FolderViewModel(folder, ""));
            }
            Folders.Reset(foldersViewModel);
        }

        /// <summary>
        /// Rebuilds the collection of switchable services from the configured URLs and leaves out
        /// the current one.
        /// </summary>
        public void RefreshServices()
        {
            Services = new ObservableCollectionFast<ServiceViewModel>();
            foreach (var url in Common.Core.Helpers.Settings.Urls)
            {
                // An entry counts as current when its full URL, or its plain URL if the full one
                // is null, equals the current URL.
                if ((url.FullWebServiceUrl ?? url.WebServiceUrl) == Common.Core.Helpers.Settings.Url)
                {
                    continue;
                }
                // A missing full URL is filled in from the plain URL on the entry before it is
                // used for the account lookup and the view model.
                if (url.FullWebServiceUrl == null)
                {
                    url.FullWebServiceUrl = url.WebServiceUrl;
                }
                var acc = Common.Core.Helpers.Settings.Utility.FindAccountForService(url.FullWebServiceUrl);
                // Services without a saved account show an empty login.
                var login = acc != null ? acc.Login : string.Empty;
                Services.Add(new ServiceViewModel(login, url.Title, url.FullWebServiceUrl));
            }
        }
    }
}
