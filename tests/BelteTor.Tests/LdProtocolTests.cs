using System.Threading;
using UsbHidDevice;
using Xunit;

namespace BelteTor.Tests {
    public class LdProtocolTests {
        [Fact]
        public void PollingRateIsReadFromTheReplyOfItsCommand() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = (byte[])req.Clone();
                    rsp[10] = 0xE8; rsp[11] = 0x03;
                    return rsp;
                };
                var hid = new LdUsbHidDevice { Handle = FakeHidDevice.Handle };
                hid.InitHidUsbController(report => { });
                int rate = 0;
                try {
                    Assert.True(hid.GetDevicePollingRate(0, 0, ref rate));
                } finally {
                    hid.Free();
                }
                Assert.Equal(1000, rate);
                Assert.Equal(0x11, dev.Written[0][7]);
            }
        }
    }
}
