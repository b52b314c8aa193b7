namespace SmartTask.View {
    
    
    public partial class TaskDetailsView : global::Xamarin.Forms.ContentView {
        
        public TaskDetailsView() {
            this.InitializeComponent();
        }
        
        private void onNextParticipantsTapped(object sender, global::System.EventArgs e) {
            SmartTask.ViewModel.TaskDetailsViewModel model = (sender as Common.Core.Controls.IconView).BindingContext as SmartTask.ViewModel.TaskDetailsViewModel;
            if ((model != null)) {
                model.ShowNextParticipants();
            }
        }
    }
}
