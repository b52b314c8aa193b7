/*
 * Shows one task's details, with its view model holding the task id and task list set in the
 * constructor. Details load once the page is loaded and again after switching to a neighbouring
 * task or after an edit. Creating, editing or completing a task sets a flag. Going back pops the
 * page and then, if that flag is set, broadcasts a refresh message and clears the flag. Selecting
 * a list item opens an attachment or starts picking a file to attach.
 */
using System;
using Common.Core;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SmartTask.Properties;
using SmartTask.ViewModel;
using Common.Core.Helpers;
using Common.Core.Tools;
using Plugin.FilePicker.Abstractions;
using Plugin.FilePicker;
using Plugin.Permissions.Abstractions;
using SmartTask.Model;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;


namespace SmartTask.View
{
  public partial class TaskDetailsPage : TaskDetailsPageXaml
  {
    /// <summary>
    /// Set after a task is created, updated or completed here; read and cleared only in back.
    /// </summary>
    private bool _needRefreshAllTasks = false;

    public TaskDetailsPage(int taskId, List<TaskItem> tasks) : base()
    {
      InitializeComponent();

      NavigationPage.SetHasNavigationBar(this, false);

      ViewModel.Id = taskId;
      ViewModel.Tasks = tasks;
    }

    private void ScrollToLastComment()
    {
      var list = tasksListView.ItemsSource as ObservableCollectionFast<DetailsGroupViewModel>;

      if (list == null)
        return;

      var detGroup = list[1];
      
      // Uses the group at index 1: with fewer than three items it scrolls to the first one (or
      // null when empty), otherwise to the third from last, so 10 items scroll to index 7.
      var l_firstCommentDetail = detGroup.Count < 3 ? detGroup.FirstOrDefault() : detGroup[detGroup.Count - 3];
      
      tasksListView.ScrollTo(l_firstCommentDetail, ScrollToPosition.End, true);
    }

    #region lifecycle
    protected override void OnAppearing()
    {
      base.OnAppearing();
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
    }

    protected override void OnLoaded()
    {
      base.OnLoaded();

      loadDetails();
    }
    #endregion lifecycle

    #region handlers
    private async void onBackTapped(object sender, EventArgs e)
    {
      await back();
    }

    private async Task back()
    {
      // The page is popped first, so the refresh message goes out after this page has left the
      // stack.
      await Navigation.PopAsync();

      if(_needRefreshAllTasks)
      {
        MessagingCenter.Send(ApplicationBase.Current, Tools.Messages.RefreshTasksAction, false);

        // Cleared so a later back does not send the message again.
        _needRefreshAllTasks = false;
      }
    }

    private void onAnalyticsTapped(object sender, EventArgs e)
    {
      UserDialogs.Instance.Alert(Properties.Resources.UnderConstruction);
    }

    private async void onAddByExample(object sender, EventArgs e)
    {
      AddTaskPage l_addTaskPage = new AddTaskPage(ViewModel.TaskDetails, true)
      {
        Padding = Tools.DefaultValues.DefaultThickness
      };

      // Only sets the flag; the task list is refreshed when the user leaves through back.
      l_addTaskPage.TaskCreated += (s, args) =>
      {
        _needRefreshAllTasks = true;
      };

      await Navigation.PushAsync(l_addTaskPage);
    }

    private void onPreviousTapped(object sender, EventArgs e)
    {
      switchToTask(true);
    }

    private void onNextTapped(object sender, EventArgs e)
    {
      switchToTask(false);
    }

    private bool switchToTask(bool toPrev)
    {
      // The view model decides whether a neighbour exists in that direction, and details reload
      // only when it does.
      bool l_switched = ViewModel.SwitchAnotherTask(toPrev);

      if(l_switched)
      {
        loadDetails();
      }

      return l_switched;
    }

    /// <summary>
    /// Callers do not await this, and the load runs while a loading indicator is shown.
    /// </summary>
    private async void loadDetails()
    {
      LogHelper.WriteToLog("LoadTaskDetails", "Request", "");

      await ViewModel.LoadTaskDetails().ExecuteWithLoading(Properties.Resources.Loading);

      LogHelper.WriteToLog("LoadTaskDetails", "Response", "");
    }

    private async void onDetailsTapped(object sender, EventArgs e)
    {
      AddTaskPage l_addTaskPage = new AddTaskPage(ViewModel.TaskDetails, false)
      {
        Padding = Tools.DefaultValues.DefaultThickness
      };

      // Reloads this page's details at once and also marks the task list for refresh on back.
      l_addTaskPage.TaskUpdated += (s, args) =>
      {
        loadDetails();
        _needRefreshAllTasks = true;
      };

      await Navigation.PushAsync(l_addTaskPage);
    }

    private async void OnTaskSelected(object sender, SelectedItemChangedEventArgs e)
    {
      // Resetting the selection raises this handler again with a null item, which matches neither
      // type check below.
      tasksListView.SelectedItem = null;

      if (e.SelectedItem is AttachmentViewModel)
      {
        AttachmentPage l_attachPage = new AttachmentPage(ViewModel.Id, (AttachmentViewModel)e.SelectedItem)
        {
          Padding = Tools.DefaultValues.DefaultThickness
        };
        
        await Navigation.PushAsync(l_attachPage);
      }

      if (e.SelectedItem is AddAttachmentViewModel)
      {
        bool l_havePermission = await PermissionsHelper.CheckAndSetPermission(Permission.Storage);

        // Stops silently if storage permission is not granted.
        if (!l_havePermission)
          return;

        var file = await CrossFilePicker.Current.PickFile();

        // A cancelled pick gives a null file or empty name, and nothing is added.
        if (String.IsNullOrEmpty(file?.FileName))
          return;

        ViewModel.AddAttachment(file);
      }
    }

    private async void onDoneTapped(object sender, EventArgs e)
    {
      LogHelper.WriteToLog("DoneTask", "Request", "");
      bool l_result = await ViewModel.CompleteTask().ExecuteWithLoading(Properties.Resources.Loading);
      LogHelper.WriteToLog("DoneTask", "Response", "");

      // On failure the page stays open and a toast reports missing rights to change the task
      // state.
      if(l_result)
      {
        _needRefreshAllTasks = true;

        await back();
      }
      else
      {
        UserDialogs.Instance.Toast(Properties.Resources.NoRightsChangeTaskState);
      }
    }
    #endregion handlers
  }
}
