using System;
using System.Text.RegularExpressions;

namespace ChartsFinder.Objects
{
    /// <summary>
    /// One AIRAC cycle, fixed by its serial: the number of whole 28-day cycles since the epoch.
    /// </summary>
    class Airac
    {
        private static TimeSpan durationCycle = new TimeSpan(28, 0, 0, 0);
        private static Regex identifierPattern = new Regex("^(\\d{2})(\\d{2})$");
        public static DateTime epoch = new DateTime(1901, 1, 10, 0, 0, 0, DateTimeKind.Utc); // reference start of the 28-day cycle sequence (a Thursday).

        private static long serialVersionUID = 19010110L;

        public string code;
        public DateTime releaseDate;
        private int serial;

        private Airac(int serial)
        {
            this.serial = serial;
            this.releaseDate = getEffective();
            this.code = GetCode(releaseDate);
        }

        public Airac(string code, DateTime releaseDate, int serial)
        {
            this.code = code;
            this.releaseDate = releaseDate;
            this.serial = serial;
        }

        public static Airac FromInstant(DateTime instant)
        {
            TimeSpan difference = instant.ToUniversalTime().Subtract(epoch);
            // The cast gives whole cycles elapsed; e.g. an instant 29 days after the epoch gives
            // serial 1, effective 7 Feb 1901.
            int serial = (int)(difference.TotalSeconds / durationCycle.TotalSeconds);
            TimeSpan duration = new TimeSpan(durationCycle.Ticks * serial); // delta from this.epoch

            // calc dates from serial data to avoid many legacy methods
            DateTime effective = epoch.Add(duration);

            return new Airac(GetCode(effective), effective, serial);
        }

        public static bool IsValidReleaseDate(DateTime releaseDate)
        {
            TimeSpan difference = releaseDate.Subtract(epoch);
            double ratio = difference.TotalSeconds / durationCycle.TotalSeconds;
            // release dates lie a whole number of cycles after the epoch
            return (ratio == Math.Floor(ratio));
        }

        private static string GetCode(DateTime release)
        {
            // Counts 28-day blocks from 1 January, e.g. day 57 gives (56 / 28) + 1 = 3.
            int ordinal = ((release.DayOfYear - 1) / 28) + 1;
            return string.Format("{0}{1}", (release.Year % 100).ToString("D2"), ordinal.ToString("D2"));
        }


        /*
         * a String-representation of an AIRAC cycle has the format yyoo, where
         * yy is the last two digits of the year the AIRAC should be in, and
         * oo is the number of its sequence in that year.
         */
        public static Airac fromIdentifier(string yyoo)
        {
            // The anchored pattern admits exactly four digits, so the parses below cannot fail; a
            // null identifier makes Match throw.
            var match = identifierPattern.Match(yyoo);
            var matchGroup = match.Groups;
            if (!match.Success || matchGroup.Count != 3)
            {
                throw new ArgumentException("illegal AIRAC identifier: " + yyoo);
            }
            int year;
            int yy = int.Parse(matchGroup[1].Value);
            // Two-digit years above 63 map to the 1900s, the rest to the 2000s.
            if (yy > 63)
            {
                year = 1900 + yy;
            }
            else
            {
                year = 2000 + yy;
            }
            int oo = int.Parse(matchGroup[2].Value);

            // derive cycle from yy:oo pair ...
            Airac cycle = new Airac(Airac.FromInstant(new DateTime(year - 1, 12, 31, 0, 0, 0, 0, DateTimeKind.Utc)).serial + oo);
            // Adding oo to the serial in force on 31 December of the prior year gives the oo-th
            // cycle of the year; an oo of 0 or too large lands in another year and is rejected
            // here.
            if (cycle.getYear() != year)
            {
                throw new ArgumentException("year " + year + " does not have " + oo + " cycles");
            }
            else
            {
                return cycle;
            }
        }

        /// <summary>
        /// returns the effective date for current AIRAC
        /// </summary>
        /// <returns></returns>
        public DateTime getEffective()
        {
            // serial times 28 days after the epoch; serial 2 gives 7 Mar 1901.
            TimeSpan duration = new TimeSpan(durationCycle.Ticks * this.serial);
            return epoch.Add(duration);
        }

        /// <summary>
        /// returns the year of the effective date for current AIRAC (in UTC)
        /// </summary>
        /// <returns></returns>
        public int getYear()
        {
            return getEffective().ToUniversalTime().Year;
        }

        /// <summary>
        /// retrieve next AIRAC cycle (i.e. + 28 d)
        /// </summary>
        /// <returns></returns>
        public Airac getNext()
        {
            return new Airac(this.serial + 1);
        }

        /// <summary>
        /// returns the sequence number in terms of this.Year
        /// </summary>
        /// <returns></returns>
        public int getOrdinal()
        {
            return ((getEffective().ToUniversalTime().DayOfYear - 1) / 28) + 1;
        }

        /// <summary>
        /// returns the AIRAC in terms of identifier, and validity range (in UTC)
        /// 
        /// </summary>
        /// <returns>cycle.code (effective: dd MMM yyyy; expires: dd MMM yyyy)</returns>
        public string ToLongString()
        {
            string format = "{0} (effective: {1}; expires: {2})";

            // The expiry shown is the last day the cycle is in force, one day before the next
            // cycle's effective date.
            return string.Format(format, code,
                getEffective().ToUniversalTime().ToString("dd MMM yyyy"),
                // difference - 1 sec to get 27 MAR instead of 28 MAR
                getNext().getEffective().Subtract(new TimeSpan(0, 0, 1)).ToUniversalTime().ToString("dd MMM yyyy")
            );
        }
    }
}
