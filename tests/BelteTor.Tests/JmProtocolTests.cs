using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UsbHidDevice;
using Xunit;

namespace BelteTor.Tests {
    /// <summary>
    /// The Jm protocol (JmUsbHidDevice over HidControl.LdHidUsb): report 0x09, the command in
    /// byte 1 (0x80 for a read), values from byte 6; settings in the device memory. The addresses
    /// are those the callers read: key records at 0x60 + 4 * (key - 1) (JmButtonToTogran), the Fn
    /// layer at +512 (JmKeyboard), the LED index at 0x2130 with 32-byte blocks from 0x2160
    /// (JmKeyboard.GetLedEffect), the report rate at 0x24C0.
    /// </summary>
    [Collection("FakeHid")]
    public class JmProtocolTests {
        /// <summary>The device side: memory, macro store and active profile behind the commands.</summary>
        private sealed class JmMemory {
            /// <summary>
            /// 64 KiB, so any 16-bit address from bytes 6 and 7 is in range.
            /// </summary>
            public readonly byte[] Memory = new byte[0x10000];
            /// <summary>
            /// Four 1024-byte macro slots, with the slot number taken from byte 6.
            /// </summary>
            public readonly byte[] Macros = new byte[4 * 1024];
            public byte Profile;

            /// <summary>
            /// Every command is echoed. Only the five cases below touch the device state; any other
            /// command comes back unchanged.
            /// </summary>
            public byte[] Reply(byte[] req) {
                byte[] rsp = (byte[])req.Clone();
                // The address is little-endian in bytes 6 and 7, so 0x24C0 arrives as 0xC0, 0x24.
                // Only the 0x85 and 0x05 cases use it.
                int addr = req[6] | req[7] << 8;
                switch (req[1]) {
                    case 0x84: rsp[6] = Profile; break;
                    case 0x04: Profile = req[6]; break;
                    // Read: the length is in byte 8 and the data goes back from byte 9. A length
                    // reaching past the frame throws, so a request that is too long fails the
                    // test.
                    case 0x85: Array.Copy(Memory, addr, rsp, 9, req[8]); break;
                    case 0x05: Array.Copy(req, 9, Memory, addr, req[8]); break;
                    // Macro write: slot in byte 6, offset little-endian in bytes 7 and 8, length
                    // in byte 9, data from byte 10. For example, slot 2 at offset 0x40 lands at 2
                    // * 1024 + 64 = 2112.
                    case 0x07: Array.Copy(req, 10, Macros, req[6] * 1024 + (req[7] | req[8] << 8), req[9]); break;
                }
                return rsp;
            }
        }

        private static JmUsbHidDevice Open(FakeHidDevice dev, Action<byte[]> notification = null, bool isDongle = false, byte devType = 1) {
            var hid = new JmUsbHidDevice { Handle = FakeHidDevice.Handle };
            hid.InitHidUsbController(notification ?? (r => { }), isDongle);
            hid.SetDevType(devType);
            return hid;
        }

        // ---- device ----

