/*
 * Receives each NSQ message, decodes its UTF-8 body as a JSON event, reads the IncidentID argument
 * and runs the duplicate check for it. Every path finishes the message, including blank bodies and
 * failures, which are only logged.
 */
using System;
using System.Text;
using NsqSharp;
using Newtonsoft.Json;
using NLog;
using IncidentReporter.DuplicateIncidentDetector.Models;

namespace IncidentReporter.DuplicateIncidentDetector.DAL.Events
{
    public class EventHandler : IHandler
    {
        private Logger _logger = LogManager.GetCurrentClassLogger();

        public void HandleMessage(IMessage message)
        {
            var nullobject = new object();

            lock (nullobject)
            {
                _logger.Info("### Start Event Execution ###");


                var body = Encoding.UTF8.GetString(message.Body);
                // Blank bodies are finished without processing, so they are not redelivered.
                if (string.IsNullOrWhiteSpace(body))
                {
                    message.Finish();
                    return;
                }

                _logger.Info(string.Format("Message : {0}", body));

                Event objEvent = null;

                try
                {
                    objEvent = JsonConvert.DeserializeObject<Event>(body);

                    // A missing IncidentID gives 0 through Get<long>. Json.NET stores whole
                    // numbers as long, which the unboxing needs.
                    long nIncidentId = objEvent.Get<long>("IncidentID");
                    _logger.Debug("Incident ID : " + nIncidentId);

                    var process = new Process();
                    process.Run(nIncidentId);
                }
                catch (Exception objException)
                {
                    _logger.Error(objException);
                    _logger.Info("### End Event Execution ###");
                }

                // Finishing after the catch means a failed run is not requeued, and the error log
                // is its only trace.
                message.Finish();
            }
        }

        public void LogFailedMessage(IMessage message)
        {
            _logger.Error(message);
        }
    }
}
