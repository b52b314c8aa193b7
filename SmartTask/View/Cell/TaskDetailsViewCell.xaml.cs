/*
 * Code-behind for a list cell showing task details, where tapping the next-participants icon asks
 * the bound TaskDetailsViewModel to show the next participants.
 */
using System;
using Common.Core.Controls;
using SmartTask.ViewModel;
using Xamarin.Forms;

namespace SmartTask.View.Cell
{
    public partial class TaskDetailsViewCell : ViewCell
    {
        public TaskDetailsViewCell()
        {
            InitializeComponent();
        }

        void onPanUpdated(object sender, PanUpdatedEventArgs e)
        {
        }

        void onNextParticipantsTapped(object sender, EventArgs e)
        {
            // The view model is taken from the tapped icon's binding context, and a context of any
            // other type makes tappedItem null, so the tap does nothing.
            var tappedItem = (sender as IconView).BindingContext as TaskDetailsViewModel;
            if (tappedItem != null)
            {
                tappedItem.ShowNextParticipants();
            }
        }
    }
}
