using System;
using System.Collections.Generic;

namespace ToolsCommonLibrary
{
	/// <summary>
	/// This class is used for general query operations. It also holds the date conversion
	/// functions needed to convert GAMESPY dates into the correct MySQL GAME DB Format.
	/// </summary>
	public class QueryOps
	{
		/// <summary>
		/// Constructor, not used. Object is stateless.
		/// </summary>
		public QueryOps()
		{
		}

		/// <summary>
		/// Formats a datetime according to the required format for DB inserts.
		/// </summary>
		/// <param name="date">The datetime you wich to use for the DB insert.</param>
		/// <returns>A string formatted date value.</returns>
		public static string GetDateFromDateTime(DateTime date)
		{
			// Milliseconds are included, so the DB column must accept fractional seconds. The
			// output follows the current culture's calendar.
			return date.ToString("yyyy-MM-dd HH:mm:ss.fff");
		}

		/// <summary>
		/// Returns a date as YYYY-MM-DD based on the supplied DateTime.
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static string GetShortDateFromDateTime(DateTime date)
		{
			return date.ToString("yyyy-MM-dd");
		}

		public static string DeSlashify(string str)
		{
			// Doubled backslashes are first collapsed to one, then every slash of either kind
			// becomes the LIKE wildcard %. For example, "a\\\\b/c" becomes "a%b%c".
			string tmp = str.Replace("\\\\", "\\");
			tmp = tmp.Replace(@"/", "%");
			tmp = tmp.Replace(@"\", "%");
			return tmp;
		}

		/// <summary>
		/// Formats a ListString according to the required format for MYSQL Query functions.
		/// </summary>
		/// <param name="str">String you wish to format.</param>
		/// <returns>A properly formatted string ready for the query command. Returns the
		/// String as it was if it cannot be formatted.</returns>
		public static string Format(string str)
		{
			try
			{

				string tmp = str;
				// Quote doubling runs before backslash doubling so the two rules act
				// independently. Backslash doubling must run before the % escape, or that escape's
				// own backslash would be doubled again. For example, 50%'s becomes 50\%''s.
				tmp = tmp.Replace("'", "''");
				tmp = tmp.Replace(@"\", @"\\");
				tmp = tmp.Replace("%", "\\%");
				return tmp;
			}
			catch
			{
			}
			// Only a null input reaches this line; null is returned unchanged.
			return str;
		}

		/// <summary>
		/// Formats a ListString according to the required format for MYSQL Query functions.
		/// </summary>
		/// <param name="List">List you wish to format.</param>
		/// <returns>A properly formatted query string ready for a query command. Returns the
		/// Elements in the list as they were if they can't be formatted.</returns>
		public static List<string> FormatList(List<string> List)
		{
			List<string> formattedList = new List<string>();
			foreach (string str in List)
			{
				try
				{
					string tmp = str;
					tmp = tmp.Replace("'", "''");
					tmp = tmp.Replace(@"\", @"\\");
					tmp = tmp.Replace("%", "\\%");
					// Each item comes back wrapped in single quotes. A null item makes Replace
					// throw, and the catch then adds "''", an empty quoted string.
					formattedList.Add("'" + tmp + "'");
				}
				catch
				{
					formattedList.Add("'" + str + "'");
				}
			}
			return formattedList;
		}

		/// <summary>
		/// Returns trhe GAMESPY formatted date required by the client
		/// applications. This format is NOT C# standard. This conversion
		/// was setup by previous game dev implementations and is Absolutely
		/// necessary for the Leaderboards to work.
		/// </summary>
		/// <param name="date">The input date to format.</param>
		/// <returns>A GAMESPY formatted date.</returns>
		public static string GetGabeDateFormat(DateTime date)
		{
			// Produces a fixed layout such as "Fri Oct  9 03:05:07 2007": English names, a
			// space-padded day, and zero-padded time, with no time zone. This matches the layout
			// GetDateFromGabeDate reads.
			string ret = "";
			string tmpDay;
			if (date.DayOfWeek == DayOfWeek.Monday)
				tmpDay = "Mon";
			else if (date.DayOfWeek == DayOfWeek.Tuesday)
				tmpDay = "Tue";
			else if (date.DayOfWeek == DayOfWeek.Wednesday)
				tmpDay = "Wed";
			else if (date.DayOfWeek == DayOfWeek.Thursday)
				tmpDay = "Thu";
			else if (date.DayOfWeek == DayOfWeek.Friday)
				tmpDay = "Fri";
			else if (date.DayOfWeek == DayOfWeek.Saturday)
				tmpDay = "Sat";
			else
				tmpDay = "Sun";

			string tmpMonth;
			if (date.Month == 1)
				tmpMonth = "Jan";
			else if (date.Month == 2)
				tmpMonth = "Feb";
			else if (date.Month == 3)
				tmpMonth = "Mar";
			else if (date.Month == 4)
				tmpMonth = "Apr";
			else if (date.Month == 5)
				tmpMonth = "May";
			else if (date.Month == 6)
				tmpMonth = "Jun";
			else if (date.Month == 7)
				tmpMonth = "Jul";
			else if (date.Month == 8)
				tmpMonth = "Aug";
			else if (date.Month == 9)
				tmpMonth = "Sep";
			else if (date.Month == 10)
				tmpMonth = "Oct";
			else if (date.Month == 11)
				tmpMonth = "Nov";
			else
				tmpMonth = "Dec";


			string day;
			if (date.Day < 10)
				day = " " + date.Day;
			else
				day = date.Day.ToString();

			string hour;
			if (date.Hour < 10)
				hour = "0" + date.Hour;
			else
				hour = date.Hour.ToString();

			string min;
			if (date.Minute < 10)
				min = "0" + date.Minute;
			else
				min = date.Minute.ToString();

			string sec;
			if (date.Second < 10)
				sec = "0" + date.Second;
			else
				sec = date.Second.ToString();

			ret = tmpDay + " " + tmpMonth + " " + day + " " + hour + ":" + min + ":" + sec + " " + date.Year;

			return ret;
		}

		/// <summary>
		/// Returns a true C# DateTime when a GAMESPY formatted date is
		/// provided as input. This is needed to convert the GAMESPY
		/// proprietary date/time format which is used by the client.
		/// </summary>
		/// <param name="GabeDate">A GAMESPY formatted date and time.</param>
		/// <returns></returns>
		public static DateTime GetDateFromGabeDate(string GabeDate)
		{
			// Use a temp date and time to start so we have something if this fails.
			GabeDate = GabeDate.Replace(" EDT", "");
			GabeDate = GabeDate.Replace(" EST", "");
			// Only the EDT and EST suffixes are stripped. The double space from a padded day is
			// collapsed so Split puts the year at index 4.
			GabeDate = GabeDate.Replace("  ", " ");
			DateTime convertedTime = DateTime.Now;
			// Here is an example date concept
			// Fri Oct 19 23:33:00 2007
			string date = GabeDate;
			// Split with no arguments splits on any whitespace. Fewer than four fields makes
			// dateArray[3] below throw IndexOutOfRangeException, which is not caught.
			string[] dateArray = date.Split();
			int year;
			try
			{
				year = int.Parse(dateArray[4]);
			}
			catch
			{
				// Every failed field is filled with a fallback value (9999 or 9), logged, and the
				// error is rethrown. An unknown month name is rejected as well.
				year = 9999;
				System.Console.Out.WriteLine("Cannot convert year ***" + date + "***");
				throw;
			}
			int month;
			try
			{
				if (dateArray[1] == "Jan")
					month = 1;
				else if (dateArray[1] == "Feb")
					month = 2;
				else if (dateArray[1] == "Mar")
					month = 3;
				else if (dateArray[1] == "Apr")
					month = 4;
				else if (dateArray[1] == "May")
					month = 5;
				else if (dateArray[1] == "Jun")
					month = 6;
				else if (dateArray[1] == "Jul")
					month = 7;
				else if (dateArray[1] == "Aug")
					month = 8;
				else if (dateArray[1] == "Sep")
					month = 9;
				else if (dateArray[1] == "Oct")
					month = 10;
				else if (dateArray[1] == "Nov")
					month = 11;
				else if (dateArray[1] == "Dec")
					month = 12;
				else
					throw new FormatException("Unknown month name");
			}
			catch
			{
				month = 9;
				System.Console.Out.WriteLine("Cannot convert month " + date);
				throw;
			}
			int day;
			try
			{
				day = int.Parse(dateArray[2]);
			}
			catch
			{
				day = 9;
				System.Console.Out.WriteLine("Cannot convert day " + date);
				throw;
			}   
			int hour, min, sec;
			string[] temp = dateArray[3].Split(':');
			try
			{
				hour = int.Parse(temp[0]);
			}
			catch
			{
				hour = 9;
				System.Console.Out.WriteLine("Cannot convert hour " + date);
				throw;
			}
			try
			{
				min = int.Parse(temp[1]);
			}
			catch
			{
				min = 9;
				System.Console.Out.WriteLine("Cannot convert minute " + date);
				throw;
			}
			try
			{
				sec = int.Parse(temp[2]);
			}
			catch
			{
				sec = 9;
				System.Console.Out.WriteLine("Cannot convert second " + date);
				throw;
			}   
			// This throws ArgumentOutOfRangeException if the parsed parts form an
			// invalid date, for example day 31 in September.
			convertedTime = new DateTime(year, month, day, hour, min, sec, 0);
			return convertedTime;
		}
	}
}
