/*
 * One row of the incidents table: its division and place.
 */
namespace IncidentReporter.DAL.Models
{
    public class IncidentDBO
    {
        public int Id { get; set; }

        public int? DivisionId { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }
    }
}