        [Fact]
        public void FirmwareVersionIsAskedWithTheReport8FrameAndComesHighByteFirst() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = (byte[])req.Clone();
                    rsp[6] = 0x01; rsp[7] = 0x23;
                    return rsp;
                };
                var hid = Open(dev);
                byte[] ver = new byte[2];
                try {
                    Assert.True(hid.GetFirmwareVer(ref ver));
                } finally {
                    hid.Free();
                }
                // Byte 6 of the reply goes into ver[0].
                Assert.Equal(new byte[] { 0x01, 0x23 }, ver);
                // Report 0x08, 0x12 in byte 1, 0x55 - 0x1A in the last byte of the 17-byte frame.
                Assert.Equal(new byte[] { 0x08, 0x12, 0x00 }, dev.Written[0].Take(3));
                // The other bytes sum to 0x08 + 0x12 = 0x1A, and 0x55 - 0x1A = 0x3B.
                Assert.Equal(0x3B, dev.Written[0][16]);
            }
        }

        [Fact]
        public void EachReportGoesOnTheCollectionItsLengthFitsAndIsAnsweredThere() {
            using (var dev42 = new FakeHidDevice())
            using (var dev17 = new FakeHidDevice(FakeHidDevice.Handle + 1)) {
                dev42.Reply = req => (byte[])req.Clone();
                dev17.Reply = req => {
                    byte[] rsp = (byte[])req.Clone();
                    rsp[6] = 0x01; rsp[7] = 0x23;
                    return rsp;
                };
                // The COL05/COL06 pair as the scan opens it: a 42-byte collection and a 17-byte one.
                var info = new JmDeviceInfo("") { Handle17 = FakeHidDevice.Handle + 1, InputReportLength_17 = 17 };
                var hid = new JmUsbHidDevice { Handle = FakeHidDevice.Handle, ReportSize = 42, DeviceInfo = info };
                hid.InitHidUsbController(r => { });
                byte[] ver = new byte[2];
                try {
                    Assert.True(hid.GetFirmwareVer(ref ver));
                    Assert.True(hid.WriteLCDPrepare(1, 0, 320, 240, 0x012345, 100, 4));
                } finally {
                    hid.Free();
                }
                Assert.Equal(new byte[] { 0x01, 0x23 }, ver);
                // The firmware request goes on the 17-byte collection only.
                Assert.Equal(17, dev17.Written.Single().Length);
                // The LCD prepare command 0x13 goes on the 42-byte collection only.
                Assert.Equal(0x13, dev42.Written.Single()[1]);
            }
        }

        [Fact]
        public void DeviceInfoGivesCidMidAndType() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = (byte[])req.Clone();
                    rsp[6] = 0x11; rsp[7] = 0x22; rsp[8] = 0x01;
                    return rsp;
                };
                var hid = Open(dev);
                byte cid = 0, mid = 0, type = 0;
                try {
                    Assert.True(hid.GetDeviceInfo(ref cid, ref mid, ref type));
                } finally {
                    hid.Free();
                }
                Assert.Equal(new byte[] { 0x11, 0x22, 0x01 }, new[] { cid, mid, type });
            }
        }

        [Fact]
        public void ActiveProfileIsSetAndReadBack() {
            using (var dev = new FakeHidDevice()) {
                var device = new JmMemory();
                dev.Reply = device.Reply;
                var hid = Open(dev);
                byte profile = 0;
                try {
                    Assert.True(hid.SetProfileActive(2));
                    Assert.True(hid.GetProfileActive(ref profile));
                } finally {
                    hid.Free();
                }
                Assert.Equal(2, device.Profile);
                Assert.Equal(2, profile);
            }
        }

        // ---- memory ----

        [Fact]
        public void FnLayerReadReturnsTheMemoryFrom512InOrder() {
            using (var dev = new FakeHidDevice()) {
                var device = new JmMemory();
                // The pattern differs across 256-byte boundaries, so a shifted or reordered copy
                // fails the comparison.
                for (int i = 0; i < 1024; i++) device.Memory[i] = (byte)(i * 7 + (i >> 8));
                dev.Reply = device.Reply;
                var hid = Open(dev);
                byte[] fn;
                try {
                    // JmKeyboard.GetMemorryProfile: GetBuffer(512, 512 + 447), both ends included.
                    Assert.True(hid.GetBuffer(512, 512 + 447, out fn));
                } finally {
                    hid.Free();
                }
                // Both ends are included, so 959 - 512 + 1 = 448 bytes.
                Assert.Equal(device.Memory.Skip(512).Take(448), fn);
                // 448 bytes do not fit in one report.
                Assert.True(dev.Written.Count > 1);
            }
        }

        [Fact]
        public void BufferWriteLandsAtItsAddressAcrossReports() {
            using (var dev = new FakeHidDevice()) {
                var device = new JmMemory();
                dev.Reply = device.Reply;
                var hid = Open(dev);
                byte[] data = Enumerable.Range(1, 120).Select(i => (byte)i).ToArray();
                try {
                    // 0x4000 | 600 = 0x4258. Offset 10 and count 100 send data values 11 to 110.
                    Assert.True(hid.SetBuffer(0x4000 | 600, data, 10, 100));
                } finally {
                    hid.Free();
                }
                Assert.Equal(data.Skip(10).Take(100), device.Memory.Skip(0x4000 | 600).Take(100));
                // The byte just past the range stays zero, so no extra bytes were written.
                Assert.Equal(0, device.Memory[(0x4000 | 600) + 100]);
            }
        }

        [Fact]
        public void ReportRateGoesToItsMemoryByte() {
            using (var dev = new FakeHidDevice()) {
                var device = new JmMemory();
                dev.Reply = device.Reply;
                var hid = Open(dev);
                try {
                    Assert.True(hid.SetReportRate_KB(2));
                } finally {
                    hid.Free();
                }
                Assert.Equal(2, device.Memory[0x24C0]);
            }
        }

        // ---- keys and macros ----

        [Fact]
        public void ButtonAssignWritesTheKeyRecord() {
            using (var dev = new FakeHidDevice()) {
                var device = new JmMemory();
                dev.Reply = device.Reply;
                var hid = Open(dev, devType: 0);
                byte[] record = { 0x01, 0x04, 0x00, 0x50 };
                try {
                    // Key 3 is at 0x60 + 4 * (3 - 1) = 0x68.
                    Assert.True(hid.SetButtonAssign(0, 3, record));
                } finally {
                    hid.Free();
                }
                Assert.Equal(record, device.Memory.Skip(0x68).Take(4));
                // The next key's record at 0x6C is untouched.
                Assert.Equal(0, device.Memory[0x6C]);
            }
        }

        [Fact]
        public void KeyDataGoesWithItsKeyAndLength() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => (byte[])req.Clone();
                var hid = Open(dev, devType: 0);
                byte[] keyData = { 0x02, 0x82, 0xe2, 0x00, 0x42, 0xe2, 0x00, 0xcb };
                try {
                    Assert.True(hid.SetKeyButtonData(0, 5, keyData));
                } finally {
                    hid.Free();
                }
                byte[] req0 = dev.Written.Single();
                // Command 0x06, key in byte 6, data length in byte 7, data from byte 8.
                Assert.Equal(new byte[] { 0x06, 5, 8 }, new[] { req0[1], req0[6], req0[7] });
                Assert.Equal(keyData, req0.Skip(8).Take(8));
            }
        }

        [Fact]
        public void MacroIsWrittenWholeToItsSlot() {
            using (var dev = new FakeHidDevice()) {
                var device = new JmMemory();
                dev.Reply = device.Reply;
                var hid = Open(dev);
                // 31-byte name header, then 20 events of 5 bytes, count and checksum (JmKeyboard).
                byte[] macro = Enumerable.Range(0, 31 + 102).Select(i => (byte)(i + 3)).ToArray();
                try {
                    Assert.True(hid.WriteMacroData(2, macro));
                } finally {
                    hid.Free();
                }
                // Slot 2 starts at 2048.
                Assert.Equal(macro, device.Macros.Skip(2 * 1024).Take(macro.Length));
                Assert.True(dev.Written.Count > 1);
            }
        }

        // ---- LED and LCD ----

        [Fact]
        public void EffectOfAnyDeviceTypeWritesTheBlockColourAndIndexOfItsTableEntry() {
            using (var dev = new FakeHidDevice()) {
                var device = new JmMemory();
                dev.Reply = device.Reply;
                // Type 0: mice, and QfDeviceBase, which never sets one.
                var hid = Open(dev, devType: 0);
                try {
                    // Effect 26 is device index 1 (the table JmKeyboard.GetLedEffect reads back).
                    Assert.True(hid.SetLedEffect(0, 0, 26, 0x64, 7, 2, new List<byte> { 0xFF, 0x80, 0x00 }));
                    // 27 has no index: as a block index it would land on the report rate (0x24C0).
                    Assert.False(hid.SetLedEffect(0, 0, 27, 0x64, 7, 2, null));
                } finally {
                    hid.Free();
                }
                // The refused effect 27 must write nothing, so the report rate byte stays zero.
                Assert.Equal(0, device.Memory[0x24C0]);
                // flag, speed, brightness, 0x55 - their sum.
                Assert.Equal(new byte[] { 7, 2, 0x64, 0xE8 }, device.Memory.Skip(0x2160 + 32).Take(4));
                // The block checksum above is 0x55 - (7 + 2 + 0x64) = 0x55 - 0x6D, which wraps to
                // 0xE8. The colour follows at byte 4 of block 1, which is 0x2184.
                Assert.Equal(new byte[] { 0xFF, 0x80, 0x00 }, device.Memory.Skip(0x2164 + 32).Take(3));
                Assert.Equal(1, device.Memory[0x2130]);
            }
        }

        [Fact]
        public void LcdInformationIsReadFromTheReply() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = (byte[])req.Clone();
                    // Width 0x0140 = 320 and height 0x00F0 = 240, each low byte first.
                    rsp[6] = 0x40; rsp[7] = 0x01; rsp[8] = 0xF0; rsp[9] = 0x00; rsp[10] = 4; rsp[11] = 2;
                    return rsp;
                };
                var hid = Open(dev);
                var attr = new JmUsbHidDevice.LcdAttr();
                try {
                    Assert.True(hid.ReadLcdInformation(ref attr));
                } finally {
                    hid.Free();
                }
                Assert.Equal(320, attr.Width);
                Assert.Equal(240, attr.Height);
                Assert.Equal(4, attr.ImageCount);
                Assert.Equal(2, attr.ImageIndex);
            }
        }

        [Fact]
        public void LcdBlockCarriesAddressDeclaredLengthAndProgress() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => (byte[])req.Clone();
                var hid = Open(dev);
                byte[] data = { 1, 2, 3, 4, 5 };
                try {
                    // JmLcdInterface declares 160 for the last block, whatever it carries.
                    Assert.True(hid.WriteLCDMemory(0x012345, 160, 100, data));
                } finally {
                    hid.Free();
                }
                byte[] req0 = dev.Written.Single();
                // The address takes three little-endian bytes and a zero, then the declared length
                // and the progress. The data starts at byte 12.
                Assert.Equal(new byte[] { 0x45, 0x23, 0x01, 0x00, 160, 100 }, req0.Skip(6).Take(6));
                Assert.Equal(data, req0.Skip(12).Take(5));
            }
        }

        // ---- link state, pairing and the reader ----

        [Fact]
        public void ReceiverReportDuringCheckActiveGoesToTheNotification() {
            using (var dev = new FakeHidDevice()) {
                // The receiver's own report as QfDeviceBase reads it: 0x09, EEPROM_DEVICE_LIST (3)
                // in byte 1, the link state in byte 6.
                byte[] unlinked = new byte[64];
                unlinked[0] = 0x09; unlinked[1] = 0x03;
                dev.Reply = req => {
                    // The receiver report is queued while the request is being answered. The
                    // reader must hand it to the notification rather than take it as the reply.
                    dev.Input.Add(unlinked);
                    byte[] rsp = (byte[])req.Clone();
                    rsp[6] = 1;
                    return rsp;
                };
                var notified = new BlockingCollection<byte[]>();
                var hid = Open(dev, notified.Add, isDongle: true);
                try {
                    Assert.True(hid.CheckActive(1));
                    // The report arrives on the reader thread, hence the wait with a timeout.
                    Assert.True(notified.TryTake(out byte[] report, 2000));
                    Assert.Equal(unlinked, report);
                } finally {
                    hid.Free();
                }
                // Exactly one 0x83 request is sent for the check.
                Assert.Equal(0x83, dev.Written.Single()[1]);
            }
        }

        [Fact]
        public void WiredDeviceIsActiveWithoutAsking() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev, isDongle: false);
                try {
                    Assert.True(hid.CheckActive(1));
                } finally {
                    hid.Free();
                }
                // A wired device answers from its own state and sends no frame.
                Assert.Empty(dev.Written);
            }
        }

        [Fact]
        public void NoReplyFailsAndLeavesTheValue() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev);
                byte profile = 7;
                try {
                    // No Reply is set, so nothing answers the request.
                    Assert.False(hid.GetProfileActive(ref profile));
                } finally {
                    hid.Free();
                }
                Assert.Equal(7, profile);
            }
        }

        [Fact]
        public void ClosingTheHandleStopsTheReader() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev);
                // QfDeviceBase.CloseDevice closes the handle without Free.
                hid.CloseDeviceHandle();
                dev.Input.Add(new byte[64]);
                // This gives a running reader time to take the report. A count still at 1 shows
                // nothing read it.
                Thread.Sleep(300);
                Assert.Equal(1, dev.Input.Count);
            }
        }

        [Fact]
        public void ReOpenOnAWirelessCopyLeavesTheSharedControllerToTheDongle() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => (byte[])req.Clone();
                var dongle = Open(dev, isDongle: true);
                // JmDongle.ScanDevice: each wireless device gets a copy of the dongle's object.
                var copy = new JmUsbHidDevice(dongle);
                try {
                    copy.ReOpen();
                    // The dongle must still be answered after the copy's ReOpen, so the shared
                    // controller stays with the dongle.
                    Assert.True(dongle.SetProfileActive(1));
                } finally {
                    // The copy is freed first, while the dongle still holds the controller.
                    copy.Free();
                    dongle.Free();
                }
            }
        }

        /// <summary>
        /// First table: 0x02 + 0x82 + 0xE2 + 0x42 + 0xE2 = 0x28A, whose low byte is 0x8A, and 0x55
        /// - 0x8A wraps to 0xCB. Second: 0x55 - 3 = 0x52. Third: range 1 to 3 sums 0x01 + 0x04 = 5,
        /// giving 0x50.
        /// </summary>
        [Fact]
        public void CheckSumIs0x55MinusTheSumOfAllButTheLastByte() {
            // A fixed key-data table of JmDeviceBase, with its stored checksum.
            Assert.Equal(0xcb, JmUsbHidDevice.CheckSum(new byte[] { 0x02, 0x82, 0xe2, 0x00, 0x42, 0xe2, 0x00, 0x00 }));
            // A sum below 0x37 (the other branch).
            Assert.Equal(0x52, JmUsbHidDevice.CheckSum(new byte[] { 0x01, 0x02, 0x00 }));
            // The range form skips the last byte of its range, not of the array.
            Assert.Equal(0x50, JmUsbHidDevice.CheckSum(new byte[] { 0xAA, 0x01, 0x04, 0x99, 0x77 }, 1, 3));
        }
    }
}
