/*
 * EventHandler finishes blank and invalid messages unprocessed; Event keeps keys unique and reads
 * them typed.
 */
using System;
using System.Linq;
using System.Text;
using IncidentReporter.DuplicateIncidentDetector.Models;
using NsqSharp;
using Xunit;

namespace IncidentReporter.DuplicateIncidentDetector.Tests
{
    /// <summary>
    /// The test acts as its own message, so each handler call to Finish is counted in _nFinished.
    /// </summary>
    public class EventTest : DatabaseTest, IMessage
    {
        private int _nFinished;

        public byte[] Body { get; private set; }

        void IMessage.Finish()
        {
            _nFinished++;
        }

        [Theory]
        [InlineData(" ")]
        [InlineData("{\"EventArgs\":[{\"Key\":\"IncidentID\",\"Value\":\"2\"}]}")]
        public void BlankAndInvalidMessagesAreFinishedUnprocessed(string strBody)
        {
            // Incidents 1 and 2 sit at the same spot in a detecting division. If the message were
            // processed, a pair would be stored, so an empty Pairs() shows that it was not. The
            // second body differs from ServiceTest's message only in quoting the "2".
            Execute("INSERT INTO divisions VALUES (1, true, 500, 60); INSERT INTO incidents (division_id, latitude, longitude) VALUES (1, 51.5, -0.12), (1, 51.5, -0.12)");
            Body = Encoding.UTF8.GetBytes(strBody);
            new DAL.Events.EventHandler().HandleMessage(this);
            Assert.Equal(1, _nFinished);
            Assert.Equal("", Pairs());
        }

        [Fact]
        public void AddKeepsKeysUniqueAndGetReadsThemTyped()
        {
            // Re-adding "a" moves it after "b" with the new value 3. A missing key gives null from
            // Get and 0 from Get<long>. A boxed int read as long throws InvalidCastException,
            // because unboxing needs the exact type.
            var objEvent = new Event();
            Assert.Null(objEvent.Get("a"));
            objEvent.Add("a", 1);
            objEvent.Add("b", 2L);
            objEvent.Add("a", 3);
            Assert.Equal("b,a", string.Join(",", objEvent.EventArgs.Select(p => p.Key)));
            Assert.Equal(3, objEvent["a"]);
            Assert.Equal(0L, objEvent.Get<long>("c"));
            Assert.Throws<InvalidCastException>(() => objEvent.Get<long>("a"));
        }
    }
}
