/*
 * A reusable attachment element whose delete tap is forwarded to a command injected by whoever
 * creates it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using PCLStorage;

namespace SmartTask.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AttachmentView : ContentView
	{
        private System.Windows.Input.ICommand _deleteCommand;

        public AttachmentView(System.Windows.Input.ICommand deleteCommand)
		{
			InitializeComponent();
            _deleteCommand = deleteCommand;
		}

        private void onAttachmentDeleteTapped(object sender, EventArgs e)
        {
            // Passes this view as the parameter so the command knows which attachment was tapped;
            // a null command makes the tap do nothing.
            _deleteCommand?.Execute(this);
        }
	}
}
