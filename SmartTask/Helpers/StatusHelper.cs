/*
 * Maps a task's status marker and planned date to a localized status label.
 */
using System;
using SmartTask.Model;
using SmartTask.Properties;

namespace SmartTask.Helpers
{
    public class StatusHelper
    {
        public static string GetStatusString(TaskItem task, bool isDetails = false) {
			if (task.Status == "+") {
				return Resources.Done;
			} else if (task.Status == "-") {
				return Resources.Cancelled;
			} else {
				// Open tasks whose planned date has passed are labelled expired; otherwise the
				// label depends on whether a details view asked for it.
				if (DateTime.Now.CompareTo(task.DatePlan) > 0) {
					return Resources.Expired;
				}
                return isDetails ? Resources.InWork : Resources.PerformTo;
			}
		}
    }
}
