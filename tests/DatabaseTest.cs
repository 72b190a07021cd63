/*
 * Base of the database tests: empties the tables before each test and reads the stored pairs.
 */
using System.Configuration;
using Npgsql;

namespace IncidentReporter.DuplicateIncidentDetector.Tests
{
    public abstract class DatabaseTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with empty tables.
        /// RESTART IDENTITY makes inserted incidents get ids 1, 2, 3 in insert order, which the
        /// tests' ids rely on.
        /// </summary>
        protected DatabaseTest()
        {
            Execute("TRUNCATE similar_incidents, incidents, divisions RESTART IDENTITY");
        }

        /// <summary>
        /// Returns the first column of the first row, or null when there is none.
        /// </summary>
        protected static object Execute(string strSql)
        {
            using (var objConnection = new NpgsqlConnection(ConfigurationManager.AppSettings["CONNECTION_STRING"]))
            {
                objConnection.Open();
                return new NpgsqlCommand(strSql, objConnection).ExecuteScalar();
            }
        }

        protected static string Pairs()
        {
            // string_agg over no rows is NULL, which "?? \"\"" turns into an empty string. Pairs
            // (1,2) and (3,6) give "1:2,3:6".
            return Execute("SELECT string_agg(incident_id || ':' || similar_incident_id, ',' ORDER BY incident_id, similar_incident_id) FROM similar_incidents") as string ?? "";
        }
    }
}
