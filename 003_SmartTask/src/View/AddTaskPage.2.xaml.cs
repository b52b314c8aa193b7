using System;
using System.Collections.Generic;
using System.ComponentModel;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Connectivity;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.SimpleLogger;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Plugin.Permissions.Abstractions;
using SmartTask.Controller;
using Xamarin.Forms;
using SmartTask.Model;
using Common.Core;
using Common.Core.Controls;
using Xamarin.Forms.Xaml;

namespace SmartTask.View
{
	public partial class AddTaskPage : AddTaskPageXaml
	{
		static readonly Color accentColor = Color.FromHex ("#91C04F");
		static readonly Color captionColor = Color.FromHex ("#848484");
		static readonly Color editorBackgroundColor = Color.FromHex ("#F2F1F1");
		static readonly Color editorTextColor = Color.FromHex ("#4E4D4D");

		private void InitializeComponent ()
		{
			// Platforms not listed here get no value, so they keep the default label font.
			var thinFontFamily = new OnPlatform<string> ();
			thinFontFamily.Platforms.Add (new On { Platform = new List<string> { "iOS" }, Value = "HelveticaNeue-Light" });
			thinFontFamily.Platforms.Add (new On { Platform = new List<string> { "Android" }, Value = "Droid Sans Mono" });

			var thinTextStyle = new Style (typeof(Label));
			thinTextStyle.Setters.Add (new Setter { Property = Label.FontFamilyProperty, Value = thinFontFamily });

			var rootLayout = new StackLayout { BackgroundColor = Color.White };
			rootLayout.Resources = new ResourceDictionary ();
			// The style is registered under this key for lookup by key. The labels below are also
			// given the same instance directly.
			rootLayout.Resources.Add ("labelThinTextStyle", thinTextStyle);

			// toolbar
			var toolbarGrid = new Grid {
				ColumnSpacing = 3,
				Padding = new Thickness (5, 0, 5, 0),
				VerticalOptions = LayoutOptions.Fill
			};
			toolbarGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (36) });
			toolbarGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (36) });
			toolbarGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			toolbarGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (36) });
			toolbarGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (36) });
			toolbarGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (48) });
			toolbarGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1) });

			var backLayout = new StackLayout {
				Padding = new Thickness (6),
				VerticalOptions = LayoutOptions.Center
			};
			// The tap target is the padded layout, not the 24-unit icon, so the hit area grows by
			// 6 units on each side.
			backLayout.GestureRecognizers.Add (createTapRecognizer (onBackTapped));
			var backIcon = new IconView {
				HeightRequest = 24,
				WidthRequest = 24,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			backIcon.SetValue (IconView.SourceProperty, "previous_black.png");
			backIcon.SetValue (IconView.ForegroundProperty, accentColor);
			backLayout.Children.Add (backIcon);
			toolbarGrid.Children.Add (backLayout, 0, 0);

			var titleLabel = new Label {
				TextColor = accentColor,
				FontSize = 18,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			titleLabel.SetBinding (Label.TextProperty, "ToolbarTitle");
			// The title goes in the star column 2. The two 36-unit columns on each side keep it
			// centred, even though nothing is placed on the right.
			toolbarGrid.Children.Add (titleLabel, 2, 0);

			var toolbarLine = new BoxView {
				BackgroundColor = captionColor,
				Margin = new Thickness (10, 0, 10, 0),
				HeightRequest = 0.5,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End
			};
			// (0, 5, 1, 2) spans all five toolbar columns in the 1-unit second row, so the line
			// runs under the back slot, the title and the right slots.
			toolbarGrid.Children.Add (toolbarLine, 0, 5, 1, 2);
			rootLayout.Children.Add (toolbarGrid);

			// task form
			var formGrid = new Grid {
				ColumnSpacing = 0,
				RowSpacing = 0,
				Padding = new Thickness (15, 5, 15, 5),
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			formGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (90) });
			formGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			var separatorHeight = new GridLength (13);
			// Seventeen rows: each form field takes an Auto row followed by a 13-unit separator
			// row, so fields sit at even indices 0 to 12. Attachments add row 13, its separator is
			// row 14, the description is row 15 and the create label is row 16. Inserting a field
			// means shifting every row index used below.
			foreach (GridLength height in new [] {
				GridLength.Auto, separatorHeight, GridLength.Auto, separatorHeight, GridLength.Auto, separatorHeight,
				GridLength.Auto, separatorHeight, GridLength.Auto, separatorHeight, GridLength.Auto, separatorHeight,
				GridLength.Auto, GridLength.Auto, separatorHeight, GridLength.Auto, GridLength.Auto
			})
				formGrid.RowDefinitions.Add (new RowDefinition { Height = height });

			formGrid.Children.Add (createCaptionLabel (Properties.Resources.WhomColon, thinTextStyle), 0, 0);
			formGrid.Children.Add (createValueLabel ("PerformerName", thinTextStyle, onPerformerTapped), 1, 0);
			// This Add overload takes left, right, top and bottom, with right and bottom
			// exclusive. (0, 2, 1, 2) spans both columns in row 1 only.
			formGrid.Children.Add (createSeparator (), 0, 2, 1, 2);

			formGrid.Children.Add (createCaptionLabel (Properties.Resources.ParticipantsColon, thinTextStyle), 0, 2);
			formGrid.Children.Add (createValueLabel ("ParticipantsString", thinTextStyle, onParticipantsTapped), 1, 2);
			formGrid.Children.Add (createSeparator (), 0, 2, 3, 4);

			formGrid.Children.Add (createCaptionLabel (Properties.Resources.FromColon, thinTextStyle), 0, 4);
			formGrid.Children.Add (createValueLabel ("InitiatorName", thinTextStyle, onInitiatorTapped), 1, 4);
			formGrid.Children.Add (createSeparator (), 0, 2, 5, 6);

			formGrid.Children.Add (createCaptionLabel (Properties.Resources.PriorityColon, thinTextStyle), 0, 6);
			var priorityImage = new Image {
				WidthRequest = 48,
				HorizontalOptions = LayoutOptions.End
			};
			priorityImage.SetBinding (Image.SourceProperty, "PriorityImage");
			// Priority is changed by tapping the image itself, since this row has no value label.
			priorityImage.GestureRecognizers.Add (createTapRecognizer (onPriorityTapped));
			formGrid.Children.Add (priorityImage, 1, 6);
			formGrid.Children.Add (createSeparator (), 0, 2, 7, 8);

			formGrid.Children.Add (createCaptionLabel (Properties.Resources.PerformColon, thinTextStyle), 0, 8);
			formGrid.Children.Add (createDateTimeGrid (
				createDateTimeLabel ("DoneDateString", "DoneDateColor", thinTextStyle, onDoneDateTapped),
				createDateTimeLabel ("DoneTimeString", "DoneDateColor", thinTextStyle, onDoneTimeTapped)), 1, 8);
			formGrid.Children.Add (createSeparator (), 0, 2, 9, 10);

			formGrid.Children.Add (createCaptionLabel (Properties.Resources.RemindColon, thinTextStyle), 0, 10);
			formGrid.Children.Add (createDateTimeGrid (
				createDateTimeLabel ("RemindDateString", "RemindDateColor", thinTextStyle, onRemindDateTapped),
				createDateTimeLabel ("RemindTimeString", "RemindDateColor", thinTextStyle, onRemindTimeTapped)), 1, 10);
			formGrid.Children.Add (createSeparator (), 0, 2, 11, 12);

			formGrid.Children.Add (createCaptionLabel (Properties.Resources.AttachmentsColon, thinTextStyle), 0, 12);
			var addAttachmentGrid = new Grid ();
			addAttachmentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			addAttachmentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (24) });
			addAttachmentGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			// The whole attachment row is tappable. The clip icon below has its own recognizer
			// with a separate handler.
			addAttachmentGrid.GestureRecognizers.Add (createTapRecognizer (onAddAttachmentTapped));
			var addAttachmentLabel = new Label {
				Text = " ",
				TextColor = accentColor,
				FontSize = 16,
				Style = thinTextStyle,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			addAttachmentGrid.Children.Add (addAttachmentLabel, 0, 0);
			var attachmentIconLayout = new StackLayout {
				Padding = new Thickness (4),
				VerticalOptions = LayoutOptions.Center
			};
			// 4 units of padding make a 24-unit target around the 16-unit icon, matching the
			// 24-unit column.
			attachmentIconLayout.GestureRecognizers.Add (createTapRecognizer (onAttachmentIconTapped));
			attachmentIconLayout.Children.Add (new Image {
				Source = "clip.png",
				HeightRequest = 16,
				WidthRequest = 16,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			});
			addAttachmentGrid.Children.Add (attachmentIconLayout, 1, 0);
			formGrid.Children.Add (addAttachmentGrid, 1, 12);

			attachmentsLayout = new StackLayout {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill
			};
			// The attachments layout spans both columns in row 13 and starts empty. Its children
			// are filled in elsewhere.
			formGrid.Children.Add (attachmentsLayout, 0, 2, 13, 14);
			formGrid.Children.Add (createSeparator (), 0, 2, 14, 15);

			var descriptionFrame = new Frame {
				Padding = new Thickness (3),
				BackgroundColor = editorBackgroundColor,
				HasShadow = false
			};
			// The fixed 130-unit height sets the editor's starting size inside the frame.
			descriptionEditor = new ExpandableEditor {
				TextColor = editorTextColor,
				BackgroundColor = editorBackgroundColor,
				Keyboard = Keyboard.Text,
				HeightRequest = 130,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill
			};
			// Editing the description writes back through this binding. The send path reads the
			// editor's Text directly instead.
			descriptionEditor.SetBinding (Editor.TextProperty, "Description");
			descriptionEditor.SetValue (ExpandableEditor.PlaceholderProperty, Properties.Resources.TaskDescriptionEllipsis);
			descriptionEditor.SetValue (ExpandableEditor.HasBorderProperty, false);
			descriptionFrame.Content = descriptionEditor;
			formGrid.Children.Add (descriptionFrame, 0, 2, 15, 16);

			var createLabel = new Label {
				Text = Properties.Resources.Create,
				TextColor = accentColor,
				FontSize = 16,
				Margin = new Thickness (10),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End
			};
			// Visibility is bound, so the create action can be hidden completely, not just
			// disabled.
			createLabel.SetBinding (VisualElement.IsVisibleProperty, "IsCreateVisible");
			createLabel.GestureRecognizers.Add (createTapRecognizer (onCreateTapped));
			formGrid.Children.Add (createLabel, 0, 2, 16, 17);

			// Only the form scrolls. The toolbar stays fixed above it in the root stack.
			var scrollView = new ScrollView {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = formGrid
			};
			rootLayout.Children.Add (scrollView);

			Content = rootLayout;
		}

		/// <summary>
		/// Every tappable element gets its own recognizer. One handler can be reused across
		/// elements, but each recognizer belongs to a single view.
		/// </summary>
		static TapGestureRecognizer createTapRecognizer (EventHandler handler)
		{
			var recognizer = new TapGestureRecognizer ();
			recognizer.Tapped += handler;
			return recognizer;
		}

		static Label createCaptionLabel (string text, Style style)
		{
			return new Label {
				Text = text,
				TextColor = captionColor,
				FontSize = 16,
				Style = style,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			};
		}

		/// <summary>
		/// Text comes from a binding path on the page's BindingContext, so the path strings passed
		/// in must match property names on that context. A misspelled path gives an empty label,
		/// not an error.
		/// </summary>
		static Label createValueLabel (string textPath, Style style, EventHandler tapped)
		{
			var label = new Label {
				TextColor = accentColor,
				FontSize = 16,
				Style = style,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center
			};
			label.SetBinding (Label.TextProperty, textPath);
			label.GestureRecognizers.Add (createTapRecognizer (tapped));
			return label;
		}

		/// <summary>
		/// Unlike value labels, these take their TextColor from a binding, not accentColor.
		/// </summary>
		static Label createDateTimeLabel (string textPath, string colorPath, Style style, EventHandler tapped)
		{
			var label = new Label {
				FontSize = 16,
				Style = style,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center
			};
			label.SetBinding (Label.TextProperty, textPath);
			label.SetBinding (Label.TextColorProperty, colorPath);
			label.GestureRecognizers.Add (createTapRecognizer (tapped));
			return label;
		}

		static Grid createDateTimeGrid (Label dateLabel, Label timeLabel)
		{
			var grid = new Grid ();
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			// Column 0 is star-sized and left empty. It pushes the date (100 units) and time (60
			// units) to the right edge, in line with the other right-aligned values.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (100) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (60) });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.Children.Add (dateLabel, 1, 0);
			grid.Children.Add (timeLabel, 2, 0);
			return grid;
		}

		static BoxView createSeparator ()
		{
			return new BoxView {
				BackgroundColor = captionColor,
				HeightRequest = 0.5,
				Margin = new Thickness (0, 6, 0, 6),
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End
			};
		}

		void onBackTapped (object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}


		void onCreateTapped (object sender, EventArgs e)
		{
			UserDialogs.Instance.ShowLoading (Properties.Resources.PleaseWait);
			try 
			{
				// A positive LocalId marks a task already stored locally, so it is only updated in
				// the database and no upload or confirmation page follows. Zero or negative takes
				// the send path.
				if(taskModel.LocalId > 0)
				{
					taskModel.UpdateData(Database.DatabaseConnector.Connection);
					// The loading dialog shown above must be hidden on every path. The send path
					// hides it itself once the confirmation page is pushed.
					UserDialogs.Instance.HideLoading();
				}
				else
					sendTask(descriptionEditor.Text);
			} 
			catch (Exception ex) 
			{
				UserDialogs.Instance.HideLoading();
				SimpleLog.Error (ex.Message, ex.StackTrace);
			}
		}

		Button sendButton;

		async protected void sendTask(string pDescription)
		{
			
			sendButton = new Button {
				Text = Properties.Resources.StartATask,
				TextColor = Color.Black,
				BackgroundColor = Color.Transparent
			};
			// The modal is popped before the connection check runs, and that pop is not awaited.
			sendButton.Clicked += async (object sender, EventArgs e) => {
				Navigation.PopModalAsync();
				await RootNavigation.CheckConnectionAndUpdate();
			};

			// Loading is hidden only after the modal page is pushed, so the wait indicator covers
			// the whole navigation.
			await Navigation.PushModalAsync(new TaskUploadedPage ());
			UserDialogs.Instance.HideLoading();

		}
	}
}
