/*
 * Checks that SerialName takes the COM port out of a device's display name.
 */
using Xunit;
using our_r_er1_make;

/// <summary>-d_usb: the port that bossac flashes.</summary>
public class SerialNameTests
{
    [Fact]
    public void 从设备名取COM端口()
    {
        Assert.Equal("COM7", new SerialName("USB 串行设备 (COM7)", 端口类型.大USB下载).Port);
        // A name with no COM port gives an empty string, not null.
        Assert.Equal("", new SerialName("Arduino Due", 端口类型.大USB正常).Port);
    }
}
