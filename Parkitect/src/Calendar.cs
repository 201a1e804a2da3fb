/*
 * Converts integer park time into calendar values: a year is 3600 units, a month 300 and a week
 * 75, so a year has 12 months of 4 weeks. Each parameterless overload applies its counterpart to
 * the current ParkInfo.ParkTime.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Calendar
{
    public enum Season
    {
        WINTER,
        SPRING,
        SUMMER,
        AUTUMN
    }

    public static int getYear()
    {
        return getYear(ParkInfo.ParkTime);
    }

    public static int getYear(int time)
    {
        return time / 3600 + 1;
    }

    public static int getMonth()
    {
        return getMonth(ParkInfo.ParkTime);
    }

    public static int getMonth(int time)
    {
        // Example: time 4000 is 400 into year 2, so the month is 400 / 300 + 1 = 2.
        return time % 3600 / 300 + 1;
    }

    public static int getWeek()
    {
        return getWeek(ParkInfo.ParkTime);
    }

    public static int getWeek(int time)
    {
        // Weeks count from 0 within the year, 0 to 47; time 4000 gives 400 / 75 = 5.
        return time % 3600 / 75;
    }

    public static float getMonthProgress()
    {
        return getMonthProgress(ParkInfo.ParkTime);
    }

    public static float getMonthProgress(int time)
    {
        // Fraction of the current month; time 4000 gives 1.333 months, so 0.333.
        var days = time % 3600 / 300f;
        return days - Mathf.FloorToInt(days);
    }

    public static Season getSeason()
    {
        return getSeason(ParkInfo.ParkTime);
    }

    public static Season getSeason(int time)
    {
        var month = getMonth(time);

        if (month == 12 || month == 1 || month == 2)
            return Season.WINTER;

        if (month == 3 || month == 4 || month == 5)
            return Season.SPRING;

        if (month == 6 || month == 7 || month == 8)
            return Season.SUMMER;

        return Season.AUTUMN;
    }

    public static float getSeasonProgress()
    {
        return getSeasonProgress(ParkInfo.ParkTime);
    }

    public static float getSeasonProgress(int time)
    {
        // The cast relies on the Season enum order WINTER, SPRING, SUMMER, AUTUMN being 0 to 3.
        var currentSeason = (int) getSeason(time);
        var progress = getMonth(time) + getMonthProgress(time);

        if (currentSeason == 0)
        {
            //because winter begins in december
            if (progress < 12)
                progress += 12;

            // Example: halfway through February, progress 2.5 becomes 14.5, giving (14.5 - 12) / 3
            // = 0.83; the start of December gives 0.
            return (progress - 12) / 3;
        }

        // Spring example: the start of April gives (4 - 3) / 3 = 0.33.
        if (currentSeason == 1)
            return (progress - 3) / 3;

        if (currentSeason == 2)
            return (progress - 6) / 3;

        return (progress - 9) / 3;
    }

    public static List<string> getMonthNames()
    {
        var months = new List<string>();

        // Loops 1 to 12, so index 0 holds January.
        for (var i = 1; i < 13; i++)
        {
            months.Add(getMonthName(i));
        }

        return months;
    }

    public static string getMonthName(int month)
    {
        switch (month)
        {
            case 1:
                return I18N.GetString("January");
            case 2:
                return I18N.GetString("February");
            case 3:
                return I18N.GetString("March");
            case 4:
                return I18N.GetString("April");
            case 5:
                return I18N.GetString("May");
            case 6:
                return I18N.GetString("June");
            case 7:
                return I18N.GetString("July");
            case 8:
                return I18N.GetString("August");
            case 9:
                return I18N.GetString("September");
            case 10:
                return I18N.GetString("October");
            case 11:
                return I18N.GetString("November");
            // Any value outside 1 to 11, including 0 or 13, yields December.
            default:
                return I18N.GetString("December");
        }
    }
}
