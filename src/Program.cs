/*
 * Entry point that hands control to the Topshelf service setup.
 */
using Topshelf;

namespace IncidentReporter.DuplicateIncidentDetector
{
    public class Program
    {
        public static void Main(string[] args)
        {
            ConfigureService.Configure();
        }
    }
}
