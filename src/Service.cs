/*
 * Hosts the detector as a Windows service through Topshelf and, on start, subscribes to an NSQ
 * topic so that each message goes to EventHandler. Service names and queue settings come from
 * appSettings, and Stop halts the consumer that Start created.
 */
using Topshelf;
using System.Configuration;
using NsqSharp;
using IncidentReporter.DuplicateIncidentDetector.DAL.Events;

namespace IncidentReporter.DuplicateIncidentDetector
{
    public class ConfigureService
    {
        internal static void Configure()
        {
            // HostFactory.Run blocks until the service or console host ends, so Main returns only
            // after shutdown.
            HostFactory.Run(configure =>
            {
                configure.Service<Service>(service =>
                {
                    service.ConstructUsing(s => new Service());
                    service.WhenStarted(s => s.Start());
                    service.WhenStopped(s => s.Stop());
                });

                configure.RunAsLocalSystem();

                configure.SetServiceName(ConfigurationManager.AppSettings["SERVICE_NAME"]);
                configure.SetDisplayName(ConfigurationManager.AppSettings["SERVICE_DISPLAY_NAME"]);
                configure.SetDescription(ConfigurationManager.AppSettings["SERVICE_DESCRIPTION"]);
            });
        }
    }

    public class Service
    {
        private Consumer _objConsumer = null;

        public Service()
        {
        }

        public void Start()
        {
            string strTopicName = ConfigurationManager.AppSettings["TOPIC_NAME"];
            string strChanelName = ConfigurationManager.AppSettings["CHANNEL_NAME"];
            string strHostAddress = ConfigurationManager.AppSettings["HOST_ADDRESS"];

            // The handler is registered before connecting, so messages that arrive once lookup
            // finds producers already have somewhere to go.
            _objConsumer = new Consumer(strTopicName, strChanelName);
            _objConsumer.AddHandler(new EventHandler());
            _objConsumer.ConnectToNsqLookupd(new string[] { strHostAddress });
        }

        public void Stop()
        {
            // Guards against Stop being called when Start never created the consumer.
            if (_objConsumer != null)
            {
                _objConsumer.Stop();
            }
        }
    }
}
