/*
 * Decides whether one incident has possible duplicates and stores them. Run loads the incident and
 * its division, and it ends with a debug log at the first failed check: missing incident, missing
 * division, detection off, or no proximity. It then asks the incidents repository for similar
 * incidents in the same division near the incident's coordinates within the division's time frame,
 * and inserts any it finds against the incident.
 */
using System.Collections.Generic;
using System.Configuration;
using IncidentReporter.DAL.Repositories;

namespace IncidentReporter.DuplicateIncidentDetector.DAL.Events
{
    public class Process
    {
        private NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public void Run(long incidentId)
        {
            //Get the Incident.
            string strConnectionString = ConfigurationManager.AppSettings["CONNECTION_STRING"];
            // Both repositories share the connection string read from appSettings, and each call
            // builds fresh repository objects.
            var incidentsRepo = new IncidentsRepo(strConnectionString);
            var divisionsRepo = new DivisionsRepo(strConnectionString);

            IncidentReporter.DAL.Models.IncidentDBO objDbIncident = incidentsRepo.GetIncidentById((int)incidentId);
            if(objDbIncident == null)
            {
                _logger.Debug("No incident found with given id " + incidentId);
                //End.
                return;
            }

            //Get the division.
            IncidentReporter.DAL.Models.DivisionDBO objDivision = divisionsRepo.GetDivisionById(objDbIncident.DivisionId.Value);
            if(objDivision == null)
            {
                _logger.Debug("No division found with given id " + objDbIncident.DivisionId);
                //End.
                return;
            }

            //Check if duplicate detection is turned on.
            if(objDivision.DuplicateDetection != true)
            {
                _logger.Debug("Duplicate detection is turned off.");
                //End.
                return;
            }

            //Check if the LocationProximity attribute is set.
            if ((objDivision.DuplicateDetectionLocationProximity == null) || (objDivision.DuplicateDetectionLocationProximity == 0))
            {
                _logger.Debug("LocationProximity is not defined.");
                //End.
                return;
            }

            //Find similar incidents.
            int nTimeFrame = objDivision.DuplicateDetectionTimeFrame.GetValueOrDefault();
            int nLocationProximity = objDivision.DuplicateDetectionLocationProximity.Value;
            List<IncidentReporter.DAL.Models.IncidentDBO> listIncidents = incidentsRepo.FindSimilarIncidents(objDbIncident, objDbIncident.DivisionId.Value, objDbIncident.Latitude.Value, objDbIncident.Longitude.Value, nTimeFrame, nLocationProximity);
            if((listIncidents == null) || (listIncidents.Count == 0))
            {
                _logger.Debug("No similar incidents found.");
                //End.
                return;
            }

            //Insert similar incidents.
            int SimilarIncidentCount = incidentsRepo.InsertSimilarIncidents(incidentId, listIncidents);
            _logger.Debug("No of similar incidents = " + SimilarIncidentCount);
        }
    }
}
