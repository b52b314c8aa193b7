/*
 * Static entry point for signing and verification that hands the cryptography to a platform
 * ISignatureRepository resolved through the Xamarin.Forms DependencyService. Sign picks a stored
 * software key or the configured hardware key from EUSettings, asks for a password through
 * PasswordPopupPage when needed, and calls the private sign helper. That helper first copies the
 * bundled CA certificates into the repository's storage directory, then runs the repository call
 * on a worker thread. Failures come back as SignatureResult values with localized messages.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.EUSign.Helpers;
using Common.EUSign.Interfaces;
using Common.EUSign.Model;
using Common.EUSign.Properties;
using Common.EUSign.View;
using Newtonsoft.Json;
using PCLStorage;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Common.EUSign
{
    public class SignatureManager
    {
        /// <summary>
        /// Resolved once in the static constructor, so a platform implementation must be registered
        /// before this class is first used.
        /// </summary>
        private static readonly ISignatureRepository _repository;

        /// <summary>
        /// Embedded resource names are the default namespace plus folder path joined by dots, so
        /// these prefixes select the bundled centers list and certificate files.
        /// </summary>
        private const string _centersFolderId = "Common.EUSign.Assets.eds_centers";
        private const string _certificatesFolderId = "Common.EUSign.Assets.eds_certificates";

        private static bool _isUsbInited = false;

        /// <summary>
        /// Relays the repository's HardwareKeyPlugged event with the repository as sender; it is
        /// wired up only once, on the first InitUsb call.
        /// </summary>
        public static event EventHandler<EventArgs> HardwareKeysChanged;

        static SignatureManager()
        {
            _repository = DependencyService.Get<ISignatureRepository>();
        }

        public static void InitUsb()
        {
            if (_isUsbInited)
                return;
            _isUsbInited = true;
            _repository.InitUsb();
            _repository.HardwareKeyPlugged += (sender, args) => { HardwareKeysChanged?.Invoke(sender, new EventArgs()); };
        }

        public static async Task<List<HardwareKey>> GetHardwareKeys()
        {
            // The synchronous repository call runs on a thread-pool thread so the calling UI
            // thread is not held.
            return await Task.Run(() => _repository.GetHardwareKeys());
        }

        /// <summary>
        /// Signs with an explicitly given key, password and center. The offline flag and center are
        /// global persisted settings, so they are swapped in for the call and restored afterwards;
        /// while it runs, any other reader of EUSettings sees the swapped values. The repository's
        /// stored key is cleared as well.
        /// </summary>
        public static async Task<SignatureResult> SignOnce(byte[] fileBytes, IKey key, string password,
            KCC certificateCenter)
        {
            if (fileBytes == null)
            {
                return new SignatureResult(Resources.CantAccessToSigningFile);
            }

            var isOffline = EUSettings.IsOfflineMode;
            var cc = EUSettings.CertificationCenter;
            EUSettings.IsOfflineMode = false;
            EUSettings.CertificationCenter = certificateCenter;
            try
            {
                return await sign(fileBytes, key, password);
            }
            finally
            {
                // Restored also when sign throws.
                EUSettings.IsOfflineMode = isOffline;
                EUSettings.CertificationCenter = cc;
                _repository.ClearStoredKey();
            }
        }

        /// <summary>
        /// Signs with the configured key: for a software key it is looked up by the saved
        /// PrivateKeyName for this login and server, otherwise the hardware device from settings is
        /// used. The loading dialog is passed on so the password popup can hide it.
        /// </summary>
        public static async Task<SignatureResult> Sign(byte[] fileBytes, IProgressDialog loading, string userLogin, string webServiceUrl)
        {
            if (fileBytes == null)
            {
                return new SignatureResult(Resources.CantAccessToSigningFile);
            }

            SignatureResult signature;
            if (!EUSettings.UseHardwareKey)
            {
                var storage = DependencyService.Get<IEUStorage>();
                var key = storage.FindKey(EUSettings.PrivateKeyName, userLogin, webServiceUrl);
                if (key == null)
                {
                    return new SignatureResult(Resources.NeedSpecifyPrivateKeyInSettings);
                }

                bool remember = false;
                // SavePrivateKey stores keys with an empty password, so the first signing prompts;
                // a remembered password skips the prompt.
                if (string.IsNullOrEmpty(key.Password))
                {
                    var passwordResult = await setPassword(loading);
                    if (!passwordResult.IsSet)
                    {
                        return passwordResult.ErrorResult;
                    }

                    key.Password = passwordResult.Password;
                    remember = passwordResult.Remember;
                }

                signature = await sign(fileBytes, key, key.Password);
                // Saving only after success means a mistyped password is never remembered: a wrong
                // password with Remember on fails signing, nothing is saved, and the next attempt
                // prompts again.
                if (signature.Success)
                {
                    if (remember)
                        storage.Save(key);
                }
            }
            else
            {
                var key = EUSettings.HardwareKey;
                if (key == null)
                {
                    return new SignatureResult(Resources.HardwareKeyNotConnected);
                }

                // Hardware key passwords are always prompted with the Remember switch hidden, so
                // they are never persisted.
                var passwordResult = await setPassword(loading, false);
                if (!passwordResult.IsSet)
                {
                    return passwordResult.ErrorResult;
                }

                signature = await sign(fileBytes, key, passwordResult.Password);
            }

            return signature;
        }

        /// <summary>
        /// Bridges the popup's PasswordSet event to an awaitable result through a
        /// TaskCompletionSource, hiding the loading dialog while the popup is shown.
        /// </summary>
        private static async Task<PasswordResult> setPassword(IProgressDialog loading, bool withRemember = true)
        {
            loading.Hide();
            var tcs = new TaskCompletionSource<PasswordResult>();
            var page = new PasswordPopupPage(withRemember);

            page.PasswordSet += (s, e) =>
            {
                // TrySetResult ignores any later raise of the event, so a second close cannot
                // fault the task.
                tcs.TrySetResult(new PasswordResult
                {
                    IsSet = e.IsSet,
                    Password = e.Password,
                    Remember = e.Remember
                });
            };
            await PopupNavigation.Instance.PushAsync(page);
            var result = await tcs.Task;
            loading.Show();
            // Cancel, back or a background tap arrive as IsSet false and become SigningCanceled;
            // an OK with a blank password becomes PasswordCantBeEmpty, so callers only check
            // IsSet.
            if (!result.IsSet)
            {
                result.ErrorResult = new SignatureResult(Resources.SigningCanceled);
            }

            if (result.IsSet && string.IsNullOrWhiteSpace(result.Password))
            {
                result.IsSet = false;
                result.ErrorResult = new SignatureResult(Resources.PasswordCantBeEmpty);
            }

            return result;
        }

        private static async Task<SignatureResult> sign(byte[] fileData, IKey key, string password)
        {
            // Certificates must be in the storage directory before the repository signs.
            await copyAssetsCertificates();
            return await Task.Run(() => _repository.Sign(fileData, key, password));
        }

        public static async Task<SignatureResult> Verify(string signature, byte[] fileBytes)
        {
            await copyAssetsCertificates();
            return await Task.Run(() => _repository.Verify(signature, fileBytes));
        }


        public static string GetStorageDirectory()
        {
            return _repository.GetStorageDirectory();
        }

        /// <summary>
        /// Parses the embedded CAs.json on every call, so callers get independent objects.
        /// </summary>
        public static List<KCC> GetKCCs()
        {
            var assembly = typeof(SignatureManager).GetTypeInfo().Assembly;
            var stream = assembly.GetManifestResourceStream(_centersFolderId + ".CAs.json");
            using (var reader = new System.IO.StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<List<KCC>>(reader.ReadToEnd());
            }
        }


        /// <summary>
        /// Imports a key file for this login and server. An empty name, a name not ending in ".dat"
        /// (case-sensitive, so ".DAT" fails) or a name already stored each give a toast and false.
        /// The key is saved with an empty password so Sign will prompt.
        /// </summary>
        public static bool SavePrivateKey(string name, byte[] data, string userLogin, string webServiceUrl)
        {
            if (string.IsNullOrEmpty(name))
            {
                UserDialogs.Instance.Toast(Resources.ErrorWhileFileOpening);
                return false;
            }

            if (!name.EndsWith(".dat"))
            {
                UserDialogs.Instance.Toast(Resources.WrongKeyFileExtension);
                return false;
            }

            var storage = DependencyService.Get<IEUStorage>();
            if (storage.FindKey(name, userLogin, webServiceUrl) != null)
            {
                UserDialogs.Instance.Toast(Resources.KeyWithTheSameNameAlreadyExists);
                return false;
            }

            var key = new PrivateKey
            {
                Name = name,
                Login = userLogin,
                Password = string.Empty,
                KeyData = data,
                ServerUrl = webServiceUrl
            };

            storage.Save(key);
            UserDialogs.Instance.Toast(Resources.KeyCopiedToSecureStorage);
            return true;
        }

        public static List<string> GetPrivateKeysNames(string userLogin, string webServiceUrl)
        {
            var names = new List<string>();
            var keys = DependencyService.Get<IEUStorage>().FindKeys(userLogin, webServiceUrl);

            // An empty list, not null, is returned when storage yields no key collection.
            if (keys == null)
                return names;

            foreach (var key in keys)
            {
                names.Add(key.Name);
            }

            return names;
        }

        /// <summary>
        /// Copies each embedded certificate into the repository's storage directory, writing only
        /// files not already there, so existing copies are never overwritten.
        /// </summary>
        private static async Task copyAssetsCertificates()
        {
            var assembly = typeof(SignatureManager).GetTypeInfo().Assembly;
            var assetsFilesId = assembly.GetManifestResourceNames();
            if (assetsFilesId == null || assetsFilesId.Length == 0)
                return;
            foreach (var assetsFileId in assetsFilesId)
            {
                if (assetsFileId.Contains(_certificatesFolderId))
                {
                    // For example, a resource named _certificatesFolderId + ".ca.cer" becomes the
                    // file "ca.cer".
                    var certificateName = assetsFileId.Replace(_certificatesFolderId + ".", string.Empty);
                    var destinationDirectory = _repository.GetStorageDirectory();
                    var separator = Device.RuntimePlatform == Device.UWP ? "\\" : "/";
                    var certificate = await FileSystem.Current.GetFileFromPathAsync(destinationDirectory + separator + certificateName);
                    if (certificate == null)
                    {
                        using (var certificateStream = assembly.GetManifestResourceStream(assetsFileId))
                        {
                            await createFile(certificateName, certificateStream, destinationDirectory);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Buffers the whole resource in memory, then creates the file, replacing one of the same
        /// name, writes the bytes and returns its path.
        /// </summary>
        private static async Task<string> createFile(string name, System.IO.Stream fileStream, string destinationFolder)
        {
            byte[] data;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                fileStream.CopyTo(ms);
                data = ms.ToArray();
            }

#pragma warning disable
            var folder = await FileSystem.Current.GetFolderFromPathAsync(destinationFolder);
            var file = await folder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
#pragma warning restore
            using (var fileHandler = await file.OpenAsync(FileAccess.ReadAndWrite))
            {
                await fileHandler.WriteAsync(data, 0, data.Length);
            }

            return file.Path;
        }
    }
}
