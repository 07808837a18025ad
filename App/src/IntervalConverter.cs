/*
 * Converts between short text tokens and ALOInterval values. GetInterval parses a token into the
 * enum, FormatInterval writes it back, and the constant strings are the vocabulary both of them
 * share. Each named member has exactly one token, so formatting and then parsing returns the same
 * member: "8h" parses to EightHours and formats back to "8h".
 */
using System;
using System.Windows.Forms;
using QuameLor.Core;
using QuameLor.Core.ClassExtensions;
using System.Diagnostics.Eventing.Reader;
using eToken.Properties;
using System.Security.Policy;

namespace App
{ 
  /// <summary>
  /// The constructor discards its string, so applying this attribute records only that it is
  /// present.
  /// </summary>
  class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
namespace App
{
  public class IntervalConverter
  {
    /// <summary>
    /// Values 0 to 4 are plain codes rather than durations, while the timed members hold their
    /// length in milliseconds. OneHour is 60*60*1000 = 3,600,000 and OneWeek is 604,800,000, still
    /// below int.MaxValue of 2,147,483,647.
    /// </summary>
    public enum ALOInterval
    {
      Never = 0,
      SessionLock = 1,
      PowerSuspended = 2,
      Restart = 3,
      SignerClosed = 4,
      TenMinutes = 10 * 60 * 1000,
      OneHour = 60 * 60 * 1000,
      EightHours = 8 * 60 * 60 * 1000,
      OneDay = 24 * 60 * 60 * 1000,
      OneWeek = 7 * 24 * 60 * 60 * 1000,
    }
    /// <summary>
    /// Each token is both the text GetInterval reads and the text FormatInterval writes, so
    /// changing one changes both directions.
    /// </summary>
    const string Const_ALOInterval_Never = "never";
    const string Const_ALOInterval_SessionLock = "lock";
    const string Const_ALOInterval_PowerSuspended = "sleep";
    const string Const_ALOInterval_Restart = "restart";
    const string Const_ALOInterval_SignerClosed = "signerclosed";
    const string Const_ALOInterval_TenMinutes = "10m";
    const string Const_ALOInterval_OneHour = "1h";
    const string Const_ALOInterval_EightHours = "8h";
    const string Const_ALOInterval_OneDay = "1d";
    const string Const_ALOInterval_OneWeek = "1w";

    internal static ALOInterval GetInterval(string str)
    {
      // Null, empty and whitespace-only input is rejected with the same exception as an unknown
      // token.
      if (string.IsNullOrWhiteSpace(str))
      {
        throw new System.NotSupportedException();
      }

      // Tokens are tried in order with EqualsIgnoreCase and the first match wins. Because all ten
      // tokens differ, the order does not change the result.
      if (str.EqualsIgnoreCase(Const_ALOInterval_Never))
      {
        return ALOInterval.Never;
      }
      else if (str.EqualsIgnoreCase(Const_ALOInterval_SessionLock))
      {
        return ALOInterval.SessionLock;
      }
      else if (str.EqualsIgnoreCase(Const_ALOInterval_PowerSuspended))
      {
        return ALOInterval.PowerSuspended;
      }
      else if (str.EqualsIgnoreCase(Const_ALOInterval_Restart))
      {
        return ALOInterval.Restart;
      }
      else if (str.EqualsIgnoreCase(Const_ALOInterval_SignerClosed))
      {
        return ALOInterval.SignerClosed;
      }
      else if (str.EqualsIgnoreCase(Const_ALOInterval_TenMinutes))
      {
        return ALOInterval.TenMinutes;
      }
      else if (str.EqualsIgnoreCase(Const_ALOInterval_OneHour))
      {
        return ALOInterval.OneHour;
      }
      else if (str.EqualsIgnoreCase(Const_ALOInterval_EightHours))
      {
        return ALOInterval.EightHours;
      }
      else if (str.EqualsIgnoreCase(Const_ALOInterval_OneDay))
      {
        return ALOInterval.OneDay;
      }
      else if (str.EqualsIgnoreCase(Const_ALOInterval_OneWeek))
      {
        return ALOInterval.OneWeek;
      }
      // Any string that matches no token, such as "2h", ends here.
      throw new System.NotSupportedException();
    }
    internal static string FormatInterval(ALOInterval interval)
    {
      switch (interval)
      {
        case ALOInterval.Never: return Const_ALOInterval_Never;
        case ALOInterval.SessionLock: return Const_ALOInterval_SessionLock;
        case ALOInterval.PowerSuspended: return Const_ALOInterval_PowerSuspended;
        case ALOInterval.Restart: return Const_ALOInterval_Restart;
        case ALOInterval.SignerClosed: return Const_ALOInterval_SignerClosed;
        case ALOInterval.TenMinutes: return Const_ALOInterval_TenMinutes;
        case ALOInterval.OneHour: return Const_ALOInterval_OneHour;
        case ALOInterval.EightHours: return Const_ALOInterval_EightHours;
        case ALOInterval.OneDay: return Const_ALOInterval_OneDay;
        case ALOInterval.OneWeek: return Const_ALOInterval_OneWeek;
      }
      // A value outside the ten named members, such as (ALOInterval)5, is written as "never", so
      // GetInterval reads it back as Never rather than as the original number.
      return Const_ALOInterval_Never;
    }
  }
}
