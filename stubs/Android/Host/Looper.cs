// Part of the plain stand-in for Android (see Host.cs): the app's one main thread, a looper with its
// own SynchronizationContext, so that posted work, timers and the continuations of async UI code all
// run on it, and a wait for "idle".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidHost
{
    internal sealed class Looper : SynchronizationContext
    {
        /// <summary>Timers up to this long are waited for by <see cref="WaitIdle"/> (their first firing).</summary>
        public static readonly TimeSpan ShortTimer = TimeSpan.FromSeconds(3);

        static readonly TimeSpan QuietPeriod = TimeSpan.FromMilliseconds(100);

        readonly object _gate = new object();
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly List<TimerEntry> _timers = new List<TimerEntry>();
        readonly Action<Exception> _onError;
        readonly Action _onDrained;
        readonly Func<bool> _waitingForUser;
        int _asyncOperations;
        bool _busy = true;
        bool _drained = true;
        bool _stopped;

        sealed class TimerEntry
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
            public bool Short;
        }

        /// <param name="onError">Gets an exception that a piece of work threw.</param>
        /// <param name="onDrained">Runs each time the queue has run empty.</param>
        /// <param name="waitingForUser">True while a dialog waits for an answer (async work waiting on it counts as idle).</param>
        public Looper(Action<Exception> onError, Action onDrained, Func<bool> waitingForUser)
        {
            _onError = onError;
            _onDrained = onDrained;
            _waitingForUser = waitingForUser;
            Thread = new Thread(loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public Thread Thread { get; }

        public bool IsCurrent => System.Threading.Thread.CurrentThread == Thread;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
                d(state);
            else
                Invoke(() => { d(state); return 0; });
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>An async void method started (its awaits keep the looper from being idle).</summary>
        public override void OperationStarted()
        {
            lock (_gate)
                _asyncOperations++;
        }

        public override void OperationCompleted()
        {
            lock (_gate)
            {
                _asyncOperations--;
                Monitor.PulseAll(_gate);
            }
        }

        public void Enqueue(Action action)
        {
            lock (_gate)
            {
                if (_stopped)
                    return;
                _queue.Enqueue(action);
                Monitor.PulseAll(_gate);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_gate)
            {
                _timers.Add(new TimerEntry { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback, Short = interval <= ShortTimer });
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>Runs the function on the main thread and returns its result (inline when called there).</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            lock (_gate)
            {
                if (_stopped)
                    throw new InvalidOperationException("The app is not running.");
            }
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until nothing is queued or running, no async void method is still awaiting (unless a
        /// dialog waits for the user), and no short timer is pending, for a quiet moment in a row.
        /// </summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            if (IsCurrent)
                return false;
            var deadline = DateTime.UtcNow + timeout;
            DateTime? idleSince = null;
            lock (_gate)
            {
                while (true)
                {
                    var now = DateTime.UtcNow;
                    if (_stopped)
                        return true;
                    if (isIdle())
                    {
                        idleSince = idleSince ?? now;
                        if (now - idleSince.Value >= QuietPeriod)
                            return true;
                    }
                    else
                    {
                        idleSince = null;
                        if (now >= deadline)
                            return false;
                    }
                    Monitor.Wait(_gate, TimeSpan.FromMilliseconds(20));
                }
            }
        }

        bool isIdle()
        {
            return !_busy && _drained && _queue.Count == 0
                && (_asyncOperations <= 0 || _waitingForUser())
                && !_timers.Any(t => t.Short);
        }

        public void Stop()
        {
            lock (_gate)
            {
                _stopped = true;
                _queue.Clear();
                _timers.Clear();
                Monitor.PulseAll(_gate);
            }
            if (!IsCurrent)
                Thread.Join(TimeSpan.FromSeconds(10));
        }

        void loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action work;
                lock (_gate)
                {
                    while (true)
                    {
                        if (_stopped)
                            return;
                        if (_queue.Count > 0)
                        {
                            work = _queue.Dequeue();
                            _drained = false;
                            break;
                        }
                        var now = DateTime.UtcNow;
                        var timer = _timers.OrderBy(t => t.Due).FirstOrDefault();
                        if (timer != null && timer.Due <= now)
                        {
                            _timers.Remove(timer);
                            _drained = false;
                            work = () => runTimer(timer);
                            break;
                        }
                        if (!_drained)
                        {
                            _drained = true;
                            work = _onDrained;
                            break;
                        }
                        _busy = false;
                        Monitor.PulseAll(_gate);
                        var wait = timer == null ? Timeout.InfiniteTimeSpan : timer.Due - now;
                        Monitor.Wait(_gate, wait);
                    }
                    _busy = true;
                }
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    _onError(e);
                }
            }
        }

        void runTimer(TimerEntry timer)
        {
            if (!timer.Callback())
                return;
            lock (_gate)
            {
                timer.Due = DateTime.UtcNow + timer.Interval;
                timer.Short = false;
                _timers.Add(timer);
            }
        }
    }
}
