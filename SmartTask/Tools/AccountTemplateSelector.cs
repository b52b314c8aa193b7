/*
 * Chooses the list cell for account entries. An AddAccountViewModel item gets the add-account
 * cell, a null item gets no template, and any other item gets the ordinary account cell.
 */
using Xamarin.Forms;
using SmartTask.View.Cell;
using SmartTask.ViewModel;

namespace SmartTask.Tools
{
    public class AccountTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _accountDataTemplate;
        private readonly DataTemplate _addAccountDataTemplate;

        /// <summary>
        /// Both templates are built once here and reused for every item, so each selection only
        /// returns a shared instance.
        /// </summary>
        public AccountTemplateSelector()
        {
            _accountDataTemplate = new DataTemplate(typeof(AccountViewCell));
            _addAccountDataTemplate = new DataTemplate(typeof(AddAccountViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item == null)
            {
                return null;
            }
            if (item is AddAccountViewModel)
            {
                return _addAccountDataTemplate;
            }
            return _accountDataTemplate;
        }
    }
}
