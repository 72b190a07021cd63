/*
 * Stand-in for the NsqSharp client, paired with stubs/nsq-server.js: polls the topic's producer for
 * the channel's messages; one whose handling throws is given back, or logged after MaxAttempts.
 */
using System;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace NsqSharp
{
    public interface IHandler
    {
        void HandleMessage(IMessage message);

        void LogFailedMessage(IMessage message);
    }

    public interface IMessage
    {
        byte[] Body { get; }

        void Finish();
    }

    public class Consumer
    {
        private const int MaxAttempts = 5;

        private readonly string _strQuery;
        private IHandler _objHandler;
        private Thread _objThread;
        private volatile bool _bStopping;

        public Consumer(string topic, string channel)
        {
            _strQuery = "?topic=" + topic + "&channel=" + channel;
        }

        public void AddHandler(IHandler handler)
        {
            _objHandler = handler;
        }

        public void ConnectToNsqLookupd(string[] addresses)
        {
            // Only the first producer listed is used, and lookupd is asked just once. The NsqSharp
            // consumer connects to every producer that lookupd lists.
            JToken objProducer = JObject.Parse(new WebClient().DownloadString("http://" + addresses[0] + "/lookup" + _strQuery))["producers"][0];
            string strProducer = "http://" + objProducer["broadcast_address"] + ":" + objProducer["http_port"];
            _objThread = new Thread(() => Receive(strProducer)) { IsBackground = true };
            _objThread.Start();
        }

        public void Stop()
        {
            _bStopping = true;
            _objThread?.Join();
        }

        private void Receive(string strProducer)
        {
            var objClient = new WebClient();
            while (!_bStopping)
            {
                var objMessage = new Message { Body = objClient.DownloadData(strProducer + "/get" + _strQuery) };
                string strId = objClient.ResponseHeaders["X-Id"];
                if (strId == null)
                {
                    Thread.Sleep(100);
                    continue;
                }

                objMessage.Url = strProducer + "/fin?id=" + strId;
                try
                {
                    _objHandler.HandleMessage(objMessage);
                }
                catch (Exception) when (int.Parse(objClient.ResponseHeaders["X-Attempts"]) < MaxAttempts)
                {
                    objClient.UploadString(strProducer + "/req?id=" + strId, "");
                }
                catch (Exception)
                {
                    _objHandler.LogFailedMessage(objMessage);
                    objMessage.Finish();
                }
            }
        }

        private class Message : IMessage
        {
            public byte[] Body { get; set; }

            public string Url { get; set; }

            public void Finish()
            {
                new WebClient().UploadString(Url, "");
            }
        }
    }
}
