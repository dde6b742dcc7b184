/*
 * Checks both CRCs over ASCII 123456789; the length argument 9 excludes the trailing xx.
 */
using System.Text;
using txtTobin;
using Xunit;

public class CrcTests
{
    [Fact]
    public void CheckValuesOf123456789()
    {
        byte[] data = Encoding.ASCII.GetBytes("123456789xx");
        allcrc crc = new allcrc();
        Assert.Equal(0x31C3, crc.crc16_ccitt(data, 9));
        Assert.Equal(0x1556F485u, crc.CRC32Software(data, 9));
    }
}
