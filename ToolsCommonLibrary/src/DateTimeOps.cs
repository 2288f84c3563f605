using System;
namespace ToolsCommonLibrary
{
    public class DateTimeOps 
    {  
        public static int NumberOfWeekDays(System.DateTime start, System.DateTime end)
        {
	        //
	        //  Returns the number of weekdays (Mon - Fri) between the two
	        //  dates entered, counting both the first and the last day.
	        //

	        if (start.DayOfWeek == DayOfWeek.Sunday)
	        {
		        // A weekend start moves forward to Monday, and a weekend end moves back to Friday.
		        start = start.AddDays(1);
	        }
	        else if (start.DayOfWeek == DayOfWeek.Saturday)
	        {
			        start = start.AddDays(2);
	        }

	        if (end.DayOfWeek == DayOfWeek.Saturday)
	        {
		        end = end.AddDays(-1);
	        }
	        else if (end.DayOfWeek == DayOfWeek.Sunday)
	        {
		        end = end.AddDays(-2);
	        }
	        if (end < start)
	        {
		        return 0;
	        }
	        // For example, Monday to the Friday of the following week spans 12 days, giving 12 -
	        // 1*2 = 10.
	        TimeSpan caltotalDays = end.Subtract(start.AddDays(-1));
	        int weekDays = caltotalDays.Days - (caltotalDays.Days/7) * 2;
	        // For example, Thursday to the next Tuesday spans 6 days, which wraps past a weekend,
	        // giving 6 - 2 = 4.
	        if (caltotalDays.Days % 7 != 0 && end.DayOfWeek < start.DayOfWeek)
	        {
		        weekDays -= 2;
	        }
	        return weekDays;
        }//public static int NumberOfWeekDays
    }//class DateTimeOps
}//namespace ToolsCommonLibrary
