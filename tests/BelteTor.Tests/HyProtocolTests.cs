/*
 * Tests for two HID report protocols, HyUsbHidDevice and HyUsbHidDeviceOHID, run against
 * FakeHidDevice. Each test creates a fake on the shared handle and sets Reply to build an answer
 * from every request written to it. It then calls one device method and checks two things: the
 * values parsed out of that answer, and the exact request bytes kept in Written. Byte 0 of each
 * report is the report ID. The fake keeps its devices in a static list. Both classes share the
 * "FakeHid" xUnit collection, so their tests never run in parallel against that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UsbHidDevice;
using Xunit;

namespace BelteTor.Tests {
    /// <summary>
    /// The Hy protocol (HyUsbHidDevice, output and input reports of 65 bytes): byte 1 the head
    /// 0x5C, 2 the length, 3 the command, 4 the checksum (0x35 + head + length + command + the last
    /// data byte), data from byte 5. The device answers with the request, status 0 in byte 5 and
    /// the values where the request had them.
    /// </summary>
    [Collection("FakeHid")]
    public class HyProtocolTests {
        /// <summary>
        /// A default FakeHidDevice answers on FakeHidDevice.Handle, so its Transfer callback finds
        /// the fake this test created. A new device object costs nothing, and some tests open two
        /// against one fake.
        /// </summary>
        private static HyUsbHidDevice Open() {
            return new HyUsbHidDevice { Handle = FakeHidDevice.Handle };
        }

        /// <summary>
        /// Reply runs on every write, so one Answer serves every request a test makes. The clone
        /// keeps the request's head, length, command and placeholder bytes. Byte 5 becomes the
        /// success status 0 before set writes the test's values.
        /// </summary>
        private static Func<byte[], byte[]> Answer(Action<byte[]> set) {
            return req => {
                byte[] rsp = (byte[])req.Clone();
                rsp[5] = 0;
                set(rsp);
                return rsp;
            };
        }

        /// <summary>
        /// For example, Bytes(0x10, 3) gives 0x10, 0x11, 0x12. The cast wraps any value past 255.
        /// </summary>
        private static byte[] Bytes(int first, int count) {
            return Enumerable.Range(first, count).Select(b => (byte)b).ToArray();
        }

        [Fact]
        public void DeviceInformationGivesSerialNumberAndFirmwareVersion() {
            using (var dev = new FakeHidDevice()) {
                // The payload starts at byte 5, so its offsets 8 and 25 are report bytes 13 and
                // 30. Each holds a length followed by that many ASCII bytes.
                dev.Reply = Answer(rsp => {
                    // Length-prefixed fields of the payload: serial at 8, version text at 25.
                    rsp[13] = 4; Encoding.ASCII.GetBytes("SN01").CopyTo(rsp, 14);
                    rsp[30] = 10; Encoding.ASCII.GetBytes("KB V1.2.3\0").CopyTo(rsp, 31);
                });
                var hid = Open();
                Assert.True(hid.GetDeviceInformation(out byte[] info));
                hid.AnalyzeInformationData(info, out byte[] ver, out byte[] sn, out byte mode);
                // The version comes back as the three numbers in "KB V1.2.3"; the trailing zero
                // byte counts in the length of 10.
                Assert.Equal(new byte[] { 1, 2, 3 }, ver);
                Assert.Equal("SN01", Encoding.ASCII.GetString(sn));
                // Checksum trace for the request: 0x35 + 0x5C + 0x02 + 0x01 + 0xFF (the last of
                // the two 0xFF data bytes) = 0x193, which keeps 0x93 in one byte.
                Assert.Equal(new byte[] { 0x5C, 0x02, 0x01, 0x93, 0xFF, 0xFF }, dev.Written[0].Skip(1).Take(6));
            }
        }

        [Fact]
        public void LayoutReadHandsBackBothRowsOfTheReply() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => {
                    Bytes(0x10, 21).CopyTo(rsp, 8);
                    Bytes(0x40, 21).CopyTo(rsp, 31);
                });
                byte[] row1 = new byte[21], row2 = new byte[21];
                // Each row is given by two bytes (8,2 and 8,3) and read into a 21-byte buffer
                // passed by ref.
                Assert.True(Open().GetLayout(8, 2, ref row1, 8, 3, ref row2));
                Assert.Equal(Bytes(0x10, 21), row1);
                Assert.Equal(Bytes(0x40, 21), row2);
                byte[] req = dev.Written[0];
                // The length of 48 spans bytes 5 to 52. Byte 5 is the read flag 0. The first row's
                // two bytes come next, its 21 data bytes fill 8 to 28, and the second row's two
                // bytes sit at 29 and 30. Byte 52, checked below, is the last data byte and so
                // enters the checksum.
                Assert.Equal(new byte[] { 48, 0x22 }, req.Skip(2).Take(2));
                Assert.Equal(new byte[] { 0, 8, 2 }, req.Skip(5).Take(3));
                Assert.Equal(new byte[] { 8, 3 }, req.Skip(29).Take(2));
                Assert.Equal(0xFF, req[52]);
            }
        }

        [Fact]
        public void KeyCodesAreReadPerKeyAndLayer() {
            using (var dev = new FakeHidDevice()) {
                // The reply holds each key's code low byte first, in 4-byte entries from byte 5:
                // key, layer, code low, code high. So bytes 8,9 give 0x0104 and bytes 12,13 give
                // 0x002C.
                dev.Reply = Answer(rsp => { rsp[8] = 0x04; rsp[9] = 0x01; rsp[12] = 0x2C; rsp[13] = 0; });
                short[] codes = new short[2];
                Assert.True(Open().GetSingleKey(new byte[] { 0x04, 0x2C }, new byte[] { 0, 1 }, ref codes));
                Assert.Equal(new short[] { 0x0104, 0x002C }, codes);
                // Checksum: 0x35 + 0x5C + 10 + 0x23 + 0xFF = 0x1BD, kept as 0xBD. In the request
                // the codes are 0xFF placeholders, and the length of 10 ends on the trailing 0xFF
                // at byte 14.
                Assert.Equal(new byte[] { 0x5C, 10, 0x23, 0xBD, 0, 0x04, 0, 0xFF, 0xFF, 0x2C, 1, 0xFF, 0xFF, 0xFF },
                             dev.Written[0].Skip(1).Take(14));
            }
        }

        [Fact]
        public void AReplyWithAStatusOtherThanZeroFailsTheCommand() {
            using (var dev = new FakeHidDevice()) {
                // A status of 1 in byte 5 makes the reply a failure even though it carries a code.
                // The ref array must then keep the caller's values.
                dev.Reply = Answer(rsp => { rsp[5] = 1; rsp[8] = 0x04; });
                short[] codes = { 7, 7 };
                Assert.False(Open().GetSingleKey(new byte[] { 0x04, 0x05 }, new byte[] { 0, 0 }, ref codes));
                Assert.Equal(new short[] { 7, 7 }, codes);
            }
        }

        [Fact]
        public void KeyValuesAreWrittenPerKeyAndLayerLowByteFirst() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => { });
                // Writes reuse the read layout with byte 5 set to 1. The checksum stays 0xBD
                // because the length, the command and the last byte 0xFF are the same. 0x1234 goes
                // out as 0x34, 0x12.
                Assert.True(Open().SetSingleKey(new byte[] { 0x04, 0x2C }, new byte[] { 8, 17 }, new short[] { 0x0C, 0x1234 }));
                Assert.Equal(new byte[] { 0x5C, 10, 0x23, 0xBD, 1, 0x04, 8, 0x0C, 0, 0x2C, 17, 0x34, 0x12, 0xFF },
                             dev.Written[0].Skip(1).Take(14));
                Assert.True(Open().SetKeyAssign(0, 0x04, new byte[] { 0x11, 0x22, 0x33, 0x44 }));
                // In the key-assignment request, byte 5 is the write flag 1, then the key 0x04,
                // then the four assignment bytes in the order given.
                Assert.Equal(new byte[] { 1, 0x04, 0x11, 0x22, 0x33, 0x44 }, dev.Written[1].Skip(5).Take(6));
            }
        }

        [Fact]
        public void SensitivityIsReadIntoHyKeySensitivityAndWrittenBackAsRead() {
            using (var dev = new FakeHidDevice()) {
                // The reply carries Ticks low byte first at 6 and 7, then the six single-byte
                // fields in the order GetDbFunction takes them.
                dev.Reply = Answer(rsp => new byte[] { 0x34, 0x12, 20, 5, 6, 1, 2, 3 }.CopyTo(rsp, 6));
                var hid = Open();
                var s = new HyKeySensitivity();
                Assert.True(hid.GetDbFunction(ref s.Ticks, ref s.Dbi, ref s.Dt_dB, ref s.Dt_RdB, ref s.DB1, ref s.DB2, ref s.DB3));
                Assert.Equal(0x1234, s.Ticks);
                Assert.Equal(new byte[] { 20, 5, 6, 1, 2, 3 }, new[] { s.Dbi, s.Dt_dB, s.Dt_RdB, s.DB1, s.DB2, s.DB3 });
                Assert.True(hid.SetDbFunction(s.Ticks, s.Dbi, s.Dt_dB, s.Dt_RdB, s.DB1, s.DB2, s.DB3));
                // Writing back what was read gives the same bytes after the write flag. Checksum:
                // 0x35 + 0x5C + 10 + 0x29 + 0xFF = 0x1C3, kept as 0xC3.
                Assert.Equal(new byte[] { 10, 0x29, 0xC3, 1, 0x34, 0x12, 20, 5, 6, 1, 2, 3, 0xFF }, dev.Written[1].Skip(2).Take(13));
            }
        }

        [Fact]
        public void LedStateReadIntoACopyOfTheDefaultEntryLeavesTheDefaultAndComparesDifferent() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => {
                    // The 36 bytes split as a 4-byte back colour (0x80 to 0x83) and 32 colour
                    // bytes (0x84 to 0xA3).
                    Bytes(0x80, 36).CopyTo(rsp, 6);                       // back colour, 8 colours
                    new byte[] { 0x11, 4, 7, 2, 30 }.CopyTo(rsp, 42);     // control, brightness, effect, speed, sleep
                });
                var def = new ProfileLedParam();
                // led starts as a copy of def and is filled through refs into its own HyLed arrays
                // and fields.
                var led = new ProfileLedParam(def);    // as LedInterface.GetLedParam reads a region
                byte effect = 0;
                Assert.True(Open().GetLedEffect(1, 0, ref effect, ref led.HyLed.ControlByte, ref led.Brightness, ref led.Speed,
                                                ref led.HyLed.SleepTime, ref led.HyLed.BackColor, ref led.HyLed.Colors));
                led.ActiveEffect = effect;
                Assert.Equal(Bytes(0x80, 4), led.HyLed.BackColor);
                Assert.Equal(Bytes(0x84, 32), led.HyLed.Colors);
                Assert.Equal(new byte[] { 0x11, 4, 7, 2, 30 }, new[] { led.HyLed.ControlByte, led.Brightness, effect, led.Speed, led.HyLed.SleepTime });
                Assert.Equal(new byte[] { 2, 0x18 }, dev.Written[0].Skip(2).Take(2));
                // def's colours are still zero, so filling led's arrays did not write into def's.
                // Compare then tells the two apart until Copy brings def in line with led.
                Assert.All(def.HyLed.Colors, b => Assert.Equal(0, b));
                Assert.False(led.Compare(def));
                def.Copy(led);
                Assert.True(led.Compare(def));
            }
        }

        [Fact]
        public void LedEffectIsWrittenAsOneFrame() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => { });
                byte[] colors = Bytes(10, 32);
                // The arguments run effect 7, control 0x11, brightness 4, speed 2, sleep 30, but
                // the frame stores control, brightness, effect, speed, sleep, the same order the
                // read reply uses.
                Assert.True(Open().SetLedEffect(1, 0, 7, 0x11, 4, 2, 30, new byte[] { 1, 2, 3, 4 }, colors));
                byte[] req = dev.Written[0];
                // The read and the write share command 0x18 and differ in length, 2 against 44. A
                // length of 44 ends at byte 48, the second 0xFF pad.
                Assert.Equal(new byte[] { 44, 0x18 }, req.Skip(2).Take(2));
                Assert.Equal(new byte[] { 1, 1, 2, 3, 4 }, req.Skip(5).Take(5));
                Assert.Equal(colors, req.Skip(10).Take(32));
                Assert.Equal(new byte[] { 0x11, 4, 7, 2, 30, 0xFF, 0xFF }, req.Skip(42).Take(7));
            }
        }

        [Fact]
        public void SideLedEffectIsAnOrderQuery() {
            using (var dev = new FakeHidDevice()) {
                // For this second argument the request is no LED frame. It is command 0 with 0x47
                // in byte 5, and the reply gives brightness at byte 7 and effect at byte 8.
                dev.Reply = Answer(rsp => { rsp[7] = 3; rsp[8] = 5; });
                byte effect = 0, control = 0, brightness = 0, speed = 0, sleep = 0;
                byte[] back = new byte[4], colors = new byte[32];
                Assert.True(Open().GetLedEffect(1, 2, ref effect, ref control, ref brightness, ref speed, ref sleep, ref back, ref colors));
                Assert.Equal(5, effect);
                Assert.Equal(3, brightness);
                // Checksum: 0x35 + 0x5C + 3 + 0x00 + 0xFF = 0x193, kept as 0x93.
                Assert.Equal(new byte[] { 0x5C, 3, 0x00, 0x93, 0x47, 0xFF, 0xFF }, dev.Written[0].Skip(1).Take(7));
            }
        }

        [Fact]
        public void MacroEventsAreWrittenAndReadAtAnAddressAtMostFourteenAtATime() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => {
                    // Only the read request, length 4 at address 0x0123, gets an event count (2 at
                    // byte 8) and 8 data bytes from byte 9. The write's reply is a plain echo.
                    if (rsp[6] == 0x23 && rsp[7] == 0x01 && rsp[2] == 4) { rsp[8] = 2; Bytes(0xA0, 8).CopyTo(rsp, 9); }
                });
                var hid = Open();
                // The write asks for 2 events and sends 8 bytes. Its length of 12 counts the write
                // flag, the address low byte first, the count and those 8 bytes.
                Assert.True(hid.WriteMarco(0x0123, 2, Bytes(1, 8)));
                byte[] data = null;
                // Of the 20 events asked for, the request asks for 14. The returned data is only
                // the 8 bytes that follow the reply's count.
                Assert.True(hid.ReadMarco(0x0123, 20, ref data));
                Assert.Equal(Bytes(0xA0, 8), data);
                Assert.Equal(new byte[] { 12, 0x20 }, dev.Written[0].Skip(2).Take(2));
                Assert.Equal(new byte[] { 1, 0x23, 0x01, 2 }.Concat(Bytes(1, 8)), dev.Written[0].Skip(5).Take(12));
                Assert.Equal(new byte[] { 0, 0x23, 0x01, 14 }, dev.Written[1].Skip(5).Take(4));
            }
        }

        [Fact]
        public void KeyTravelIsTheReportTheDeviceSendsOfItself() {
            using (var dev = new FakeHidDevice()) {
                // This report is queued before any write, as a report the device sends unprompted.
                var report = new byte[65];
                report[6] = 0x2A;
                dev.Input.Add(report);
                var hid = Open();
                byte[] data = null;
                Assert.True(hid.GetKeyTravel(ref data));
                Assert.Equal(0x2A, data[6]);
                Assert.Empty(dev.Written);
                // The queue is now empty. The fake's read waits 20 ms and fails, so the call
                // returns false.
                Assert.False(hid.GetKeyTravel(ref data));
            }
        }

        [Fact]
        public void ACommandTheDeviceDoesNotAnswerFailsWithoutBeingSentAgain() {
            using (var dev = new FakeHidDevice()) {
                // With no Reply set, nothing is queued and the read fails. The status passed by
                // ref keeps 9, and the request is written once only.
                byte status = 9;
                Assert.False(Open().GetWinMacStatus(ref status));
                Assert.Equal(9, status);
                Assert.Single(dev.Written);
            }
        }
    }

    /// <summary>
    /// The HyOHID protocol (HyUsbHidDeviceOHID): report ID 0x05, head 0xAA, length, command (0x80
    /// set on a write), a checksum that weighs each byte by its place, data from byte 5. Orders
    /// are command 0 with the order in byte 5 and the value from byte 6. The device answers with
    /// the request, the write bit cleared, and the values where the request had them.
    /// </summary>
    [Collection("FakeHid")]
    public class HyOHIDProtocolTests {
        /// <summary>
        /// isDongle picks how replies are taken. The last test in this class passes true.
        /// </summary>
        private static HyUsbHidDeviceOHID Open(bool isDongle = false) {
            return new HyUsbHidDeviceOHID(isDongle) { Handle = FakeHidDevice.Handle };
        }

        /// <summary>
        /// Clearing bit 7 of the command byte turns a write's echo into an accepted reply. Tests
        /// that set it to 0xFF make the echo a rejection.
        /// </summary>
        private static Func<byte[], byte[]> Answer(Action<byte[]> set) {
            return req => {
                byte[] rsp = (byte[])req.Clone();
                rsp[3] &= 0x7F;
                set(rsp);
                return rsp;
            };
        }

        private static byte[] Bytes(int first, int count) {
            return Enumerable.Range(first, count).Select(b => (byte)b).ToArray();
        }

        [Fact]
        public void SerialNumberAndFirmwareVersionAreQueried() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => {
                    // Command 0x01 is the serial query: length 4 at byte 12 and the text from 13.
                    // The other request gets its three version bytes after the order byte.
                    if (rsp[3] == 0x01) { rsp[12] = 4; Encoding.ASCII.GetBytes("SN01").CopyTo(rsp, 13); }
                    else { rsp[6] = 1; rsp[7] = 2; rsp[8] = 3; }
                });
                var hid = Open();
                string sn = null;
                byte[] ver = new byte[3];
                Assert.True(hid.QuerySN(ref sn));
                Assert.True(hid.QueryFirmwareVersion(ref ver));
                Assert.Equal("SN01", sn);
                Assert.Equal(new byte[] { 1, 2, 3 }, ver);
                // The serial query goes out under report ID 0 with no data, while the version
                // request below uses 0x05 with order 0x07 in byte 5.
                Assert.Equal(new byte[] { 0x00, 0xAA, 0, 0x01, 0xB1 }, dev.Written[0].Take(5));
                Assert.Equal(new byte[] { 0x05, 0xAA, 1, 0x00, 0xBC, 0x07 }, dev.Written[1].Take(6));
            }
        }

        [Fact]
        public void AReplyToAnotherOrderIsPassedOverForTheRightOne() {
            using (var dev = new FakeHidDevice()) {
                // The stale answer is queued first, with order 0x11 in byte 5 in place of the
                // request's order and value 9. The true answer, with value 3, follows it.
                var answer = Answer(rsp => rsp[6] = 3);
                dev.Reply = req => {
                    byte[] stale = answer(req);
                    stale[5] = 0x11;
                    stale[6] = 9;
                    dev.Input.Add(stale);
                    return answer(req);
                };
                byte profile = 0;
                Assert.True(Open().GetProfileId(ref profile));
                // Getting 3 and a single write shows the mismatched order is skipped on the same
                // request, not answered by sending it again.
                Assert.Equal(3, profile);
                Assert.Single(dev.Written);
            }
        }

        [Fact]
        public void ProfileSwitchIsAnOrderWrite() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => { });
                Assert.True(Open().SetProfileId(2));
                // An order write is command 0 with the write bit, 0x80. Order 0x32 sits in byte 5
                // and the profile 2 in byte 6.
                Assert.Equal(new byte[] { 0x05, 0xAA, 2, 0x80, 0x6F, 0x32, 2 }, dev.Written[0].Take(7));
            }
        }

        [Fact]
        public void ACommandTheDeviceRejectsIsSentThreeTimesThenFails() {
            using (var dev = new FakeHidDevice()) {
                // Every echo comes back as 0xFF, a rejection. The request is written three times
                // in all before the call returns false.
                dev.Reply = Answer(rsp => rsp[3] = 0xFF);
                Assert.False(Open().SetProfileId(2));
                Assert.Equal(3, dev.Written.Count);
            }
        }

        [Fact]
        public void ACommandTheDeviceNeverAnswersIsSentThreeTimesThenFails() {
            using (var dev = new FakeHidDevice()) {
                // The call runs as a task so the 30-second Wait bounds the test if the retries
                // hang. The three writes show each silent attempt times out and is sent again.
                var send = System.Threading.Tasks.Task.Run(() => Open().SetProfileId(2));
                Assert.True(send.Wait(30000));
                Assert.False(send.Result);
                Assert.Equal(3, dev.Written.Count);
            }
        }

        [Fact]
        public void ReportRateWriteIsNotAnswered() {
            using (var dev = new FakeHidDevice()) {
                // A reply would be a rejection: the write must not wait for one.
                dev.Reply = Answer(rsp => rsp[3] = 0xFF);
                // Returning true with exactly one write shows that no reply is read. Otherwise the
                // queued 0xFF echo would fail the call.
                Assert.True(Open().SetReportRate(3));
                Assert.Equal(new byte[] { 2, 0x80 }, dev.Written.Single().Skip(2).Take(2));
                Assert.Equal(new byte[] { 0x11, 3 }, dev.Written[0].Skip(5).Take(2));
            }
        }

        [Fact]
        public void WinLockStatusIsTheValueAfterTheOrder() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => rsp[6] = 1);
                byte status = 0;
                Assert.True(Open().GetWinLockStatus(ref status));
                Assert.Equal(1, status);
                // The status read is order 0x20 in byte 5, and the reply's byte 6 holds the value.
                Assert.Equal(0x20, dev.Written[0][5]);
            }
        }

        [Fact]
        public void KeyAssignmentIsWrittenWithKeyLayerAndCodeLowByteFirst() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => { });
                Assert.True(Open().SetKeyAssign(1, (short)0x04, 0, (short)0x0104));
                // Command 0x10 with the write bit gives 0x90. The key goes out as a 16-bit value
                // low byte first, then layer 0, then code 0x0104 as 0x04, 0x01.
                Assert.Equal(new byte[] { 0x05, 0xAA, 5, 0x90, 0x6C, 0x04, 0x00, 0x00, 0x04, 0x01 }, dev.Written[0].Take(10));
            }
        }

        [Fact]
        public void LiveKeyTestIsTheKeyDataReportCommandWithSwitchAndDelay() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => { });
                Assert.True(Open().SetKeyMonitor(1, 20));
                // Command 0x1A with the write bit is 0x9A. The switch value 1 and the delay 20 go
                // in bytes 5 and 6.
                Assert.Equal(new byte[] { 2, 0x9A }, dev.Written[0].Skip(2).Take(2));
                Assert.Equal(new byte[] { 1, 20 }, dev.Written[0].Skip(5).Take(2));
            }
        }

        [Fact]
        public void LedEffectIsReadIntoHyLedParam() {
            using (var dev = new FakeHidDevice()) {
                // Unlike HyProtocolTests, this reply has no status byte. The colours start at byte
                // 5, and the six settings follow at byte 41.
                dev.Reply = Answer(rsp => {
                    Bytes(0x80, 36).CopyTo(rsp, 5);                       // back colour, 8 colours
                    new byte[] { 4, 7, 2, 30, 1, 1 }.CopyTo(rsp, 41);     // brightness, effect, speed, sleep, on, sleep on
                });
                var led = new HyLedParam();
                byte effect = 0, brightness = 0, speed = 0;
                Assert.True(Open().GetLedEffect(1, 0, ref effect, ref brightness, ref speed, ref led.SleepTime, ref led.LedOn,
                                                ref led.SleepOn, ref led.BackColor, ref led.Colors));
                Assert.Equal(Bytes(0x80, 4), led.BackColor);
                Assert.Equal(Bytes(0x84, 32), led.Colors);
                Assert.Equal(new byte[] { 4, 7, 2, 30, 1, 1 }, new[] { brightness, effect, speed, led.SleepTime, led.LedOn, led.SleepOn });
                // The read request is command 0x16 with a single data byte, 0.
                Assert.Equal(new byte[] { 1, 0x16, 0xCB, 0 }, dev.Written[0].Skip(2).Take(4));
            }
        }

        [Fact]
        public void LedEffectIsWrittenAsOneFrameWithReverseAsBitOne() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => { });
                byte[] colors = Bytes(10, 32);
                Assert.True(Open().SetLedEffect(1, 0, 7, 4, 2, 30, 1, 1, 5, new byte[] { 1, 2, 3, 4 }, colors));
                byte[] req = dev.Written[0];
                // The write is command 0x16 with the write bit (0x96) and length 43. That covers
                // the 4 back-colour bytes, the 32 colours and the 7 setting bytes.
                Assert.Equal(new byte[] { 43, 0x96 }, req.Skip(2).Take(2));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }.Concat(colors), req.Skip(5).Take(36));
                // The setting bytes lead with brightness and then effect, which is not their
                // argument order. The last byte is 2.
                Assert.Equal(new byte[] { 4, 7, 2, 30, 1, 1, 2 }, req.Skip(41).Take(7));
            }
        }

        [Fact]
        public void MacroEventsAreReadAtAnAddressAtMostFourteenAtATime() {
            using (var dev = new FakeHidDevice()) {
                // The reply's count, 2, is at byte 7, and its 8 bytes of data follow from byte 8.
                dev.Reply = Answer(rsp => { rsp[7] = 2; Bytes(0xA0, 8).CopyTo(rsp, 8); });
                byte[] data = null;
                Assert.True(Open().ReadMarco(0x0123, 20, ref data));
                Assert.Equal(Bytes(0xA0, 8), data);
                Assert.Equal(new byte[] { 3, 0x19 }, dev.Written[0].Skip(2).Take(2));
                // As in the Hy protocol, a request for 20 events asks for 14. Here the request is
                // only address and count under command 0x19.
                Assert.Equal(new byte[] { 0x23, 0x01, 14 }, dev.Written[0].Skip(5).Take(3));
            }
        }

        [Fact]
        public void AKeyIsBoundToAMacroWithItsWideKeyIdAddressAndLength() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => { });
                // The arguments are key, length and address, but the request sends the address
                // before the length. Key 0xED goes out as the two bytes 0x92, 0xC1.
                Assert.True(Open().SetKeyMacro(0xED, 0x10, 0x0123));
                Assert.Equal(new byte[] { 6, 0xA0 }, dev.Written[0].Skip(2).Take(2));
                Assert.Equal(new byte[] { 0x92, 0xC1, 0x23, 0x01, 0x10, 0x00 }, dev.Written[0].Skip(5).Take(6));
                short len = 0, address = 0;
                Assert.True(Open().GetKeyMacro(0xED, ref len, ref address));
                // The binding is read with the same command 0x20 without the write bit. It sends
                // only the two bytes of the wide key id.
                Assert.Equal(new byte[] { 2, 0x20, 0x92, 0xC1 }, dev.Written[1].Skip(2).Take(2).Concat(dev.Written[1].Skip(5).Take(2)));
            }
        }

        [Fact]
        public void ToggleKeysAreWrittenAsThreeWordsLowByteFirst() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => { });
                // The three arrays are interleaved per key, one word from each, low byte first.
                // For the first key that gives 0x0104, 0x0205 and 300 (0x012C, sent as 0x2C,
                // 0x01).
                Assert.True(Open().SetTglFunction(new short[] { 0x0104, 0x05 }, new short[] { 0x0205, 0x06 }, new short[] { 300, 10 }));
                Assert.Equal(new byte[] { 0x04, 0x01, 0x05, 0x02, 0x2C, 0x01, 0x05, 0, 0x06, 0, 10, 0 }, dev.Written[0].Skip(5).Take(12));
            }
        }

        [Fact]
        public void TheReceiversStatusFillsABufferOfTheReplysLength() {
            using (var dev = new FakeHidDevice()) {
                // This reply is built by hand. It changes the head byte to 0x02 and leaves the
                // write bit as sent, and its length byte of 4 matches the buffer the caller gives.
                dev.Reply = req => {
                    byte[] rsp = (byte[])req.Clone();
                    rsp[1] = 0x02;
                    rsp[2] = 4;
                    new byte[] { 1, 1, 0x12, 0x34 }.CopyTo(rsp, 7);
                    return rsp;
                };
                byte[] status = new byte[4];
                Assert.True(Open().GetWirelessConnectStatus(ref status, status.Length));
                Assert.Equal(new byte[] { 1, 1, 0x12, 0x34 }, status);
            }
        }

        [Fact]
        public void SingleTriggerTravelsAreReadFifteenKeysAtATime() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => {
                    // Each key's entry is 4 bytes from byte 5: a 2-byte key id, then a 2-byte
                    // travel. The fake sets each travel's low byte to the key's low byte plus 100.
                    for (int i = 0; i < rsp[2] / 4; i++) rsp[7 + 4 * i] = (byte)(rsp[5 + 4 * i] + 100);
                });
                List<byte> keys = Bytes(1, 20).ToList();
                List<short> travels = null;
                Open().GetSingleTrggerKeysParam(keys, ref travels);
                Assert.Equal(keys.Select(k => (short)(k + 100)), travels);
                // The 20 keys go in two requests: 15 keys (length 60), then 5 (length 20).
                Assert.Equal(new byte[] { 60, 20 }, dev.Written.Select(r => r[2]));
                // Key 1 goes out as 0x01, 0xF0 and key 2 as 0x02, 0x00. The travel bytes between
                // them are zero in the request.
                Assert.Equal(new byte[] { 0x01, 0xF0, 0, 0, 0x02, 0x00 }, dev.Written[0].Skip(5).Take(6));
            }
        }

        [Fact]
        public void SingleTriggerTravelsAreWrittenPerKey() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => { });
                // Command 0x1D with the write bit is 0x9D. Each key sends its 2-byte id and then
                // its travel, two keys making length 8. Key 0xEA widens to 0x83, 0xC1.
                Assert.True(Open().SetSingleTrigger(new List<byte> { 0x04, 0xEA }, new List<short> { 0x2020, 0x0A0A }));
                Assert.Equal(new byte[] { 8, 0x9D }, dev.Written[0].Skip(2).Take(2));
                Assert.Equal(new byte[] { 0x04, 0x00, 0x20, 0x20, 0x83, 0xC1, 0x0A, 0x0A }, dev.Written[0].Skip(5).Take(8));
            }
        }

        [Fact]
        public void DksRecordsAreReadIntoTheCallersListFourKeysAtATime() {
            using (var dev = new FakeHidDevice()) {
                // Each DKS record is 15 bytes starting at byte 5. The fake writes the record's key
                // plus 100 into the record's third byte, which is read back as DKS_Key1.
                dev.Reply = Answer(rsp => {
                    for (int i = 0; i < rsp[2] / 15; i++) rsp[7 + 15 * i] = (byte)(rsp[5 + 15 * i] + 100);
                });
                List<byte> keys = Bytes(1, 5).ToList();
                List<HyKeyParam> records = null;
                // records starts out null and comes back holding one record per key, in the keys'
                // order.
                Open().GetDKSKeysParam(keys, ref records);
                Assert.Equal(keys, records.Select(r => r.KeyId));
                Assert.Equal(keys.Select(k => (byte)(k + 100)), records.Select(r => r.DKS_Key1));
                // Five keys take two requests: four records (length 60), then one (length 15).
                Assert.Equal(new byte[] { 60, 15 }, dev.Written.Select(r => r[2]));
            }
        }

        [Fact]
        public void TravelCalibrationGivesBottomAndTopApart() {
            using (var dev = new FakeHidDevice()) {
                dev.Reply = Answer(rsp => {
                    // Twelve 32-bit values from byte 6, laid out as BitConverter writes them: the
                    // first six are bottom, the last six are top.
                    for (int i = 0; i < 12; i++) BitConverter.GetBytes(1000 * (i + 1)).CopyTo(rsp, 6 + 4 * i);
                });
                int[] bottom = null, top = null;
                Assert.True(Open().GetTravelAdjustData(ref bottom, ref top));
                Assert.Equal(new[] { 1000, 2000, 3000, 4000, 5000, 6000 }, bottom);
                Assert.Equal(new[] { 7000, 8000, 9000, 10000, 11000, 12000 }, top);
            }
        }

        [Fact]
        public void KeyTravelIsTheReportTheDeviceSendsOfItself() {
            using (var dev = new FakeHidDevice()) {
                var report = new byte[65];
                // In this protocol the test checks byte 7 of the unprompted report and expects no
                // request to be written.
                report[7] = 0x2A;
                dev.Input.Add(report);
                byte[] data = null;
                Assert.True(Open().GetKeyTravel(ref data));
                Assert.Equal(0x2A, data[7]);
                Assert.Empty(dev.Written);
            }
        }

        [Fact]
        public void OverTheDongleTheReplyIsTheFeatureReportThatNoLongerCarriesTheRequestHead() {
            using (var dev = new FakeHidDevice()) {
                // The fake first queues an unchanged copy of the request. It then returns the
                // reply with head 0x55 and profile 3, which is queued after that copy.
                dev.Reply = req => {
                    dev.Input.Add((byte[])req.Clone());
                    byte[] rsp = (byte[])req.Clone();
                    rsp[1] = 0x55;
                    rsp[6] = 3;
                    return rsp;
                };
                byte profile = 0;
                Assert.True(Open(isDongle: true).GetProfileId(ref profile));
                Assert.Equal(3, profile);
                // Reading 3 and writing once shows that over the dongle the copy still headed 0xAA
                // is passed over for the reply headed 0x55.
                Assert.Single(dev.Written);
            }
        }
    }
}
