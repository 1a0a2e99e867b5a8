/*
 * Formatting helpers for TimeSpan, plus TimeSpanM, a mutable, serializable class that wraps one
 * TimeSpan and converts to and from it implicitly. Most TimeSpanM members forward to the wrapped
 * value, and the component setters rebuild it from its parts.
 */
using System;

namespace Utils.DateTimeExtensions
{
  public static class TimeSpanExt
  {
    /// <summary>
    /// Formats the span as a DateTime that many ticks after midnight of day one, so date patterns
    /// see the day part offset by one: 26 hours with "dd HH:mm" gives "02 02:00", and with "HH:mm"
    /// just "02:00". A negative span throws from the DateTime constructor.
    /// </summary>
    public static string ToString(this TimeSpan timeSpan, string formatString)
    {
      return string.Format(new DateTime(timeSpan.Ticks).ToString(formatString));
    }

      public static string ToSmallFormat(this TimeSpan timeSpan)
      {
          // Hours come from TotalHours, truncated, so days are folded in: 1 day 2 h 5 min gives
          // "26:05".
          return string.Format("{0:00}:{1:00}", (int)timeSpan.TotalHours, timeSpan.Minutes);
      }
  }

  [Serializable]
  public class TimeSpanM
  {
    private TimeSpan _delegate;

    public TimeSpanM(TimeSpan @delegate)
    {
      _delegate = @delegate;
    }

    /// <summary>
    /// A null TimeSpanM here throws NullReferenceException.
    /// </summary>
    public static implicit operator TimeSpan(TimeSpanM timeSpanM)
    {
      return timeSpanM._delegate;
    }

    public static implicit operator TimeSpanM(TimeSpan timeSpanM)
    {
      return new TimeSpanM(timeSpanM);
    }

    public TimeSpan Add(TimeSpan ts)
    {
      return _delegate.Add(ts);
    }

    public int CompareTo(object value)
    {
      // TimeSpan.CompareTo(object) accepts only a TimeSpan or null, so passing a TimeSpanM throws
      // ArgumentException.
      return _delegate.CompareTo(value);
    }

    public int CompareTo(TimeSpan value)
    {
      return _delegate.CompareTo(value);
    }

    public TimeSpan Duration()
    {
      return _delegate.Duration();
    }

    public bool Equals(TimeSpan obj)
    {
      return _delegate.Equals(obj);
    }

    public TimeSpan Negate()
    {
      return _delegate.Negate();
    }

    public TimeSpan Subtract(TimeSpan ts)
    {
      return _delegate.Subtract(ts);
    }

    public long Ticks
    {
      get
      {
        return _delegate.Ticks;
      }
    }

    public int Days
    {
      get { return _delegate.Days; }
      // As in every component setter, an out-of-range value is ignored without error; a valid one
      // rebuilds the span from its components, which drops ticks below a millisecond.
      set
      {
        if (value < 0)
          return;

        _delegate = new TimeSpan(value, Hours, Minutes, Seconds, Milliseconds);
      }
    }

    public int Hours
    {
      get { return _delegate.Hours; }
      set
      {
        if (value < 0 || value > 23)
          return;

        // Example: 1.02:03:04.005 with Hours = 5 becomes 1.05:03:04.005.
        _delegate = new TimeSpan(Days, value, Minutes, Seconds, Milliseconds);
      }
    }

    public int Milliseconds
    {
      get { return _delegate.Milliseconds; }
      set
      {
        if (value < 0 || value > 999)
          return;

        _delegate = new TimeSpan(Days, Hours, Minutes, Seconds, value);
      }
    }

    public int Minutes
    {
      get { return _delegate.Minutes; }
      set
      {
        if (value < 0 || value > 59)
          return;

        _delegate = new TimeSpan(Days, Hours, value, Seconds, Milliseconds);
      }
    }

    public int Seconds
    {
      get { return _delegate.Seconds; }
      set
      {
        if (value < 0 || value > 59)
          return;

        _delegate = new TimeSpan(Days, Hours, Minutes, value, Milliseconds);
      }
    }

    public double TotalDays
    {
      get
      {
        return _delegate.TotalDays;
      }
    }

    public double TotalHours
    {
      get
      {
        return _delegate.TotalHours;
      }
    }

    public double TotalMilliseconds
    {
      get
      {
        return _delegate.TotalMilliseconds;
      }
    }

    public double TotalMinutes
    {
      get
      {
        return _delegate.TotalMinutes;
      }
    }

    public double TotalSeconds
    {
      get
      {
        return _delegate.TotalSeconds;
      }
    }
  }
}
