// Plain stand-in for the push delivery service (Firebase Cloud Messaging), a service that commands
// devices and can't be had here. An app registers a receiver under its sender id; a run (the host's
// "push" command) or a test delivers a data message (e.g. TASKID and a message text) to it, on a
// worker thread as the messaging service of a device does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PushStandIn
{
    public static class PushService
    {
        static readonly Dictionary<string, Action<IDictionary<string, string>>> _receivers = new Dictionary<string, Action<IDictionary<string, string>>>();

        /// <summary>Registers the receiver of the sender's data messages; returns the device token.</summary>
        public static string Register(string senderId, Action<IDictionary<string, string>> onDataMessage)
        {
            lock (_receivers)
                _receivers[senderId] = onDataMessage;
            return "device-token-" + senderId;
        }

        /// <summary>
        /// Delivers a data message to the receiver of the sender (any registered one when senderId is
        /// null) and returns once the receiver has handled it; false when none is registered.
        /// </summary>
        public static bool Send(IDictionary<string, string> data, string senderId = null)
        {
            Action<IDictionary<string, string>> receiver;
            lock (_receivers)
            {
                receiver = senderId == null ? _receivers.Values.FirstOrDefault()
                    : _receivers.TryGetValue(senderId, out var registered) ? registered : null;
            }
            if (receiver == null)
                return false;
            Task.Run(() => receiver(new Dictionary<string, string>(data))).GetAwaiter().GetResult();
            return true;
        }

        internal static void Reset()
        {
            lock (_receivers)
                _receivers.Clear();
        }
    }
}
