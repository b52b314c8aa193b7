namespace SmartTask.View
{
    /// <summary>
    /// Change password page xaml.
    /// </summary>
    public class ChangePasswordPageXaml : Common.Core.ViewModel.BaseContentPage<ViewModel.ChangePasswordPageViewModel>
    {
        #region Constructor

        /// <summary>
        /// Change password page xaml
        /// </summary>
        public ChangePasswordPageXaml()
        {
        }

        #endregion Constructor
    }
}
