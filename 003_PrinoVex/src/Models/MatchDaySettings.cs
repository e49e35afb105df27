/*
 * Stores a configured match date and an on/off flag.
 */
using System;

namespace PrinoVex.Models;

public class MatchDaySettings
{
    public DateTime MatchDay { get; set; }

    public bool IsEnabled { get; set; }

    /// <summary>
    /// Compares calendar dates only, ignoring time of day; IsEnabled is not checked.
    /// </summary>
    public bool IsTodayMatchDay => DateTime.Now.Date == MatchDay.Date;
}
