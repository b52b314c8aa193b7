/*
 * Static app settings kept in the AppSettings store: participants, folders and the current folder
 * are stored as JSON strings under fixed keys, and LastUpdate is stored as a DateTime.
 * Participants and Folders load from the store on first read and then answer from a static field.
 * CurrentFolder is cached only once it has been set, so until then every read deserializes a new
 * object from the store. Head and Members live only in memory. Clear resets the user-related
 * values through the same setters, so the store is updated too.
 */
using System;
using System.Collections.Generic;
using Common.Core.Helpers;
using Newtonsoft.Json;
using SmartTask.Model;
using SmartTask.Properties;

namespace SmartTask.Helpers
{
    public class Settings : Common.Core.Helpers.Settings
    {
		/// <summary>
		/// Held in memory only and never written to the store.
		/// </summary>
		public static string Head { get; set; }
        public static List<TeamMember> Members { get; set; }

		private static List<Member> _participants;
        private const string _participantsKey = "PARTICIPANTS";
		/// <summary>
		/// The first read caches the stored list, or an empty list when nothing is stored; later
		/// reads return the same list instance.
		/// </summary>
		public static List<Member> Participants {
            get { 
                var participants = AppSettings.GetValueOrDefault(_participantsKey, string.Empty);
                return _participants ?? (_participants = string.IsNullOrWhiteSpace(participants) ? new List<Member>() : 
                                        JsonConvert.DeserializeObject<List<Member>>(participants));
            }
            // Updates the cache and the stored JSON together, so later reads and the next app
            // start agree.
            set {
                _participants = value;
                AppSettings.AddOrUpdateValue(_participantsKey, JsonConvert.SerializeObject(value));
            }
		}

		public static bool HasSubordinates {
            get { return Members != null && Members.Count > 0; }
        }

        /// <summary>
        /// Fallback folder built from an empty string and the All resource text, returned when no
        /// current folder is stored.
        /// </summary>
        private static Folder _emptyFolder = new Folder(string.Empty, Resources.All);
		private static Folder _currentFolder;
        private const string _currentFolderKey = "CURRFOLDER";
		public static Folder CurrentFolder {
            get {
                // The field is filled only by the setter, so before any set each read returns a
                // freshly deserialized object, or the shared fallback folder.
                if (_currentFolder != null) {
                    return _currentFolder;
                }
                
                var folderString = AppSettings.GetValueOrDefault(_currentFolderKey, string.Empty);
				return !string.IsNullOrWhiteSpace(folderString) ? JsonConvert.DeserializeObject<Folder>(folderString) : _emptyFolder;
            }
			set {
                _currentFolder = value;
                AppSettings.AddOrUpdateValue(_currentFolderKey, JsonConvert.SerializeObject(value));
            }
        }

		private static List<Folder> _folders;
        private const string _foldersKey = "FOLDERS";
		public static List<Folder> Folders {
            get {
                var folders = AppSettings.GetValueOrDefault(_foldersKey, string.Empty);
				return _folders ?? (_folders = string.IsNullOrWhiteSpace(folders) ? new List<Folder>() :
                                        JsonConvert.DeserializeObject<List<Folder>>(folders));
            }
			set {
                _folders = value;
				AppSettings.AddOrUpdateValue(_foldersKey, JsonConvert.SerializeObject(value));
            }
        }

        private const string _lastUpdateKey = "LASTUPDATE";
        public static DateTime LastUpdate  {
            // Returns DateTime.MinValue when no update time is stored.
            get { return AppSettings.GetValueOrDefault(_lastUpdateKey, DateTime.MinValue); }
            set { AppSettings.AddOrUpdateValue(_lastUpdateKey, value); }
        }

		/// <summary>
		/// Setting CurrentFolder to the fallback folder also writes it to the store, so the next
		/// start does not restore the previous folder.
		/// </summary>
		public static void Clear() {
            UserId = null;
            Head = null;
            Participants = null;
            Folders = null;
            CurrentFolder = _emptyFolder;
        }
    }
}
