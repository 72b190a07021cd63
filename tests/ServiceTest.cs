/*
 * The job: the started service stores the incidents similar to a published one; stopped, no more.
 */
using System.Net;
using System.Threading;
using Xunit;

namespace IncidentReporter.DuplicateIncidentDetector.Tests
{
    public class ServiceTest : DatabaseTest
    {
        [Fact]
        public void PublishedIncidentIsStoredWithItsSimilarIncidents()
        {
            string strInsert = "INSERT INTO incidents (division_id, latitude, longitude) VALUES (1, 51.5007, -0.1246)";
            Execute("INSERT INTO divisions VALUES (1, true, 500, 60); " + strInsert + ", (1, 51.501, -0.124), (1, 51.5012, -0.1242)");
            var objService = new Service();
            objService.Start();
            Publish(2);
            for (int nWait = 0; nWait < 100 && Pairs() == ""; nWait++)
            {
                Thread.Sleep(100);
            }

            objService.Stop();
            // Inserted only now, so that a later run that gets this message finds no incident 4.
            Execute(strInsert);
            Publish(4);
            Thread.Sleep(500);
            Assert.Equal("2:1,2:3", Pairs());
        }

        private static void Publish(int nIncidentId)
        {
            new WebClient().UploadString("http://127.0.0.1:4161/pub?topic=incidents-test", "{\"EventArgs\":[{\"Key\":\"IncidentID\",\"Value\":" + nIncidentId + "}]}");
        }
    }
}
