/*
 * Turns a DateTime into a relative English phrase by measuring how far it lies from the local
 * current time.
 */
using System;

namespace Elsabex.Utility
{
	class Time
	{
		public static string GetTimeAgo(DateTime dt)
		{

			// Ticks are compared as they are, so dt must be in local time for the phrase to match
			// the clock.
			TimeSpan span = new TimeSpan(DateTime.Now.Ticks - dt.Ticks);
			double totalSecs = span.TotalSeconds;

			if (totalSecs < 0) return "not yet";
			if (totalSecs < 60) return (span.Seconds == 1) ? "one second ago" : span.Seconds + " seconds ago";
			if (totalSecs < 120) return "a minute ago";
			if (totalSecs < 2700) // 45 * 60
				return span.Minutes + " minutes ago";
			if (totalSecs < 5400) // 90 * 60
				return "an hour ago";
			if (totalSecs < 86400) // 24 * 60 * 60
				return (span.Hours > 1) ? span.Hours + " hours ago" : "one hour ago";
			if (totalSecs < 172800) // 48 * 60 * 60
				return "yesterday";
			if (totalSecs < 2592000) // 30 * 24 * 60 * 60
				return span.Days + " days ago";
			if (totalSecs < 31104000) // 12 * 30 * 24 * 60 * 60
			{
				int months = Convert.ToInt32(Math.Floor((double)span.Days / 30));
				return (months <= 1) ? "one month ago" : months + " months ago";
			}
			// Months count 30 days and years start at 360 days, so 362 days gives floor(362/365) =
			// 0, which is reported as "one year ago".
			int years = Convert.ToInt32(Math.Floor((double)span.Days / 365));
			return (years <= 1) ? "one year ago" : years + " years ago";
		}
	}
}
