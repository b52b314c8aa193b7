/*
 * Common base type for rows held in a details group.
 */
using Common.Core.ViewModel;

namespace SmartTask.ViewModel
{
    public class DetailViewModel : BaseViewModel
    {


        public DetailViewModel()
        {
        }
    }
}
