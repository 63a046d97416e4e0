/*
 * Tests for Airac cycles: finding the cycle in force at an instant, its two-digit-year code, its
 * validity text, and parsing a four-character identifier.
 */
using System;
using System.Globalization;
using System.Threading;
using ChartsFinder.Objects;
using Xunit;

namespace ChartsFinder.Tests
{
    public class AiracTests
    {
        [Fact]
        public void FromInstantGivesTheCycleInForceWithItsCodeAndValidity()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The expected text uses en-GB month names, so the culture is set for the call and
            // restored in finally, which keeps later tests on this thread unaffected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                // 25 January 2026 comes after the 22 January release, so cycle 2601 is in force;
                // the expected expiry, 18 February, is 27 days after that release.
                Airac airac = Airac.FromInstant(new DateTime(2026, 1, 25, 0, 0, 0, DateTimeKind.Utc));

                Assert.Equal("2601", airac.code);
                Assert.Equal(new DateTime(2026, 1, 22), airac.releaseDate);
                Assert.Equal("2601 (effective: 22 Jan 2026; expires: 18 Feb 2026)", airac.ToLongString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CodePadsTheYearToTwoDigits()
        {
            // 1 March 2005 gives year 05 and cycle 02, so the code must keep the leading zero.
            Assert.Equal("0502", Airac.FromInstant(new DateTime(2005, 3, 1, 0, 0, 0, DateTimeKind.Utc)).code);
        }

        [Fact]
        public void FromIdentifierAcceptsOnlyACycleOfThatYear()
        {
            Airac airac = Airac.fromIdentifier("2601");
            Assert.Equal(new DateTime(2026, 1, 22), airac.getEffective());
            Assert.Equal("2601", airac.code);
            Assert.Equal(new DateTime(2026, 1, 22), airac.releaseDate);

            // Refused: a letter inside the identifier, and cycle numbers 14 and 00 for 2026.
            Assert.Throws<ArgumentException>(() => Airac.fromIdentifier("26A1"));
            Assert.Throws<ArgumentException>(() => Airac.fromIdentifier("2614"));
            Assert.Throws<ArgumentException>(() => Airac.fromIdentifier("2600"));
        }
    }
}
