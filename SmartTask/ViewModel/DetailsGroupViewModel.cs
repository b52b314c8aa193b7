/*
 * Named, observable list of detail rows forming one section of the task details.
 */
using Common.Core.Tools;

namespace SmartTask.ViewModel
{
    public class DetailsGroupViewModel : ObservableCollectionFast<DetailViewModel>
    {
        public string Name { get; set; }
       
        public DetailsGroupViewModel()
        {
        }
    }
}
