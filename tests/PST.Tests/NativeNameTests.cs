/*
 * Checks that ParameterReader.AttributeName gives the AttributeName element's text when the
 * fragment has one, else the Parameter's name attribute.
 */
using PST;
using Xunit;

namespace PST.Tests
{
  public class NativeNameTests
  {
    [Fact]
    public void NameComesFromAttributeNameElseFromTheParameterNameAttribute()
    {
      string withElement = "<commonSA:Parameter xmlns:commonSA=\"urn:test\" name=\"Op\">\n<commonSA:Value>1</commonSA:Value>\n<commonSA:AttributeName>Operation</commonSA:AttributeName>\n</commonSA:Parameter>";
      // The same fragment minus the AttributeName element.
      string withoutElement = "<commonSA:Parameter xmlns:commonSA=\"urn:test\" name=\"Op\">\n<commonSA:Value>1</commonSA:Value>\n</commonSA:Parameter>";

      Assert.Equal("Operation", new ParameterReader(withElement).AttributeName());
      Assert.Equal("Op", new ParameterReader(withoutElement).AttributeName());
    }
  }
}
