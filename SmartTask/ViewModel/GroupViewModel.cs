/*
 * Holds a group's display name for binding, storing it through the inherited SetPropertyChanged
 * helper.
 */
namespace SmartTask.ViewModel
{
    public class GroupViewModel : DetailViewModel
    {
        #region Fields

        private string _name;

        #endregion

        #region Public properties

        public string Name
        {
            get { return _name; }
            set { SetPropertyChanged(ref _name, value); }
        }

        #endregion
    }
}
