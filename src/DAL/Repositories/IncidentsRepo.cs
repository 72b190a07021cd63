/*
 * Reads incidents from PostgreSQL, finds those similar to one (same division, within a distance in
 * metres and, unless the time frame is 0, within that many minutes) and stores them.
 */
using System.Collections.Generic;
using System.Linq;
using IncidentReporter.DAL.Models;
using Npgsql;

namespace IncidentReporter.DAL.Repositories
{
    /// <summary>
    /// Holds no state but the connection string. Each public method opens and closes its own
    /// connection, so calls share no transaction.
    /// </summary>
    public class IncidentsRepo
    {
        private readonly string _strConnectionString;

        public IncidentsRepo(string connectionString)
        {
            _strConnectionString = connectionString;
        }

        public IncidentDBO GetIncidentById(int id)
        {
            // Returns null when no row has the id, because FirstOrDefault of an empty list is
            // null.
            return Query("id = @id", new NpgsqlParameter("id", id)).FirstOrDefault();
        }

        /// <summary>
        /// Only incident.Id is read from the incident argument: it excludes the incident itself and
        /// locates its reported_at. Division and coordinates come from the other arguments.
        /// </summary>
        public List<IncidentDBO> FindSimilarIncidents(IncidentDBO incident, int divisionId, double latitude, double longitude, int timeFrame, int locationProximity)
        {
            // This is the haversine distance: 12742000 is twice the Earth's mean radius in metres.
            // For example, 51.5 against 51.5005 at the same longitude gives about 56 m, and 51.51
            // gives about 1112 m. A time frame of 0 skips the time test; otherwise 60 allows 3600
            // seconds either way. So 12:30 against 12:00 (1800 s) passes and 13:01 (3660 s) does
            // not. If the subquery finds no row, the time test is NULL and every row fails it.
            return Query("division_id = @division AND id <> @id " +
                "AND 12742000 * asin(sqrt(power(sin(radians(latitude - @lat) / 2), 2) + cos(radians(@lat)) * cos(radians(latitude)) * power(sin(radians(longitude - @lon) / 2), 2))) <= @proximity " +
                "AND (@timeframe = 0 OR abs(extract(epoch FROM reported_at - (SELECT reported_at FROM incidents WHERE id = @id))) <= @timeframe * 60) ORDER BY id",
                new NpgsqlParameter("division", divisionId), new NpgsqlParameter("id", incident.Id),
                new NpgsqlParameter("lat", latitude), new NpgsqlParameter("lon", longitude),
                new NpgsqlParameter("proximity", locationProximity), new NpgsqlParameter("timeframe", timeFrame));
        }

        /// <summary>
        /// unnest turns the id array into one row per similar incident, each paired with
        /// incidentId. Rows that clash with a unique constraint are skipped and not counted, so
        /// running twice stores a pair once, as ProcessTest checks. An empty list inserts nothing
        /// and returns 0.
        /// </summary>
        public int InsertSimilarIncidents(long incidentId, List<IncidentDBO> incidents)
        {
            using (var objConnection = new NpgsqlConnection(_strConnectionString))
            using (var objCommand = new NpgsqlCommand("INSERT INTO similar_incidents SELECT @incident, unnest(@similar) ON CONFLICT DO NOTHING", objConnection))
            {
                objConnection.Open();
                // In C#'s default unchecked context, this cast wraps an id above int.MaxValue
                // instead of throwing.
                objCommand.Parameters.AddWithValue("incident", (int)incidentId);
                objCommand.Parameters.AddWithValue("similar", incidents.Select(objIncident => objIncident.Id).ToArray());
                return objCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// strWhere is joined into the SQL text as it stands, so callers pass fixed text and supply
        /// every value as a parameter. id is read with GetInt32, which throws on NULL; the other
        /// columns become null through "as".
        /// </summary>
        private List<IncidentDBO> Query(string strWhere, params NpgsqlParameter[] arrParameters)
        {
            var listIncidents = new List<IncidentDBO>();
            using (var objConnection = new NpgsqlConnection(_strConnectionString))
            using (var objCommand = new NpgsqlCommand("SELECT id, division_id, latitude, longitude FROM incidents WHERE " + strWhere, objConnection))
            {
                objConnection.Open();
                objCommand.Parameters.AddRange(arrParameters);
                using (var objReader = objCommand.ExecuteReader())
                {
                    while (objReader.Read())
                    {
                        listIncidents.Add(new IncidentDBO
                        {
                            Id = objReader.GetInt32(0),
                            DivisionId = objReader[1] as int?,
                            Latitude = objReader[2] as double?,
                            Longitude = objReader[3] as double?
                        });
                    }
                }
            }

            return listIncidents;
        }
    }
}
