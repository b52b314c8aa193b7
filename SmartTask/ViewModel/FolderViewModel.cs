/*
 * Display model for one folder in a folder list. The constructor copies name, code and count from
 * the Folder once and keeps the Folder itself. SetStyle swaps the background and text colours
 * between the selected and unselected looks.
 */
using Common.Core.ViewModel;
using SmartTask.Model;
using Xamarin.Forms;

namespace SmartTask.ViewModel
{
    public class FolderViewModel : BaseViewModel
    {
        string _name;

        public string Name
        {
            get { return _name; }
            set { SetPropertyChanged(ref _name, value); }
        }

        /// <summary>
        /// Source record behind this row; only the constructor sets it.
        /// </summary>
        public Folder Folder { get; private set; }

        string _code;

        public string Code
        {
            get { return _code; }
            set { SetPropertyChanged(ref _code, value); }
        }

        int _count;

        public int Count
        {
            get { return _count; }
            set { SetPropertyChanged(ref _count, value); }
        }

        /// <summary>
        /// Recomputed from Count on each read; true only for a positive count.
        /// </summary>
        public bool IsCountVisible => Count > 0;

        Color _backgroundColor;

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { SetPropertyChanged(ref _backgroundColor, value); }
        }

        Color _textColor;

        public Color TextColor
        {
            get { return _textColor; }
            set { SetPropertyChanged(ref _textColor, value); }
        }

        Color _badgeColor;

        public Color BadgeColor
        {
            get { return _badgeColor; }
            set { SetPropertyChanged(ref _badgeColor, value); }
        }

        string _icon;

        public string Icon
        {
            get { return _icon; }
            set { SetPropertyChanged(ref _icon, value); }
        }

        /// <summary>
        /// Icon defaults to an empty string, and the folder starts with the unselected colours.
        /// </summary>
        public FolderViewModel(Folder folder, string icon = "")
        {
            Folder = folder;
            Name = folder.Name;
            Code = folder.Code;
            Count = folder.Count;
            SetStyle(false); // all unselected
            Icon = icon;
        }

        /// <summary>
        /// Selected gives a green background with white text; unselected gives a light grey
        /// background with grey text.
        /// </summary>
        public void SetStyle(bool isSelected)
        {
            if (isSelected)
            {
                BackgroundColor = Color.FromHex("#91C04F");
                TextColor = Color.FromHex("#FFFFFF");
            }
            else
            {
                BackgroundColor = Color.FromHex("#F5F5F5");
                TextColor = Color.FromHex("#848484");
            }
        }
    }
}
