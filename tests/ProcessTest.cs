/*
 * Each early exit of the check stores nothing; similar means another incident of the division near
 * in place and time.
 */
using IncidentReporter.DuplicateIncidentDetector.DAL.Events;
using Xunit;

namespace IncidentReporter.DuplicateIncidentDetector.Tests
{
    public class ProcessTest : DatabaseTest
    {
        /// <summary>
        /// The cases are: an incident that does not exist, no division row, detection switched off,
        /// and a NULL proximity. Each case has two incidents at one spot, so any processing would
        /// store a pair.
        /// </summary>
        [Theory]
        [InlineData("", 99)]
        [InlineData("", 1)]
        [InlineData("(1, false, 500, 60)", 1)]
        [InlineData("(1, true, NULL, 60)", 1)]
        public void EarlyExitsStoreNothing(string strDivision, int nIncidentId)
        {
            Execute("INSERT INTO incidents (division_id, latitude, longitude) VALUES (1, 51.5, -0.12), (1, 51.5, -0.12); " +
                (strDivision == "" ? "" : "INSERT INTO divisions VALUES " + strDivision));
            new Process().Run(nIncidentId);
            Assert.Equal("", Pairs());
        }

        [Fact]
        public void SimilarIncidentsAreOthersOfTheDivisionNearInPlaceAndTime()
        {
            // Trace for incident 1 (500 m, 60 min): incident 2 is about 56 m and 30 minutes away,
            // so it matches. Incident 3 is in the other division. Incident 4 is about 1.1 km away.
            // Incident 5 is 61 minutes later. For incident 3, time frame 0 ignores the two days to
            // incident 6.
            Execute("INSERT INTO divisions VALUES (1, true, 500, 60), (2, true, 500, 0); " +
                "INSERT INTO incidents (division_id, latitude, longitude, reported_at) VALUES " +
                "(1, 51.5, -0.12, '2026-01-01 12:00'), (1, 51.5005, -0.12, '2026-01-01 12:30'), " +
                "(2, 51.5, -0.12, '2026-01-01 12:00'), (1, 51.51, -0.12, '2026-01-01 12:00'), " +
                "(1, 51.5, -0.12, '2026-01-01 13:01'), (2, 51.5, -0.12, '2026-01-03 12:00')");
            new Process().Run(1);
            // The second run finds pair 1:2 again, but it is stored only once.
            new Process().Run(1);
            new Process().Run(3);
            Assert.Equal("1:2,3:6", Pairs());
        }
    }
}
