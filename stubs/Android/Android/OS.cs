// Plain stand-in for Android's Android.OS, Android.Runtime, Android.Views, Android.Graphics,
// Android.Net and Java.IO API (Mono.Android), which can't run here: the members that
// SmartTask.Droid and Common.CoreDroid call.
using System;
using System.Collections.Generic;
using System.Globalization;
using AndroidHost;

namespace Android.OS
{
    /// <summary>A key/value bag (saved state, intent extras).</summary>
    public class Bundle
    {
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public void PutString(string key, string value) => _values[key] = value;

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public ICollection<string> KeySet() => _values.Keys;
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in device runs Android 9 (API 28).</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        /// <summary>The shared storage of the stand-in device (a folder under the Personal folder).</summary>
        public static Java.IO.File ExternalStorageDirectory => Host.StorageFolder("sdcard");

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(ExternalStorageDirectory, type);
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }
}

namespace Android.Views
{
    /// <summary>The activity's window: keeps the colours and background it is given.</summary>
    public class Window
    {
        public Android.Graphics.Color StatusBarColor { get; private set; }

        public int BackgroundDrawableResource { get; private set; }

        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;

        public void SetBackgroundDrawableResource(int resid) => BackgroundDrawableResource = resid;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            Argb = argb;
        }

        internal int Argb { get; }

        /// <summary>Parses #RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            // Android's ParseColor also accepts colour names such as red or gray, but this stub
            // throws ArgumentException for any string without a leading # and a length of 7 or 9.
            if (colorString == null || !colorString.StartsWith("#") || (colorString.Length != 7 && colorString.Length != 9))
                throw new ArgumentException("Unknown color");
            var value = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (colorString.Length == 7)
                value |= 0xFF000000;
            return new Color(unchecked((int)value));
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
        }

        public string Scheme
        {
            get
            {
                var colon = _text.IndexOf(':');
                return colon > 0 ? _text.Substring(0, colon) : null;
            }
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public override string ToString() => _text;
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            // GetFullPath also collapses "." and ".." segments, which Java's getAbsolutePath keeps
            // as written.
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public File(File dir, string name)
            : this(System.IO.Path.Combine(dir.AbsolutePath, name))
        {
        }

        public string AbsolutePath { get; }
    }
}
