/*
 * A division's duplicate-detection settings: on or off, distance in metres, time frame in minutes.
 */
namespace IncidentReporter.DAL.Models
{
    public class DivisionDBO
    {
        public bool? DuplicateDetection { get; set; }

        public int? DuplicateDetectionLocationProximity { get; set; }

        public int? DuplicateDetectionTimeFrame { get; set; }
    }
}
