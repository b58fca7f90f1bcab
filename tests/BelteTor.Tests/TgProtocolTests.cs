/*
 * Checks TgUsbHidDevice against a FakeHidDevice that records every report written in Written and
 * answers each one through its Reply callback, with any extra reports queued in Input read before
 * the reply. Each test sets Reply, opens a controller on the fake's handle, calls one or more
 * commands, frees the controller in a finally block, then checks both the values parsed from the
 * replies and the bytes of the requests sent. The fake is reached through a static handle, so
 * every test sits in the "FakeHid" collection, which xUnit runs one test at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UsbHidDevice;
using Xunit;

namespace BelteTor.Tests {
    /// <summary>
    /// The Tg protocol (TgUsbHidDevice over HidControl.TgHidUsb feature reports): 65-byte reports,
    /// byte 1 the target with the status in its low nibble, byte 2 the length, byte 3 the class,
    /// byte 4 the command (0x80 for a read), byte 5 the profile, the payload from byte 7. The
    /// controller is set up as TgDeviceBase does: wired devices with the command delay only,
    /// dongles with their send and busy-poll counts.
    /// </summary>
    [Collection("FakeHid")]
    public class TgProtocolTests {
        /// <summary>
        /// Status codes as the controller reads them from the low nibble of byte 1: BUSY makes it
        /// read again, READY ends the exchange with success, ERROR makes it send again, and
        /// NOTSUPPORT fails at once.
        /// </summary>
        private const int BUSY = 1, READY = 2, ERROR = 3, NOTSUPPORT = 5;

        /// <summary>
        /// A reply starts as a copy of the request, so the length, class, command and profile bytes
        /// echo back unless a test overwrites them; only the low nibble of byte 1 changes, so a
        /// request byte 1 of 0x30 answered READY becomes 0x32.
        /// </summary>
        private static byte[] Status(byte[] req, int status) {
            byte[] rsp = (byte[])req.Clone();
            rsp[1] = (byte)((req[1] & 0xF0) | status);
            return rsp;
        }

        /// <summary>
        /// With setCounts above zero the controller is set up in the dongle form, sending each
        /// command up to setCounts times (the tests with 2 and 3 check this); with zero it takes
        /// the wired form. Every caller must Free the result, which the tests do in finally.
        /// </summary>
        private static TgUsbHidDevice Open(int setCounts = 0) {
            var hid = new TgUsbHidDevice { Handle = FakeHidDevice.Handle };
            if (setCounts > 0) hid.InitHidUsbController(setCounts, 30, 0);
            else hid.InitHidUsbController(0);
            return hid;
        }

        // ---- the exchange ----

        [Fact]
        public void BusyIsPolledUntilReadyAndTheActiveProfileReadFromByte5() {
            using (var dev = new FakeHidDevice()) {
                // The BUSY report is queued before READY is returned, so the controller's first
                // read sees BUSY and must poll again to reach the reply carrying profile 3 in byte
                // 5.
                dev.Reply = req => {
                    dev.Input.Add(Status(req, BUSY));
                    byte[] rsp = Status(req, READY);
                    rsp[5] = 3;
                    return rsp;
                };
                var hid = Open();
                byte profile = 0;
                try {
                    Assert.True(hid.GetProfileActive(ref profile));
                } finally {
                    hid.Free();
                }
                Assert.Equal(3, profile);
                // Polling reads again without writing, so BUSY costs no second request.
                Assert.Single(dev.Written);
                // Bytes 3 and 4 are class 5 and command 0x83, the read form (0x80 added) of the
                // 0x03 that SetProfileActive sends.
                Assert.Equal(new byte[] { 5, 0x83 }, dev.Written[0].Skip(3).Take(2));
            }
        }

        [Fact]
        public void AnErrorStatusSendsTheCommandAgain() {
            using (var dev = new FakeHidDevice()) {
                int sends = 0;
                // The first send is answered ERROR and every later one READY; with a send count of
                // 2 the controller resends once and succeeds.
                dev.Reply = req => Status(req, ++sends == 1 ? ERROR : READY);
                var hid = Open(2);
                try {
                    Assert.True(hid.SetProfileActive(2));
                } finally {
                    hid.Free();
                }
                Assert.Equal(2, dev.Written.Count);
                // The resent report is byte for byte the first one.
                Assert.Equal(dev.Written[0], dev.Written[1]);
            }
        }

        [Fact]
        public void NotSupportedFailsWithoutSendingAgain() {
            using (var dev = new FakeHidDevice()) {
                // NOTSUPPORT on every reply; a send count of 3 still leaves only one write.
                dev.Reply = req => Status(req, NOTSUPPORT);
                var hid = Open(3);
                try {
                    Assert.False(hid.SetProfileActive(2));
                } finally {
                    hid.Free();
                }
                Assert.Single(dev.Written);
            }
        }

        [Fact]
        public void NoReplySendsAgainUpToTheCountThenFails() {
            // No Reply is set, so no request is answered; with a send count of 2 the read fails
            // after exactly two writes.
            using (var dev = new FakeHidDevice()) {
                var hid = Open(2);
                byte profile = 0;
                try {
                    Assert.False(hid.GetProfileActive(ref profile));
                } finally {
                    hid.Free();
                }
                Assert.Equal(2, dev.Written.Count);
            }
        }

        [Fact]
        public void ReportIdAndChecksumGoIntoTheRequest() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => Status(req, READY);
                var hid = Open();
                // ReportId goes into byte 0 of each request and IsCheckCRC adds a checksum byte,
                // checked below only through the sum of the whole report.
                hid.ReportId = 6;
                hid.IsCheckCRC = true;
                try {
                    Assert.True(hid.SetProfileActive(2));
                } finally {
                    hid.Free();
                }
                Assert.Equal(6, dev.Written[0][0]);
                // The checksum byte makes all 65 bytes sum to 0x55.
                Assert.Equal(0x55, dev.Written[0].Sum(b => b) & 0xFF);
            }
        }

        // ---- device ----

        [Fact]
        public void FirmwareVersionIsReadAsThreeBytesOfTheDeviceClass() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = Status(req, READY);
                    // The version is taken from payload bytes 7, 8 and 9.
                    rsp[7] = 1; rsp[8] = 0x02; rsp[9] = 0x35;
                    return rsp;
                };
                var hid = Open();
                byte[] ver = new byte[8];
                try {
                    Assert.True(hid.GetFirmwareVer(ref ver));
                } finally {
                    hid.Free();
                }
                Assert.Equal(new byte[] { 1, 0x02, 0x35 }, ver.Take(3));
                // Bytes 2 to 4 of the request: length 3, class 0, command 0x80, a read of command
                // 0.
                Assert.Equal(new byte[] { 3, 0, 0x80 }, dev.Written[0].Skip(2).Take(3));
            }
        }

        [Fact]
        public void SerialNumberFillsSixteenBytesOfTheReport() {
            // The report used to be 17 bytes, too short for the 16 serial bytes from byte 7.
            byte[] serial = Encoding.ASCII.GetBytes("AB12CD34EF56GH78");
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = Status(req, READY);
                    // The serial fills payload bytes 7 to 22; a 65-byte report leaves room for it.
                    Array.Copy(serial, 0, rsp, 7, 16);
                    return rsp;
                };
                var hid = Open();
                byte[] sn = new byte[128];
                try {
                    Assert.True(hid.GetSN(ref sn));
                } finally {
                    hid.Free();
                }
                Assert.Equal(serial, sn.Take(16));
                // Request length 0x10 for the 16 serial bytes, class 0, command 0x82.
                Assert.Equal(new byte[] { 0x10, 0, 0x82 }, dev.Written[0].Skip(2).Take(3));
            }
        }

        [Fact]
        public void WirelessStatusFillsABufferOfTheReplysLength() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = Status(req, READY);
                    // The reply's length byte is set to 4, and the controller copies that many
                    // payload bytes into the caller's buffer.
                    rsp[2] = 4;
                    new byte[] { 1, 1, 0x12, 0x34 }.CopyTo(rsp, 7);
                    return rsp;
                };
                var hid = Open();
                byte[] status = new byte[4];
                try {
                    Assert.True(hid.GetWirelessConnectStatus(ref status, status.Length));
                } finally {
                    hid.Free();
                }
                Assert.Equal(new byte[] { 1, 1, 0x12, 0x34 }, status);
            }
        }

        // ---- profiles ----

        [Fact]
        public void ProfileSwitchSendsTheProfileInByte5AndZeroAsOne() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => Status(req, READY);
                var hid = Open();
                try {
                    Assert.True(hid.SetProfileActive(0));
                } finally {
                    hid.Free();
                }
                // Class 5, command 0x03, then profile 1 in byte 5 for an argument of 0.
                Assert.Equal(new byte[] { 5, 0x03, 1 }, dev.Written[0].Skip(3).Take(3));
            }
        }

        [Fact]
        public void ProfileNameIsReadInChunksOf48() {
            // Name bytes 1 to 60, longer than one 48-byte chunk, so the read needs two chunk
            // requests.
            byte[] name = Enumerable.Range(1, 60).Select(i => (byte)i).ToArray();
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = Status(req, READY);
                    // A request with 0 in byte 7 asks for the size, answered 60 in byte 7; any
                    // other carries an offset in byte 8 and gets length minus 2 name bytes from
                    // that offset, placed from byte 9.
                    if (req[7] == 0) rsp[7] = (byte)name.Length;
                    else Array.Copy(name, req[8], rsp, 9, req[2] - 2);
                    return rsp;
                };
                var hid = Open();
                byte[] buf = new byte[121];
                uint total;
                try {
                    total = hid.GetProfileName(2, ref buf, buf.Length);
                } finally {
                    hid.Free();
                }
                Assert.Equal(60u, total);
                Assert.Equal(name, buf.Take(60));
                // One size query and two chunks: 48 bytes at offset 0 (length 50), then 12 at
                // offset 48 (length 14), 48 + 12 = 60.
                Assert.Equal(3, dev.Written.Count);
                // The size query goes out as class 5, command 0x84 with profile 2 in byte 5.
                Assert.Equal(new byte[] { 5, 0x84, 2 }, dev.Written[0].Skip(3).Take(3));
                Assert.Equal(new byte[] { 50, 0 }, new[] { dev.Written[1][2], dev.Written[1][8] });
                Assert.Equal(new byte[] { 14, 48 }, new[] { dev.Written[2][2], dev.Written[2][8] });
            }
        }

        [Fact]
        public void ANameLongerThanTheBufferIsReadUpToTheBufferEnd() {
            byte[] name = Enumerable.Range(1, 60).Select(i => (byte)i).ToArray();
            using (var dev = new FakeHidDevice()) {
                // Only the requests a full read needs are answered: one more fails the read.
                dev.Reply = req => {
                    // Any fourth request in a batch gets no reply, so reading past three requests
                    // would fail the test rather than go unnoticed.
                    if (dev.Written.Count > 3) return null;
                    byte[] rsp = Status(req, READY);
                    // Class 5 requests are profile-name reads laid out as above; the macro-name
                    // reads sit one byte later, with the size in byte 8, the offset in byte 9,
                    // data from byte 10 and length minus 3 data bytes.
                    if (req[3] == 5) {
                        if (req[7] == 0) rsp[7] = (byte)name.Length;
                        else Array.Copy(name, req[8], rsp, 9, req[2] - 2);
                    } else {
                        if (dev.Written.Count == 1) rsp[8] = (byte)name.Length;
                        else Array.Copy(name, req[9], rsp, 10, req[2] - 3);
                    }
                    return rsp;
                };
                var hid = Open();
                // Buffers of 50 bytes hold one 48-byte chunk and 2 bytes of the second.
                byte[] profileName = new byte[50], macroName = new byte[50];
                try {
                    // The full name size 60 is returned even though only 50 bytes fit.
                    Assert.Equal(60u, hid.GetProfileName(2, ref profileName, profileName.Length));
                    Assert.Equal(3, dev.Written.Count);
                    // Cleared so the macro-name read is counted from its own first request, which
                    // the reply's Count == 1 check also relies on.
                    dev.Written.Clear();
                    Assert.Equal(60, hid.GetMacroName(1, ref macroName, (uint)macroName.Length));
                } finally {
                    hid.Free();
                }
                Assert.Equal(name.Take(50), profileName);
                Assert.Equal(name.Take(50), macroName);
                Assert.Equal(3, dev.Written.Count);
            }
        }

        // ---- keys ----

        [Fact]
        public void KeyAssignmentSendsKeyLayerFunctionAndData() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => Status(req, READY);
                var hid = Open();
                try {
                    Assert.True(hid.SetKeyAssign(0, 0x2A, 1, 0x10, new byte[] { 1, 2, 3, 4, 5 }, 5));
                } finally {
                    hid.Free();
                }
                // Length 8 (3 bytes plus 5 data bytes), class 1, command 0x03, byte 5 holds 1 for
                // the first argument 0, then key 0x2A in byte 7, layer 1, function 0x10 and the
                // five data bytes.
                Assert.Equal(new byte[] { 8, 1, 0x03, 1, 0, 0x2A, 1, 0x10, 1, 2, 3, 4, 5 }, dev.Written[0].Skip(2).Take(13));
            }
        }

        [Fact]
        public void KeyAssignmentsOfSeveralKeysAreReadFromTheirRecords() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = Status(req, READY);
                    for (int i = 0; i < 2; i++) {
                        // Each key's reply record is 8 bytes from byte 7: the function in its
                        // third byte and five data bytes after it.
                        rsp[9 + i * 8] = (byte)(0x20 + i);
                        for (int k = 0; k < 5; k++) rsp[10 + i * 8 + k] = (byte)(i * 10 + k);
                    }
                    return rsp;
                };
                var hid = Open();
                byte[] funcs = new byte[2], data = new byte[10];
                try {
                    Assert.True(hid.GetKeyAssignMulti(1, new byte[] { 0x04, 0x05 }, 1, ref funcs, ref data));
                } finally {
                    hid.Free();
                }
                Assert.Equal(new byte[] { 0x20, 0x21 }, funcs);
                // The data of both keys is packed five bytes per key, in key order.
                Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 10, 11, 12, 13, 14 }, data);
                byte[] req0 = dev.Written[0];
                // Length 16 for two 8-byte records, class 1, command 0x88, byte 5 the value 1
                // passed as the second argument.
                Assert.Equal(new byte[] { 16, 1, 0x88, 1 }, req0.Skip(2).Take(4));
                // Each request record starts with the key code and then the layer.
                Assert.Equal(new byte[] { 0x04, 1, 0x05, 1 }, new[] { req0[7], req0[8], req0[15], req0[16] });
            }
        }

        // ---- lighting ----

        [Fact]
        public void LedEffectSendsRegionEffectFlagSpeedAndColours() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => Status(req, READY);
                var hid = Open();
                var colours = new List<byte> { 255, 0, 0, 0, 0, 255 };
                try {
                    Assert.True(hid.SetLedEffect(1, 2, 4, 0, 3, colours));
                } finally {
                    hid.Free();
                }
                // Length 11 (5 bytes plus 6 colour bytes), class 3, command 0x02, 1 and 0 in bytes
                // 5 and 6, then region 2, effect 4, flag 0, speed 3, the count 2 of three-byte
                // colours, and the colours.
                Assert.Equal(new byte[] { 11, 3, 0x02, 1, 0, 2, 4, 0, 3, 2, 255, 0, 0, 0, 0, 255 }, dev.Written[0].Skip(2).Take(16));
            }
        }

        [Fact]
        public void LedEffectAndBrightnessAreReadFromTheirReplies() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = Status(req, READY);
                    // Command 0x82 is the effect read; brightness set and read share the other
                    // branch, whose byte 8 only the read uses.
                    if (req[4] == 0x82) {
                        // Effect, flag and speed in bytes 8 to 10, one colour counted in byte 11
                        // and its three bytes from byte 12.
                        rsp[8] = 4; rsp[9] = 1; rsp[10] = 3; rsp[11] = 1;
                        rsp[12] = 10; rsp[13] = 20; rsp[14] = 30;
                    } else {
                        rsp[8] = 80;
                    }
                    return rsp;
                };
                var hid = Open();
                byte effect = 0, flag = 0, speed = 0, level = 0;
                var colours = new List<byte>();
                try {
                    Assert.True(hid.GetLedEffect(1, 2, ref effect, ref flag, ref speed, ref colours));
                    Assert.True(hid.SetLedBrigtness(1, 2, 80));
                    Assert.True(hid.GetLedBrigtness(1, 2, ref level));
                } finally {
                    hid.Free();
                }
                Assert.Equal(new byte[] { 4, 1, 3 }, new[] { effect, flag, speed });
                Assert.Equal(new byte[] { 10, 20, 30 }, colours);
                Assert.Equal(80, level);
                // The brightness write is the second request: class 3, command 0x03, 1 and 0,
                // region 2, level 80.
                Assert.Equal(new byte[] { 3, 0x03, 1, 0, 2, 80 }, dev.Written[1].Skip(3).Take(6));
            }
        }

        // ---- macros ----

        [Fact]
        public void MacroDataIsReadInChunksOf48AfterItsSize() {
            // (CreatMacro, the write, cannot load under Mono: it calls DeviceBase.DebugString.)
            byte[] macro = Enumerable.Range(0, 50).Select(i => (byte)(i + 100)).ToArray();
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = Status(req, READY);
                    // Byte 9 of 0 marks the size query, answered 50 in byte 9; chunk requests
                    // carry a big-endian offset in bytes 10 and 11 and get length minus 5 bytes
                    // from byte 12.
                    if (req[9] == 0) rsp[9] = (byte)macro.Length;
                    else Array.Copy(macro, req[10] << 8 | req[11], rsp, 12, req[2] - 5);
                    return rsp;
                };
                var hid = Open();
                uint size = 0;
                byte[] data;
                try {
                    data = hid.ReadMacroData(3, ref size);
                } finally {
                    hid.Free();
                }
                Assert.Equal(50u, size);
                Assert.Equal(macro, data);
                Assert.Equal(3, dev.Written.Count);
                // The size query: class 6, command 0x85, two zero bytes, macro 3 in byte 7.
                Assert.Equal(new byte[] { 6, 0x85, 0, 0, 3 }, dev.Written[0].Skip(3).Take(5));
                // The last chunk has length 7 for the remaining 2 bytes, the total size 50
                // big-endian in bytes 8 and 9, and offset 48 in bytes 10 and 11.
                Assert.Equal(new byte[] { 7, 0, 50, 0, 48 }, new[] { dev.Written[2][2], dev.Written[2][8], dev.Written[2][9], dev.Written[2][10], dev.Written[2][11] });
            }
        }

        // ---- key travel ----

        [Fact]
        public void RapidTriggerSendsOneRecordPerKeyWithBigEndianTravels() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => Status(req, READY);
                var hid = Open();
                try {
                    Assert.True(hid.SetRTTrigger(new byte[] { 5, 6 }, new ushort[] { 0x0102, 0x0304, 0x0506 }));
                } finally {
                    hid.Free();
                }
                // Length 14 for two 7-byte records, class 13, command 0x03.
                Assert.Equal(new byte[] { 14, 13, 0x03 }, dev.Written[0].Skip(2).Take(3));
                // Each record is the key code followed by the three travels, each sent high byte
                // first: 0x0102 as 1, 2.
                Assert.Equal(new byte[] { 5, 1, 2, 3, 4, 5, 6, 6, 1, 2, 3, 4, 5, 6 }, dev.Written[0].Skip(7).Take(14));
            }
        }

        [Fact]
        public void SingleTriggerTravelsAreReadFromTheKeyRecords() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = Status(req, READY);
                    // Reply records are 3 bytes from byte 7, the travel big-endian in the last
                    // two: 0x012C is 300 and 0x0064 is 100.
                    rsp[8] = 0x01; rsp[9] = 0x2C;
                    rsp[11] = 0x00; rsp[12] = 0x64;
                    return rsp;
                };
                var hid = Open();
                ushort[] travels = new ushort[2];
                try {
                    Assert.True(hid.GetSingleTrigger(new byte[] { 5, 6 }, ref travels));
                } finally {
                    hid.Free();
                }
                Assert.Equal(new ushort[] { 300, 100 }, travels);
                // Length 6 for two 3-byte records, class 13, command 0x82, zeros in bytes 5 and 6,
                // then each key code followed by two zero travel bytes.
                Assert.Equal(new byte[] { 6, 13, 0x82, 0, 0, 5, 0, 0, 6 }, dev.Written[0].Skip(2).Take(9));
            }
        }

        [Fact]
        public void AKeyTravelBatchLargerThanTheReportIsNotSent() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => Status(req, READY);
                var hid = Open();
                ushort[] travels = new ushort[20];
                try {
                    // Twenty 3-byte records make 60 payload bytes, but a 65-byte report has only
                    // 58 from byte 7, so the read fails before anything is written.
                    Assert.False(hid.GetSingleTrigger(new byte[20], ref travels));
                } finally {
                    hid.Free();
                }
                Assert.Empty(dev.Written);
            }
        }
    }
}
