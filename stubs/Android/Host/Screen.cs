// Part of the plain stand-in for Android (see Host.cs): the text screen. It shows the page on top
// (the last modal page, or the main page, followed through navigation, flyout and tabbed pages),
// numbering its labels, entries, buttons, toolbar items and list rows, then the open dialog and the
// notifications; it carries out the user's commands on them. A list row is one line (its texts and
// image file names); after it come what the row itself lets the user touch (its text fields, tappable
// views and long-press menu items), and a list that can be pulled to refresh shows that first. As the
// Android platform does, it sends Appearing/Disappearing to the pages that come on and go off the screen
// (not when the app goes to the background and back).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using PushStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    public static partial class Host
    {
        static readonly List<Dialog> _dialogs = new List<Dialog>();
        static readonly List<Page> _appeared = new List<Page>();
        static readonly ConditionalWeakTable<NavigationPage, object> _popWatched = new ConditionalWeakTable<NavigationPage, object>();
        static readonly object _dialogSubscriber = new object();
        static bool _dialogsSubscribed;

        /// <summary>The open dialog (the last one shown), or null.</summary>
        public static Dialog PendingDialog
        {
            get { lock (_dialogs) return _dialogs.LastOrDefault(); }
        }

        #region Dialogs

        /// <summary>Takes the pages' alerts, action sheets and prompts (as the Android platform's popup manager does).</summary>
        internal static void SubscribeDialogs()
        {
            if (_dialogsSubscribed)
                return;
            _dialogsSubscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(_dialogSubscriber, Page.AlertSignalName, (page, args) =>
                show(new Dialog("alert", args.Title, args.Message, new[] { args.Accept, args.Cancel }.Where(b => b != null).ToList(), args.Accept, args.Cancel,
                    (dialog, button) => args.SetResult(button != null && button == args.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(_dialogSubscriber, Page.ActionSheetSignalName, (page, args) =>
                show(new Dialog("action sheet", args.Title, null, args.Buttons.Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToList(), null, args.Cancel,
                    (dialog, button) => args.SetResult(button))));
            MessagingCenter.Subscribe<Page, PromptArguments>(_dialogSubscriber, Page.PromptSignalName, (page, args) =>
                show(new Dialog("prompt", args.Title, args.Message, new[] { args.Accept, args.Cancel }.ToList(), args.Accept, args.Cancel,
                    (dialog, button) => args.SetResult(button == args.Accept ? dialog.Text : null))
                { Text = args.InitialValue, Placeholder = args.Placeholder }));
        }

        static void show(Dialog dialog)
        {
            lock (_dialogs)
                _dialogs.Add(dialog);
        }

        /// <summary>A page dialog waiting for the user's answer.</summary>
        public sealed class Dialog
        {
            readonly Action<Dialog, string> _answer;

            internal Dialog(string kind, string title, string message, IReadOnlyList<string> buttons, string accept, string cancel, Action<Dialog, string> answer)
            {
                Kind = kind;
                Title = title;
                Message = message;
                Buttons = buttons;
                AcceptButton = accept;
                CancelButton = cancel;
                _answer = answer;
            }

            /// <summary>"alert", "action sheet" or "prompt".</summary>
            public string Kind { get; }
            public string Title { get; }
            public string Message { get; }
            public IReadOnlyList<string> Buttons { get; }
            public string AcceptButton { get; }
            public string CancelButton { get; }
            public string Placeholder { get; internal set; }

            /// <summary>The prompt's text.</summary>
            public string Text { get; internal set; }

            /// <summary>Accepts (an alert with one button: that button).</summary>
            public void Accept() => Choose(AcceptButton ?? CancelButton);

            /// <summary>Cancels (the cancel button, or Android's back key).</summary>
            public void Cancel() => Choose(CancelButton);

            public void Choose(string button)
            {
                Run(() => answer(button));
            }

            public void Type(string text)
            {
                Run(() => Text = text);
            }

            internal void answer(string button)
            {
                lock (_dialogs)
                    _dialogs.Remove(this);
                _answer(this, button);
            }
        }

        #endregion

        #region Pages on the screen

        /// <summary>The page the user sees at the root: the last modal page, or the main page.</summary>
        static Page rootPage()
        {
            if (!(Activity is Xamarin.Forms.Platform.Android.FormsAppCompatActivity) || !_topResumed)
                return null;
            var mainPage = Xamarin.Forms.Application.Current?.MainPage;
            if (mainPage == null)
                return null;
            var modalStack = mainPage.Navigation.ModalStack;
            return modalStack.Count > 0 ? modalStack[modalStack.Count - 1] : mainPage;
        }

        /// <summary>The pages on the screen: containers and what they show (a flyout page shows both parts).</summary>
        static void collectShown(Page page, List<Page> pages)
        {
            if (page == null)
                return;
            pages.Add(page);
            switch (page)
            {
                case NavigationPage navigationPage:
                    collectShown(navigationPage.CurrentPage, pages);
                    break;
                case FlyoutPage flyoutPage:
                    collectShown(flyoutPage.Flyout, pages);
                    collectShown(flyoutPage.Detail, pages);
                    break;
                case TabbedPage tabbedPage:
                    collectShown(tabbedPage.CurrentPage, pages);
                    break;
            }
        }

        /// <summary>
        /// After the queued work, and as soon as a navigation page pops (Android's fragment
        /// transaction shows the page underneath before the pop's task completes): pages that left
        /// the screen disappear, new ones appear.
        /// </summary>
        static void reconcilePages()
        {
            if (_home)
                return;
            var shown = new List<Page>();
            collectShown(rootPage(), shown);
            foreach (var page in _appeared.Where(p => !shown.Contains(p)).Reverse().ToList())
                page.SendDisappearing();
            _appeared.Clear();
            _appeared.AddRange(shown);
            foreach (var page in shown)
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
                if (page is NavigationPage navigationPage && !_popWatched.TryGetValue(navigationPage, out _))
                {
                    _popWatched.Add(navigationPage, null);
                    navigationPage.Popped += (sender, args) => reconcilePages();
                    navigationPage.PoppedToRoot += (sender, args) => reconcilePages();
                }
            }
        }

        /// <summary>The page in front: the root followed through containers (an open flyout shows its menu).</summary>
        static Page frontPage(Page page, List<Page> chain)
        {
            while (page != null)
            {
                chain.Add(page);
                if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
                    page = navigationPage.CurrentPage;
                else if (page is FlyoutPage flyoutPage && flyoutPage.Detail != null)
                    page = flyoutPage.IsPresented && flyoutPage.Flyout != null ? flyoutPage.Flyout : flyoutPage.Detail;
                else if (page is TabbedPage tabbedPage && tabbedPage.CurrentPage != null)
                    page = tabbedPage.CurrentPage;
                else
                    return page;
            }
            return null;
        }

        #endregion

        #region Screen

        sealed class Item
        {
            public string Text;
            public Action Tap;
            public Action<string> Type;
        }

        /// <summary>The page in front (the one Screen shows), or null.</summary>
        public static Page FrontPage => IsRunning ? _looper.Invoke(() => frontPage(rootPage(), new List<Page>())) : null;

        public static string Screen()
        {
            if (!IsRunning)
                return "(the app is not running)";
            return _looper.Invoke(() => render(out _));
        }

        static string render(out List<Item> items)
        {
            items = new List<Item>();
            var text = new StringBuilder();
            var root = rootPage();
            if (Activity == null || _home)
            {
                text.AppendLine("== Home screen ==");
                var launcher = activityTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                if (launcher != null)
                    add(items, text, "[App] " + resolveLabel(launcher.GetCustomAttribute<ActivityAttribute>().Label),
                        () => { if (Activity == null) launchMainActivity(); else returnFromHome(); });
            }
            else if (root == null)
            {
                text.AppendLine("== " + (resolveLabel(Activity.GetType().GetCustomAttribute<ActivityAttribute>()?.Label) ?? Activity.GetType().Name) + " ==");
                text.AppendLine("   (starting)");
            }
            else
            {
                var chain = new List<Page>();
                var page = frontPage(root, chain);
                text.AppendLine(string.IsNullOrEmpty(page.Title) ? $"== [{page.GetType().Name}] ==" : $"== {page.Title} [{page.GetType().Name}] ==");
                renderBar(chain, page, items, text);
                walk(page, items, text, "   ");
            }

            var dialog = PendingDialog;
            if (dialog != null)
            {
                text.AppendLine($"-- {dialog.Kind}: {dialog.Title} --");
                if (!string.IsNullOrEmpty(dialog.Message))
                    text.AppendLine("   " + dialog.Message);
                if (dialog.Kind == "prompt")
                    text.AppendLine($"   [Text \"{dialog.Placeholder}\"]: {dialog.Text}");
                for (var i = 0; i < dialog.Buttons.Count; i++)
                    text.AppendLine($"  d{i + 1}. [{dialog.Buttons[i]}]");
                text.AppendLine(dialog.Kind == "action sheet" ? "   (answer: tap N, cancel)" : dialog.Kind == "prompt" ? "   (answer: type text, ok, cancel)" : "   (answer: ok, cancel)");
            }

            lock (_notifications)
            {
                if (_notifications.Count > 0)
                    text.AppendLine("-- notifications --");
                foreach (var (_, notification) in _notifications.ToList())
                    add(items, text, $"[Notification] {notification.ContentTitle}: {notification.ContentText}", () => openNotification(notification));
            }
            return text.ToString();
        }

        static void add(List<Item> items, StringBuilder text, string line, Action tap = null, Action<string> type = null, string indent = "")
        {
            items.Add(new Item { Text = line, Tap = tap, Type = type });
            text.AppendLine($"{indent}{items.Count,2}. {line}");
        }

        /// <summary>
        /// The navigation bars that are shown (a navigation page shows one unless its current page
        /// hides it): the flyout's menu button at the root of a flyout's detail, and the toolbar items
        /// of the pages under the bar.
        /// </summary>
        static void renderBar(List<Page> chain, Page page, List<Item> items, StringBuilder text)
        {
            for (var i = 0; i + 1 < chain.Count; i++)
            {
                if (!(chain[i] is NavigationPage navigationPage) || !NavigationPage.GetHasNavigationBar(chain[i + 1]))
                    continue;
                if (i > 0 && chain[i - 1] is FlyoutPage flyoutPage && flyoutPage.Detail == navigationPage
                    && navigationPage.StackDepth == 1 && !flyoutPage.IsPresented && flyoutPage.Flyout != null)
                    add(items, text, "[≡ " + flyoutPage.Flyout.Title + "]", () => flyoutPage.IsPresented = true);
                // Only enabled toolbar items are listed, and all of them in one row. Android
                // instead shows a disabled item greyed out, and puts items whose Order is
                // Secondary in the bar's overflow menu.
                foreach (var toolbarItem in chain.Skip(i + 1).SelectMany(p => p.ToolbarItems).Where(t => t.IsEnabled))
                    add(items, text, "[Toolbar: " + (string.IsNullOrEmpty(toolbarItem.Text) ? describe(toolbarItem.IconImageSource) : toolbarItem.Text) + "]",
                        () => ((IMenuItemController)toolbarItem).Activate());
            }
        }

        static IEnumerable<Element> children(Element element) => ((IElementController)element).LogicalChildren;

        static void walk(Element element, List<Item> items, StringBuilder text, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    var labelText = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(labelText))
                    {
                        add(items, text, labelText, tapOf(label));
                        return;
                    }
                    break;
                case Button button:
                    var buttonText = string.IsNullOrEmpty(button.Text) ? describe(button.ImageSource) : button.Text;
                    add(items, text, $"[Button: {buttonText}]" + (button.IsEnabled ? "" : " (disabled)"),
                        button.IsEnabled ? () => ((IButtonController)button).SendClicked() : (Action)null);
                    return;
                case Entry _:
                case Editor _:
                case SearchBar _:
                    addInput((InputView)element, items, text, "");
                    return;
                case Switch toggle:
                    add(items, text, $"[Switch: {(toggle.IsToggled ? "on" : "off")}]", toggle.IsEnabled ? () => toggle.IsToggled = !toggle.IsToggled : (Action)null);
                    return;
                case CheckBox checkBox:
                    add(items, text, $"[{(checkBox.IsChecked ? "x" : " ")}]", checkBox.IsEnabled ? () => checkBox.IsChecked = !checkBox.IsChecked : (Action)null);
                    return;
                case ListView listView:
                    walkList(listView, items, text);
                    return;
            }

            var before = items.Count;
            foreach (var child in children(element).ToList())
                walk(child, items, text, indent);
            // A tappable view that shows no text of its own (an icon, an image, an empty label) is listed by what it shows.
            if (items.Count == before && element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                add(items, text, "[" + describeView(view) + "]", tapOf(view));
        }

        static void addInput(InputView input, List<Item> items, StringBuilder text, string indent)
        {
            var shownText = input is Entry entry && entry.IsPassword ? new string('*', input.Text?.Length ?? 0) : input.Text;
            add(items, text, $"[{input.GetType().Name} \"{input.Placeholder}\"]: {shownText}", null,
                input.IsEnabled && !input.IsReadOnly ? value => type(input, value) : (Action<string>)null, indent);
        }

        static void walkList(ListView listView, List<Item> items, StringBuilder text)
        {
            var controller = (IListViewController)listView;
            // The pull-down gesture (the renderer's swipe-to-refresh layout) raises Refreshing and the RefreshCommand.
            if (listView.IsPullToRefreshEnabled && controller.RefreshAllowed)
                add(items, text, "[Pull to refresh]", controller.SendRefreshing);
            if (controller.HeaderElement != null)
                walk(controller.HeaderElement, items, text, "");
            var templatedItems = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            var groups = listView.IsGroupingEnabled ? templatedItems.Count : 1;
            for (var g = 0; g < groups; g++)
            {
                var group = listView.IsGroupingEnabled ? templatedItems.GetGroup(g) : templatedItems;
                if (listView.IsGroupingEnabled)
                    text.AppendLine("   -- " + string.Join(" | ", cellTexts(group.HeaderContent)) + " --");
                for (var i = 0; i < group.Count; i++)
                {
                    var cell = group[i];
                    var groupIndex = g;
                    var index = i;
                    add(items, text, string.Join(" | ", cellTexts(cell)), () => listView.NotifyRowTapped(groupIndex, index, cell));
                    if (cell is ViewCell viewCell)
                        walkRow(viewCell.View, items, text);
                    // A long press on the row opens its menu; choosing an item activates it.
                    foreach (var menuItem in cell.ContextActions)
                        add(items, text, "[Menu: " + menuItem.Text + "]", menuItem.IsEnabled ? ((IMenuItemController)menuItem).Activate : (Action)null, indent: RowIndent);
                }
            }
            if (controller.FooterElement != null)
                walk(controller.FooterElement, items, text, "");
        }

        const string RowIndent = "    ";

        /// <summary>The row's own text fields and tappable views (a tap gesture with a handler or a command), each an item.</summary>
        static void walkRow(Element element, List<Item> items, StringBuilder text)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is InputView input)
            {
                addInput(input, items, text, RowIndent);
                return;
            }
            var recognizer = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(r => r.Command != null
                || typeof(TapGestureRecognizer).GetField(nameof(TapGestureRecognizer.Tapped), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(r) != null);
            if (recognizer != null)
            {
                var texts = new List<string>();
                viewTexts(element, texts);
                add(items, text, texts.Count > 0 ? string.Join(" | ", texts) : "[" + element.GetType().Name + "]",
                    () => sendTapped(recognizer, (View)element), indent: RowIndent);
                return;
            }
            foreach (var child in children(element).ToList())
                walkRow(child, items, text);
        }

        static IEnumerable<string> cellTexts(Cell cell)
        {
            switch (cell)
            {
                case TextCell textCell:
                    return new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrWhiteSpace(t));
                case SwitchCell switchCell:
                    return new[] { switchCell.Text, switchCell.On ? "on" : "off" };
                case EntryCell entryCell:
                    return new[] { entryCell.Label, entryCell.Text };
                case ViewCell viewCell:
                    var texts = new List<string>();
                    viewTexts(viewCell.View, texts);
                    return texts;
                default:
                    return new string[0];
            }
        }

        static void viewTexts(Element element, List<string> texts)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            var image = element is View ? describe(element.GetType().GetProperty("Source")?.GetValue(element)) : null;
            var value = element is Label label ? label.FormattedText?.ToString() ?? label.Text
                : element is Button button ? button.Text
                : element is InputView input ? input.Text
                : !string.IsNullOrEmpty(image) ? "[" + image + "]"
                : null;
            if (!string.IsNullOrWhiteSpace(value))
                texts.Add(value.Trim());
            foreach (var child in children(element))
                viewTexts(child, texts);
        }

        /// <summary>The tap on a view runs its own tap gesture, or that of the nearest view around it that has one.</summary>
        static Action tapOf(View view)
        {
            for (Element element = view; element != null && !(element is Page) && !(element is Cell); element = element.Parent)
            {
                if (element is View candidate)
                {
                    var recognizer = candidate.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (recognizer != null)
                        return () => sendTapped(recognizer, candidate);
                }
            }
            return null;
        }

        static void sendTapped(TapGestureRecognizer recognizer, View view)
        {
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(recognizer, new object[] { view });
        }

        /// <summary>The view, or the first view in it, that shows an image: its type and image.</summary>
        static string describeView(Element view)
        {
            var source = view.GetType().GetProperty("Source")?.GetValue(view);
            if (source != null)
                return view.GetType().Name + ": " + describe(source);
            foreach (var child in children(view))
            {
                var described = describeView(child);
                if (described.Contains(":"))
                    return described;
            }
            return view.GetType().Name;
        }

        static string describe(object source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return System.IO.Path.GetFileName(file.File);
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case null:
                    return "";
                default:
                    return source.ToString();
            }
        }

        static VisualElement _focused;

        /// <summary>Typing: the field takes the focus (the one before loses it), then gets the text.</summary>
        static void type(InputView input, string value)
        {
            if (_focused != input)
            {
                if (_focused != null)
                    ((IVisualElementController)_focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                _focused = input;
                ((IVisualElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            }
            // The whole value is set in one assignment, so TextChanged fires once per type
            // command. On a device, the renderer updates Text with each key. Completed is never
            // raised here, whereas on Android the keyboard's action key raises it.
            input.Text = value;
        }

        #endregion

        #region Commands

        /// <summary>Runs one command (see the top of Host.cs) and returns the screen after it.</summary>
        public static string Execute(string command)
        {
            command = command?.Trim() ?? "";
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();

            if (verb == "quit")
            {
                Shutdown();
                return "(the app was closed)";
            }
            if (!IsRunning)
                return "(the app is not running)";

            string message;
            try
            {
                message = _looper.Invoke(() => execute(verb, rest));
            }
            catch (Exception e)
            {
                message = "error: " + e.Message;
            }
            if (verb == "push" && message == null)
            {
                message = PushService.Send(parseData(rest)) ? null : "no app is registered for push messages";
            }
            WaitIdle();
            return (message == null ? "" : message + Environment.NewLine) + Screen();
        }

        /// <summary>Runs on the main thread; returns a message for the user, or null.</summary>
        static string execute(string verb, string rest)
        {
            var dialog = PendingDialog;
            render(out var items);
            switch (verb)
            {
                case "":
                    return null;
                case "ok":
                case "cancel":
                    if (dialog == null)
                        return "no dialog is open";
                    if (verb == "ok" && dialog.Kind == "prompt" && rest.Length > 0)
                        dialog.Text = rest;
                    if (verb == "ok" && dialog.Kind == "action sheet")
                        return "choose an option with tap N";
                    dialog.answer(verb == "ok" ? dialog.AcceptButton ?? dialog.CancelButton : dialog.CancelButton);
                    return null;
                case "tap":
                    var tapNumber = number(rest.TrimStart('d', 'D'));
                    if (dialog != null)
                    {
                        if (tapNumber < 1 || tapNumber > dialog.Buttons.Count)
                            return "the dialog has no button " + rest;
                        dialog.answer(dialog.Buttons[tapNumber - 1]);
                        return null;
                    }
                    if (tapNumber < 1 || tapNumber > items.Count)
                        return "no item " + rest;
                    var item = items[tapNumber - 1];
                    if (item.Tap == null)
                        return $"item {tapNumber} does nothing when tapped";
                    item.Tap();
                    return null;
                case "type":
                    if (dialog != null)
                    {
                        if (dialog.Kind != "prompt")
                            return "the dialog has no text field";
                        dialog.Text = rest;
                        return null;
                    }
                    var typeSpace = rest.IndexOf(' ');
                    var typeNumber = number(typeSpace < 0 ? rest : rest.Substring(0, typeSpace));
                    if (typeNumber < 1 || typeNumber > items.Count || items[typeNumber - 1].Type == null)
                        return "item " + rest.Split(' ')[0] + " is not a text field";
                    items[typeNumber - 1].Type(typeSpace < 0 ? "" : rest.Substring(typeSpace + 1));
                    return null;
                case "back":
                    if (dialog != null)
                    {
                        dialog.answer(dialog.CancelButton);
                        return null;
                    }
                    if (Activity == null || _home)
                        return "the home screen has nothing to go back to";
                    Activity.OnBackPressed();
                    return null;
                case "home":
                    goHome();
                    return null;
                case "open":
                    startActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(rest)));
                    return null;
                case "push":
                    return null;
                default:
                    return "unknown command: " + verb + " (tap N, type N text, back, home, ok, cancel, open URI, push KEY=VALUE..., quit)";
            }
        }

        static int number(string text) => int.TryParse(text, out var value) ? value : -1;

        /// <summary>KEY=VALUE pairs separated by spaces; a value may be "quoted".</summary>
        static Dictionary<string, string> parseData(string text)
        {
            var data = new Dictionary<string, string>();
            foreach (Match match in Regex.Matches(text, "(\\w+)=(\"[^\"]*\"|\\S*)"))
                data[match.Groups[1].Value] = match.Groups[2].Value.Trim('"');
            return data;
        }

        #endregion
    }
}
