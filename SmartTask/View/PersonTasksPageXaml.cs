/*
 * Declares a page bound by type to PersonTasksPageViewModel, adding no behavior.
 */
using SmartTask.ViewModel;
using Common.Core.ViewModel;

namespace SmartTask.View
{
    public class PersonTasksPageXaml : BaseContentPage<PersonTasksPageViewModel>
    {
        /// <summary>
        /// Only the implicit parameterless base constructor runs here.
        /// </summary>
        public PersonTasksPageXaml()
        {

        }
    }
}
