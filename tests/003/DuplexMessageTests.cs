using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using EPiServer.Trace.Models;
using Xunit;

namespace Tests.P003
{
    public class DuplexMessageTests
    {
        // DuplexServiceCallback.SendToClient names no known types, so its message list is read as
        // a serializer of the declared type alone reads it.
        [Fact]
        public void CallbackMessageListCarriesAVisitorMessage()
        {
            var serializer = new DataContractSerializer(typeof(ObservableCollection<DuplexMessage>));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, new ObservableCollection<DuplexMessage> { new VisitorMessageData { VisitorId = "a", CurrentNodeId = "home" } });
            stream.Position = 0;

            var message = Assert.IsType<VisitorMessageData>(((ObservableCollection<DuplexMessage>)serializer.ReadObject(stream))[0]);
            Assert.Equal("home", message.CurrentNodeId);
        }
    }
}
