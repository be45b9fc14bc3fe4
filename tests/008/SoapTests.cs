using System.Xml.Linq;
using ComponentArt.Win.DataVisualization.Data.Soap;
using Xunit;

namespace Tests.P008
{
    // Part 008's SOAP reply parsing: a simple return value arrives as its text.
    public class SoapTests
    {
        [Fact]
        public void ASimpleReturnValueArrivesUnescaped()
        {
            var response = new SoapMethodResponse(XElement.Parse("<GetDataResponse xmlns='urn:p008'><GetDataResult>1 &lt; 2 &amp; 3</GetDataResult></GetDataResponse>"));
            Assert.Equal("GetData", response.MethodName);
            Assert.Equal("1 < 2 & 3", response.ReturnValue);
        }
    }
}
