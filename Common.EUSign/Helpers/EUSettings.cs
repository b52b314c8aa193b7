/*
 * Persists the signing preferences (certification center, software key name, hardware key flag and
 * device, offline flag) in the platform settings store through Plugin.Settings. Object values are
 * kept as JSON text and deserialized on every read, so each get returns a fresh object and edits
 * to it are lost until it is assigned back. Flags default to false and strings to null when
 * nothing has been saved.
 */
using Common.EUSign.Model;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System.Collections.Generic;

namespace Common.EUSign.Helpers
{
    public class EUSettings
    {
        private const string _kccKey = "KEY_CERTIFICATION_CENTER";
        private const string _keyNameKey = "KEY_PRIVATE_KEY_NAME";
        private const string _useHardwareKey = "KEY_USE_HARDWARE_KEY";
        private const string _hardwareKey = "KEY_HARDWARE_KEY";
        private const string _offlineModeKey = "KEY_EDS_OFFLINE";

        #region Settings Properties

        public static KCC CertificationCenter
        {
            get
            {
                var ccJson = AppSettings.GetValueOrDefault(_kccKey, null);
                if (!string.IsNullOrWhiteSpace(ccJson))
                    return JsonConvert.DeserializeObject<KCC>(ccJson);
                // With nothing stored, falls back to the first center in the bundled CAs.json
                // list, which is reparsed on each such read and not written back.
                return SignatureManager.GetKCCs()[0];
            }
            set { AppSettings.AddOrUpdateValue(_kccKey, JsonConvert.SerializeObject(value)); }
        }

        public static string PrivateKeyName
        {
            get
            {
                var keyName = AppSettings.GetValueOrDefault(_keyNameKey, null);
                // A blank or whitespace name reads back as null, the same as no saved name.
                if (!string.IsNullOrWhiteSpace(keyName))
                    return keyName;
                return null;
            }
            set { AppSettings.AddOrUpdateValue(_keyNameKey, value); }
        }

        public static bool UseHardwareKey
        {
            get { return AppSettings.GetValueOrDefault(_useHardwareKey, false); }
            set { AppSettings.AddOrUpdateValue(_useHardwareKey, value); }
        }

        public static HardwareKey HardwareKey
        {
            get
            {
                var keyJson = AppSettings.GetValueOrDefault(_hardwareKey, null);
                if (!string.IsNullOrWhiteSpace(keyJson))
                    return JsonConvert.DeserializeObject<HardwareKey>(keyJson);
                return null;
            }
            // Assigning null stores the JSON text "null", which the getter deserializes back to
            // null.
            set { AppSettings.AddOrUpdateValue(_hardwareKey, JsonConvert.SerializeObject(value)); }
        }

        public static bool IsOfflineMode
        {
            get
            {
                return AppSettings.GetValueOrDefault(_offlineModeKey, false);
            }
            set { AppSettings.AddOrUpdateValue(_offlineModeKey, value); }
        }


        #endregion

        protected static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }
    }
}
