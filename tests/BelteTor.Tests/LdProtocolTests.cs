/*
 * Drives LdUsbHidDevice against FakeHidDevice, which records each written report in Written and
 * answers it through its Reply function, and checks both the request bytes and how answers are
 * decoded. Each test opens a device with InitHidUsbController and a notification callback that
 * receives the reports not taken as command answers, then calls Free in a finally block. Requests
 * are 62-byte reports starting 0x06; in the cases checked, byte 1 counts the bytes from byte 3 on,
 * byte 5 those from byte 7 on, and byte 7 holds the command. For example, the ripple request has 7
 * and 3 there.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UsbHidDevice;
using Xunit;

namespace BelteTor.Tests {
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, and every test here goes through the
    /// static FakeHidDevice.Handle.
    /// </summary>
    [Collection("FakeHid")]
    public class LdProtocolTests {
        /// <summary>A wired Ld device whose reports are echoed back with reply's changes.</summary>
        private static LdUsbHidDevice Open(FakeHidDevice dev, Action<byte[]> reply = null, Action<byte[]> notification = null,
                                           LdUsbHidDevice.DeviceReportModeID mode = LdUsbHidDevice.DeviceReportModeID.Wired) {
            // The fake answers each request with a copy of it, so bytes such as the command in
            // byte 7 match the request; reply then sets the answer's data bytes.
            dev.Reply = req => {
                byte[] rsp = (byte[])req.Clone();
                if (reply != null) reply(rsp);
                return rsp;
            };
            // Handle and ModeId are set before InitHidUsbController; mode is Wired unless a test
            // asks for Wireless.
            var hid = new LdUsbHidDevice { Handle = FakeHidDevice.Handle, ModeId = mode };
            // A null notification becomes a callback that ignores every report.
            hid.InitHidUsbController(notification ?? (r => { }));
            return hid;
        }

        private static byte[] Bytes(byte[] report, int start, int count) {
            return report.Skip(start).Take(count).ToArray();
        }

        [Fact]
        public void PollingRateIsReadFromTheReplyOfItsCommand() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = (byte[])req.Clone();
                    // The rate is little-endian in bytes 10 and 11: 0xE8 + 0x03 * 256 = 1000.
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
                // Reading the polling rate sends command 0x11 in byte 7.
                Assert.Equal(0x11, dev.Written[0][7]);
            }
        }

        [Fact]
        public void RepliesAreReadInReportsOfTheInputReportLength() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = req => {
                    byte[] rsp = new byte[64];
                    Array.Copy(req, rsp, req.Length);
                    rsp[10] = 0xE8; rsp[11] = 0x03;
                    return rsp;
                };
                // Answers are read as 64-byte reports to match InputReportLength, while the
                // written request keeps its 62 bytes.
                var hid = new LdUsbHidDevice { Handle = FakeHidDevice.Handle, InputReportLength = 64 };
                hid.InitHidUsbController(report => { });
                int rate = 0;
                try {
                    Assert.True(hid.GetDevicePollingRate(0, 0, ref rate));
                } finally {
                    hid.Free();
                }
                Assert.Equal(1000, rate);
                Assert.Equal(62, dev.Written.Single().Length);
            }
        }

        [Fact]
        public void WirelessPollingRateGoesWithClassZero() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev, mode: LdUsbHidDevice.DeviceReportModeID.Wireless);
                try {
                    Assert.True(hid.SetDevicePollingRate(0, 0, 1000));
                } finally {
                    hid.Free();
                }
                byte[] req = dev.Written.Single();
                // In wireless mode byte 2 is 0x00, where wired requests carry 0x90. Byte 1 = 8
                // counts bytes 3 to 10, byte 5 = 4 counts bytes 7 to 10, and 1000 follows command
                // 0x10 and 0x30 as 0xE8, 0x03.
                Assert.Equal(new byte[] { 0x06, 8, 0x00, 0x05, 0x5a, 4, 0, 0x10, 0x30, 0xE8, 0x03 }, Bytes(req, 0, 11));
            }
        }

        [Fact]
        public void FirmwareVersionIsTheCachedVerWithoutAsking() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev);
                // Ver is kept on the object. GetFirmwareVer returns it high byte first, so 0x0123
                // becomes 0x01, 0x23, and it sends no report.
                hid.Ver = 0x0123;
                byte[] ver = new byte[2];
                try {
                    Assert.True(hid.GetFirmwareVer(ref ver));
                } finally {
                    hid.Free();
                }
                Assert.Equal(new byte[] { 0x01, 0x23 }, ver);
                Assert.Empty(dev.Written);
            }
        }

        // ---- buttons and macros ----

        [Fact]
        public void ButtonAssignSwapsButtonsAndCodesFourAndFive() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev);
                try {
                    // Button 5 is given function code 4. The button number and the code both swap
                    // 4 with 5, so byte 9 (the button) reads 4 and byte 10 (the code) reads 5.
                    Assert.True(hid.SetButtonAssign(0, 5, new byte[] { 4, 0, 0, 0, 0 }));
                } finally {
                    hid.Free();
                }
                byte[] req = dev.Written.Single();
                // Byte 1 = 8 counts bytes 3 to 10, and byte 5 = 4 counts the command 0xC2 through
                // the code.
                Assert.Equal(new byte[] { 0x06, 8, 0x90 }, Bytes(req, 0, 3));
                Assert.Equal(4, req[5]);
                Assert.Equal(0xC2, req[7]);
                Assert.Equal(new byte[] { 4, 5 }, Bytes(req, 9, 2));
            }
        }

        [Fact]
        public void ComboKeyAssignCarriesFourMoreBytes() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev);
                byte[] combo = { (byte)LdUsbHidDevice.KEY_FUNC.KEYBOARD_COMBO, 0x02, 0x04, 0x05, 0x06 };
                try {
                    Assert.True(hid.SetButtonAssign(0, 1, combo));
                } finally {
                    hid.Free();
                }
                byte[] req = dev.Written.Single();
                // A combo adds four bytes to a plain assignment: the length 8 becomes 12, byte 5
                // goes from 4 to 8, and all five combo bytes appear as given in bytes 10 to 14.
                Assert.Equal(12, req[1]);
                Assert.Equal(8, req[5]);
                Assert.Equal(combo, Bytes(req, 10, 5));
            }
        }

        [Fact]
        public void ButtonReadSwapsBackAndTakesTheRecordFromByte11() {
            using (var dev = new FakeHidDevice()) {
                // The answer holds the stored code in byte 11, with the rest of the record after
                // it; code 5 comes back as 4.
                var hid = Open(dev, rsp => { rsp[11] = 5; rsp[12] = 0x33; });
                byte[] data;
                try {
                    Assert.True(hid.GetButtonAssign(0, 4, out data));
                } finally {
                    hid.Free();
                }
                // Asking for button 4 sends 5 in byte 9, the same swap as when writing.
                Assert.Equal(5, dev.Written.Single()[9]);
                Assert.Equal(new byte[] { 4, 0x33 }, Bytes(data, 0, 2));
            }
        }

        [Fact]
        public void LongMacroIsSplitIntoAFirstReportAndContinuations() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev);
                // The 120 bytes hold the values 1 to 120, so every slice can be told apart.
                byte[] macro = Enumerable.Range(0, 120).Select(i => (byte)(i + 1)).ToArray();
                try {
                    Assert.True(hid.SetButtonAssignMacro(0, 4, macro));
                } finally {
                    hid.Free();
                }
                // The first report carries 52 macro bytes from offset 10, the second 59 from
                // offset 3, and the last the remaining 6. The assertions start at macro byte 3, so
                // 3 + 52 + 59 + 6 = 120.
                Assert.Equal(3, dev.Written.Count);
                byte[] first = dev.Written[0], second = dev.Written[1], last = dev.Written[2];
                // Byte 1 = 59 fills bytes 3 to 61 of the 62-byte report, while byte 5 holds the
                // whole macro length, 120. Button 4 goes out as 5.
                Assert.Equal(new byte[] { 59, 120, 0xC2, 5 }, new[] { first[1], first[5], first[7], first[9] });
                Assert.Equal(Bytes(macro, 3, 52), Bytes(first, 10, 52));
                // Continuations keep only the 0x06 header, their own length in byte 1 and class
                // 0x90 before the data.
                Assert.Equal(new byte[] { 0x06, 59, 0x90 }, Bytes(second, 0, 3));
                Assert.Equal(Bytes(macro, 55, 59), Bytes(second, 3, 59));
                // After macro byte 114 there are 120 − 114 = 6 bytes left, so the last report's
                // length byte is 6.
                Assert.Equal(6, last[1]);
                Assert.Equal(Bytes(macro, 114, 6), Bytes(last, 3, 6));
            }
        }

        [Fact]
        public void MacroContinuationsWaitForNoReplyAndTheirAnswersAreNotHandedOn() {
            using (var dev = new FakeHidDevice()) {
                var notified = new BlockingCollection<byte[]>();
                var hid = Open(dev, notification: notified.Add);
                // A continuation is answered by a report that shares no byte 7 with it.
                dev.Reply = req => req[3] == 0x05 ? (byte[])req.Clone() : new byte[62];
                // Only the first report, whose byte 3 is 0x05, is echoed. The data in a
                // continuation starts at byte 3 (macro byte 55, value 56), so each continuation
                // gets only zeros. The call must still finish within 900 ms, and those zero
                // reports must not reach notified within 500 ms.
                var watch = System.Diagnostics.Stopwatch.StartNew();
                try {
                    Assert.True(hid.SetButtonAssignMacro(0, 4, Enumerable.Range(0, 120).Select(i => (byte)(i + 1)).ToArray()));
                    Assert.True(watch.ElapsedMilliseconds < 900);
                    Assert.False(notified.TryTake(out byte[] report, 500));
                } finally {
                    hid.Free();
                }
            }
        }

        [Fact]
        public void ShortMacroGoesInOneReport() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev);
                byte[] macro = Enumerable.Range(0, 20).Select(i => (byte)(i + 1)).ToArray();
                try {
                    Assert.True(hid.SetButtonAssignMacro(0, 1, macro));
                } finally {
                    hid.Free();
                }
                byte[] req = dev.Written.Single();
                // Twenty bytes fit in one report. Byte 5 holds the length 20, and macro bytes 3 to
                // 19, 17 of them, sit from offset 10 as in a long macro's first report.
                Assert.Equal(20, req[5]);
                Assert.Equal(Bytes(macro, 3, 17), Bytes(req, 10, 17));
            }
        }

        // ---- DPI, profile, power ----

        [Fact]
        public void DpiConfigListsEachStageTwiceAndTheActiveOneBased() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev, rsp => {
                    // Byte 10 is the stage count 3 and byte 11 the zero-based active stage 1.
                    // Little-endian 16-bit values follow: 0x0190 = 400, 0x0320 = 800, 0x0640 =
                    // 1600.
                    rsp[10] = 3; rsp[11] = 1;
                    rsp[12] = 0x90; rsp[13] = 0x01; rsp[14] = 0x20; rsp[15] = 0x03; rsp[16] = 0x40; rsp[17] = 0x06;
                });
                byte active = 0;
                var stages = new List<int>();
                try {
                    Assert.True(hid.GetSensorDpiConfig(0, 0, ref active, ref stages));
                } finally {
                    hid.Free();
                }
                // The active stage comes back one-based, 1 + 1 = 2, and each value is listed
                // twice.
                Assert.Equal(2, active);
                Assert.Equal(new[] { 400, 400, 800, 800, 1600, 1600 }, stages);
            }
        }

        [Fact]
        public void DpiConfigSendsTheActiveValueThenCountThenActive() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev);
                try {
                    // Active stage 2 is counted from one, and the list repeats each value in the
                    // same shape GetSensorDpiConfig builds.
                    Assert.True(hid.SetSensorDpiConfig(0, 0, 2, new List<int> { 400, 400, 800, 800, 1600, 1600 }));
                } finally {
                    hid.Free();
                }
                // Three reports go out in order. 0xC4 carries the zero-based active index 1 and
                // its value 800 as 0x20, 0x03; 0xC6 carries the stage count 3; 0xC7 carries the
                // active index 1 again.
                Assert.Equal(new byte[] { 0xC4, 0xC6, 0xC7 }, dev.Written.Select(r => r[7]).ToArray());
                Assert.Equal(new byte[] { 1, 0x20, 0x03 }, Bytes(dev.Written[0], 9, 3));
                Assert.Equal(3, dev.Written[1][9]);
                Assert.Equal(1, dev.Written[2][9]);
            }
        }

        [Fact]
        public void ProfilesAreOneBasedOnTheHostAndZeroBasedOnTheDevice() {
            using (var dev = new FakeHidDevice()) {
                // Only the 0xC9 answer is patched: the device reports its zero-based profile 2.
                var hid = Open(dev, rsp => { if (rsp[7] == 0xC9) rsp[10] = 2; });
                byte profile = 0;
                try {
                    Assert.True(hid.GetProfileActive(ref profile));
                    Assert.True(hid.SetProfileActive(2));
                } finally {
                    hid.Free();
                }
                // The host sees 2 + 1 = 3. Setting host profile 2 sends 1 in byte 9 of the second
                // report, with command 0xC8.
                Assert.Equal(3, profile);
                Assert.Equal(new byte[] { 0xC8, 1 }, new[] { dev.Written[1][7], dev.Written[1][9] });
            }
        }

        [Fact]
        public void SleepTimeGoesInMillisecondsFromByte13() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev);
                try {
                    // 300 becomes 300 * 1000 = 300000 ms, or 0x0493E0, written little-endian in
                    // bytes 13 to 15; byte 5 = 14 counts from the command 0x12 on.
                    Assert.True(hid.SetBatteryTimeToSleep(0, 300));
                } finally {
                    hid.Free();
                }
                byte[] req = dev.Written.Single();
                Assert.Equal(0x12, req[7]);
                Assert.Equal(14, req[5]);
                Assert.Equal(new byte[] { 0xE0, 0x93, 0x04 }, Bytes(req, 13, 3));
            }
        }

        [Fact]
        public void RippleControlAndAngleSnappingSendTheirSwitchInByte9() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev);
                try {
                    Assert.True(hid.SetSensorRippleControl(0, 0, true));
                    Assert.True(hid.SetSensorAngleSnapping(0, 0, false));
                } finally {
                    hid.Free();
                }
                // Each setting sends one report. Byte 5 = 3 counts the command, 0x30 and the
                // switch, which is 1 for true and 0 for false; the commands are 0xD6 and 0xD4.
                Assert.Equal(2, dev.Written.Count);
                Assert.Equal(new byte[] { 0x06, 7, 0x90, 0x05, 0x5a, 3, 0, 0xD6, 0x30, 1 }, Bytes(dev.Written[0], 0, 10));
                Assert.Equal(new byte[] { 0xD4, 0x30, 0 }, Bytes(dev.Written[1], 7, 3));
            }
        }

        // ---- pairing, notifications and the reader ----

        [Fact]
        public void DpiReportDuringACommandGoesToTheNotification() {
            using (var dev = new FakeHidDevice()) {
                byte[] dpiChanged = new byte[62];
                dpiChanged[0] = 0x06; dpiChanged[7] = 0xC5;
                var notified = new BlockingCollection<byte[]>();
                // While answering the polling request, the fake also queues a report with command
                // 0xC5, which does not match the request's byte 7. That report must go to the
                // notification, while the answer, 0xF4 + 0x01 * 256 = 500, still completes the
                // command.
                var hid = Open(dev, rsp => { dev.Input.Add(dpiChanged); rsp[10] = 0xF4; rsp[11] = 0x01; }, notified.Add);
                int rate = 0;
                try {
                    Assert.True(hid.GetDevicePollingRate(0, 0, ref rate));
                    Assert.True(notified.TryTake(out byte[] report, 2000));
                    Assert.Equal(dpiChanged, report);
                } finally {
                    hid.Free();
                }
                Assert.Equal(500, rate);
            }
        }

        [Fact]
        public void ReportThatCompletesTheReadAsItTimesOutIsHandedOn() {
            using (var dev = new FakeHidDevice()) {
                byte[] dpiChanged = new byte[62];
                dpiChanged[0] = 0x06; dpiChanged[7] = 0xC5;
                var notified = new BlockingCollection<byte[]>();
                var hid = Open(dev, notification: notified.Add);
                try {
                    // Late holds a report that arrives just as a pending read times out; it must
                    // still reach the notification.
                    dev.Late.Add(dpiChanged);
                    Assert.True(notified.TryTake(out byte[] report, 2000));
                    Assert.Equal(dpiChanged, report);
                } finally {
                    hid.Free();
                }
            }
        }

        [Fact]
        public void FreeOnAWirelessCopyLeavesTheSharedControllerToTheDongle() {
            using (var dev = new FakeHidDevice()) {
                var dongle = Open(dev, mode: LdUsbHidDevice.DeviceReportModeID.Wireless);
                try {
                    // LdDongle.ScanDevice: each wireless device gets a copy of the dongle's object.
                    new LdUsbHidDevice(dongle).Free();
                    // The copy is built from the dongle's object and shares its controller.
                    // Freeing the copy must leave that controller working, so the dongle can still
                    // send afterwards.
                    Assert.True(dongle.SetDevicePollingRate(0, 0, 1000));
                } finally {
                    dongle.Free();
                }
            }
        }

        [Fact]
        public void PauseDropsNotificationsUntilResumed() {
            using (var dev = new FakeHidDevice()) {
                var notified = new BlockingCollection<byte[]>();
                var hid = Open(dev, notification: notified.Add);
                try {
                    // While paused, the queued report does not reach the notification within 300
                    // ms; after resuming, a new report does.
                    hid.Pause(true);
                    dev.Input.Add(new byte[62]);
                    Assert.False(notified.TryTake(out byte[] dropped, 300));
                    hid.Pause(false);
                    dev.Input.Add(new byte[62]);
                    Assert.True(notified.TryTake(out byte[] report, 2000));
                } finally {
                    hid.Free();
                }
            }
        }

        [Fact]
        public void NoReplyFails() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev);
                // A null reply means no answer. The call fails and leaves its ref argument at its
                // prior value, 9.
                dev.Reply = req => null;
                byte time = 9;
                try {
                    Assert.False(hid.GetKeyResponseTime(0, ref time));
                } finally {
                    hid.Free();
                }
                Assert.Equal(9, time);
            }
        }

        [Fact]
        public void FreeStopsTheReaderAndTheCommands() {
            using (var dev = new FakeHidDevice()) {
                var hid = Open(dev);
                hid.Free();
                dev.Input.Add(new byte[62]);
                // After Free, commands fail and write nothing.
                Assert.False(hid.SetProfileActive(1));
                Thread.Sleep(300);
                // The report queued after Free is still in Input, so nothing has read it.
                Assert.Equal(1, dev.Input.Count);
                Assert.Empty(dev.Written);
            }
        }
    }
}
