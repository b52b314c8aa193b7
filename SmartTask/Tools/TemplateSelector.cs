/*
 * Holds two list template selectors and a lazily computed default page padding.
 * TaskTemplateSelector picks a task template from the list's binding context rather than from the
 * item. DetailTemplateSelector maps each task-detail row view model to its cell by type.
 */
using SmartTask.View.Cell;
using SmartTask.ViewModel;
using Xamarin.Forms;
using Resources = SmartTask.Properties.Resources;

namespace SmartTask.Tools
{
    public static class DefaultValues
    {
        private static Thickness? _defaultThickness;

        /// <summary>
        /// The value is computed on the first read and then cached in the nullable field. On iOS it
        /// is a 20-unit top inset; on other platforms it is zero on all sides.
        /// </summary>
        public static Thickness DefaultThickness => _defaultThickness ?? (_defaultThickness =
            Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : new Thickness()).Value;
    }

    public class TaskTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item == null || container == null)
            {
                return null;
            }
            // The choice depends on the container's binding context, not on the item. A container
            // without a PersonTasksPageViewModel context gets no template.
            var ctx = container.BindingContext as PersonTasksPageViewModel;
            if (ctx == null)
            {
                return null;
            }
            // IsMy selects MyTemplate and otherwise IssuedTemplate. Both are plain properties
            // assigned from outside, so an unassigned one yields null.
            return ctx.IsMy ? MyTemplate : IssuedTemplate;
        }

        public DataTemplate MyTemplate { get; set; }

        public DataTemplate IssuedTemplate { get; set; }
    }

    public class DetailTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _taskDetailsDataTemplate;
        private readonly DataTemplate _groupDataTemplate;
        private readonly DataTemplate _commentInDataTemplate;
        private readonly DataTemplate _commentOutDataTemplate;
        private readonly DataTemplate _attachmentDataTemplate;
        private readonly DataTemplate _addCommentDataTemplate;
        private readonly DataTemplate _historyDataTemplate;
        private readonly DataTemplate _noItemsDataTemplate;
        private readonly DataTemplate _addAttachmentDataTemplate;

        /// <summary>
        /// Each cell template is created once and shared across all rows this selector serves.
        /// </summary>
        public DetailTemplateSelector()
        {
            _taskDetailsDataTemplate = new DataTemplate(typeof(TaskDetailsViewCell));
            _groupDataTemplate = new DataTemplate(typeof(GroupViewCell));
            _commentInDataTemplate = new DataTemplate(typeof(CommentInViewCell));
            _commentOutDataTemplate = new DataTemplate(typeof(CommentOutViewCell));
            _attachmentDataTemplate = new DataTemplate(typeof(AttachmentViewCell));
            _addCommentDataTemplate = new DataTemplate(typeof(AddCommentViewCell));
            _historyDataTemplate = new DataTemplate(typeof(HistoryViewCell));
            _noItemsDataTemplate = new DataTemplate(typeof(NoItemsViewCell));
            _addAttachmentDataTemplate = new DataTemplate(typeof(AddAttachmentViewCell));
        }

        /// <summary>
        /// Types are tested in order and the first match wins. A null item gets no template.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item == null)
            {
                return null;
            }
            if (item is TaskDetailsViewModel)
            {
                return _taskDetailsDataTemplate;
            }
            if (item is GroupViewModel)
            {
                return _groupDataTemplate;
            }
            if (item is CommentViewModel)
            {
                // Comments not marked IsMy use the incoming cell, and the user's own comments use
                // the outgoing cell.
                return !((CommentViewModel)item).IsMy ? _commentInDataTemplate : _commentOutDataTemplate;
            }
            if (item is AddCommentViewModel)
            {
                return _addCommentDataTemplate;
            }
            if (item is AttachmentViewModel)
            {
                return _attachmentDataTemplate;
            }
            if (item is HistoryItemViewModel)
            {
                return _historyDataTemplate;
            }
            if (item is NoItemsViewModel)
            {
                return _noItemsDataTemplate;
            }
            if (item is AddAttachmentViewModel)
            {
                return _addAttachmentDataTemplate;
            }
            // Any other non-null item falls back to the task-details cell rather than to null.
            return _taskDetailsDataTemplate;
        }
    }
}
