/*
 * Picks a display color for a due date from whether the task is done and how much time is left
 * before that date.
 */
using System;
using Xamarin.Forms;

namespace SmartTask.Helpers
{
    public class DateHelper
    {
        public static Color GetDateColor (DateTime date, bool isDone)
		{
            if (isDone) {
                return Color.FromHex("#91C04F");
            }

			Color dateColor = Color.FromHex("#848484");
			// Past dates get one color; a date less than three whole days ahead gets another, and
			// since Days truncates, 2 days 23 hours counts as 2.
			if (DateTime.Now.CompareTo(date) > 0) {
				dateColor = Color.FromHex("#E84855");
			} else {
                int days = (date - DateTime.Now).Days;
                if (days >= 0 && days < 3) {
					dateColor = Color.FromHex("#F9CC00");
				}
			}

			return dateColor;
		}
    }
}
