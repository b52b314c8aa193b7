// Stand-in for the Acr.UserDialogs package (not served by NuGet here): only the members the
// project calls. Alerts, confirmations and date/time prompts are shown as Xamarin.Forms page
// dialogs (DisplayAlert, DisplayPromptAsync) on the page on top, on the main thread, so whatever
// hosts the app answers them; Toast and Loading write one line to standard output.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using PluginStandIns;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Instance holds a settable implementation whose dialogs reach the page from PageOnTop through
    /// onMainThread and prompt on the main thread. Date and time prompts loop until the typed text
    /// parses or the user cancels. ShowLoading and HideLoading keep at most one ProgressDialog in
    /// _loading, hiding the previous one before showing the next. The Alert and Confirm overloads
    /// that return IDisposable fire and forget; the async ones finish when the dialog is answered.
    /// </summary>
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImplementation();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);

        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        IDisposable Confirm(ConfirmConfig config);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);

        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null);

        Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null);

        IProgressDialog Loading(string title = null);

        void ShowLoading(string title = null);

        void HideLoading();

        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
    }

    public interface IProgressDialog : IDisposable
    {
        void Show();

        void Hide();
    }

    public class ConfirmConfig
    {
        public string Message { get; set; }

        public string OkText { get; set; }

        public string CancelText { get; set; }

        public Action<bool> OnAction { get; set; }
    }

    public class DatePromptConfig
    {
        public DateTime? SelectedDate { get; set; }

        public DateTime? MaximumDate { get; set; }

        public bool IsCancellable { get; set; } = true;

        public string CancelText { get; set; }
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }

        public DateTime SelectedDate { get; }
    }

    public class TimePromptConfig
    {
        public TimeSpan? SelectedTime { get; set; }

        public bool? Use24HourClock { get; set; }

        public int MinuteInterval { get; set; } = 1;

        public bool IsCancellable { get; set; } = true;

        public string CancelText { get; set; }
    }

    public class TimePromptResult
    {
        public TimePromptResult(bool ok, TimeSpan selectedTime)
        {
            Ok = ok;
            SelectedTime = selectedTime;
        }

        public bool Ok { get; }

        public TimeSpan SelectedTime { get; }
    }

    internal class UserDialogsImplementation : IUserDialogs
    {
        const string DefaultOk = "OK";
        const string DefaultCancel = "Cancel";

        IProgressDialog _loading;

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Device.BeginInvokeOnMainThread(() => PageOnTop.Get()?.DisplayAlert(title, message, okText ?? DefaultOk));
            // Disposing this does nothing here, unlike Acr.UserDialogs, where disposing the
            // returned object dismisses the open dialog.
            return new NothingToDismiss();
        }

        /// <summary>
        /// The cancelToken is ignored by every method here, unlike Acr.UserDialogs, which cancels
        /// the dialog with it. Without a page the task just completes, and ConfirmAsync gives
        /// false.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            return onMainThread(page => page.DisplayAlert(title, message, okText ?? DefaultOk));
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var page = PageOnTop.Get();
                if (page == null)
                    return;
                var confirmed = await page.DisplayAlert(null, config.Message, config.OkText ?? DefaultOk, config.CancelText ?? DefaultCancel);
                config.OnAction?.Invoke(confirmed);
            });
            return new NothingToDismiss();
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            var confirmed = false;
            await onMainThread(async page => confirmed = await page.DisplayAlert(title, message, okText ?? DefaultOk, cancelText ?? DefaultCancel));
            return confirmed;
        }

        /// <summary>
        /// Asks for the date as text in the current culture's short format; text that is no date
        /// or lies past the maximum is asked again, and a cancel keeps the config's date.
        /// </summary>
        public async Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null)
        {
            var initial = config.SelectedDate ?? DateTime.Now;
            var format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            var message = format;
            while (true)
            {
                var text = await prompt("Date", message, config.IsCancellable ? config.CancelText ?? DefaultCancel : null, Keyboard.Default, initial.ToString("d", CultureInfo.CurrentCulture));
                if (text == null)
                {
                    if (config.IsCancellable)
                        return new DatePromptResult(false, initial);
                    continue;
                }

                if (DateTime.TryParse(text.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out var date)
                    && (config.MaximumDate == null || date.Date <= config.MaximumDate.Value))
                    return new DatePromptResult(true, date.Date);

                message = "Not a date: " + text + " (" + format + ")";
            }
        }

        /// <summary>
        /// Asks for the time as HH:mm (or h:mm tt without the 24-hour clock); the answer is rounded
        /// down to the minute interval, as a picker with that interval offers no other minutes.
        /// </summary>
        public async Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null)
        {
            var initial = config.SelectedTime ?? DateTime.Now.TimeOfDay;
            var format = config.Use24HourClock == false ? "h:mm tt" : "HH:mm";
            var message = format;
            while (true)
            {
                var text = await prompt("Time", message, config.IsCancellable ? config.CancelText ?? DefaultCancel : null, Keyboard.Default, DateTime.Today.Add(initial).ToString(format, CultureInfo.InvariantCulture));
                if (text == null)
                {
                    if (config.IsCancellable)
                        return new TimePromptResult(false, initial);
                    continue;
                }

                if (DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out var time)
                    && time.Date == DateTime.MinValue.Date)
                {
                    var interval = Math.Max(1, config.MinuteInterval);
                    var minutes = (int)time.TimeOfDay.TotalMinutes / interval * interval;
                    return new TimePromptResult(true, TimeSpan.FromMinutes(minutes));
                }

                message = "Not a time: " + text + " (" + format + ")";
            }
        }

        public IProgressDialog Loading(string title = null)
        {
            var dialog = new ProgressDialog(title);
            dialog.Show();
            return dialog;
        }

        public void ShowLoading(string title = null)
        {
            _loading?.Hide();
            _loading = Loading(title);
        }

        public void HideLoading()
        {
            _loading?.Hide();
            _loading = null;
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            // This only writes a line and ignores dismissTimer, unlike Acr.UserDialogs, which
            // shows a toast on screen that dismisses itself.
            Console.WriteLine("[Toast] " + title);
            return new NothingToDismiss();
        }

        static async Task<string> prompt(string title, string message, string cancel, Keyboard keyboard, string initialValue)
        {
            string text = null;
            await onMainThread(async page => text = await page.DisplayPromptAsync(title, message, DefaultOk, cancel, null, -1, keyboard, initialValue));
            return text;
        }

        /// <summary>
        /// Runs the dialog on the main thread against the page on top; without a page there is
        /// nobody to ask and nothing is shown.
        /// </summary>
        static Task onMainThread(Func<Page, Task> dialog)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                var page = PageOnTop.Get();
                return page == null ? Task.CompletedTask : dialog(page);
            });
        }

        class ProgressDialog : IProgressDialog
        {
            readonly string _title;
            bool _isShowing;

            public ProgressDialog(string title)
            {
                _title = title;
            }

            public void Show()
            {
                if (_isShowing)
                    return;
                _isShowing = true;
                Console.WriteLine("[Loading] " + _title);
            }

            public void Hide()
            {
                _isShowing = false;
            }

            public void Dispose()
            {
                Hide();
            }
        }

        /// <summary>
        /// A page dialog or a line already written cannot be taken back.
        /// </summary>
        class NothingToDismiss : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
