/*
 * Reads a division's duplicate-detection settings from PostgreSQL.
 */
using IncidentReporter.DAL.Models;
using Npgsql;

namespace IncidentReporter.DAL.Repositories
{
    /// <summary>
    /// Each call opens its own connection, reads at most one divisions row and closes the
    /// connection again.
    /// </summary>
    public class DivisionsRepo
    {
        private readonly string _strConnectionString;

        public DivisionsRepo(string connectionString)
        {
            _strConnectionString = connectionString;
        }

        public DivisionDBO GetDivisionById(int id)
        {
            using (var objConnection = new NpgsqlConnection(_strConnectionString))
            using (var objCommand = new NpgsqlCommand("SELECT duplicate_detection, duplicate_detection_location_proximity, duplicate_detection_time_frame FROM divisions WHERE id = @id", objConnection))
            {
                objConnection.Open();
                objCommand.Parameters.AddWithValue("id", id);
                using (var objReader = objCommand.ExecuteReader())
                {
                    // No matching row gives null rather than an empty object. Each column is read
                    // with "as", so a database NULL becomes a null property instead of throwing.
                    // The case "(1, true, NULL, 60)" in ProcessTest, for example, gives a null
                    // DuplicateDetectionLocationProximity.
                    return !objReader.Read() ? null : new DivisionDBO
                    {
                        DuplicateDetection = objReader[0] as bool?,
                        DuplicateDetectionLocationProximity = objReader[1] as int?,
                        DuplicateDetectionTimeFrame = objReader[2] as int?
                    };
                }
            }
        }
    }
}
