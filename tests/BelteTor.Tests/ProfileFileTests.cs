/*
 * Tests that profile objects survive being saved and read back through XmlHelper and copied
 * through ObjectOperator.Clone. xUnit builds a new instance for each test, so each test gets its
 * own temporary directory, created in the constructor and deleted recursively with its files in
 * Dispose. One test saves a travel profile to XML and reads it back. Another expects a missing
 * file to give null and a truncated file to throw. A third decodes a SavePathParam list from a
 * stream, and the last checks that a clone keeps its data but loses the event subscribers of the
 * original.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Xunit;

namespace BelteTor.Tests {
    public class ProfileFileTests : IDisposable {
        /// <summary>
        /// The GUID suffix keeps the directories of separate test instances or runs from colliding.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "bt-profile-" + Guid.NewGuid().ToString("N"));

        public ProfileFileTests() {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose() {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void TravelProfileSurvivesItsXmlFile() {
            // HyDeviceBase.SaveTravelProfile / DecodeTravelProfile.
            HyTravelProfile saved = new HyTravelProfile().GetGameProfile(ProfileType.Game_WLLT_BASIC);
            saved.GmType = ProfileType.Game_WLLT_BASIC;
            // Only GmType and GlobalTravel are set here, so the other values asserted below must
            // come from the Game_WLLT_BASIC preset that GetGameProfile returns.
            saved.GlobalTravel = 20;
            string path = Path.Combine(_dir, "TravelProfile.xml");
            Assert.True(XmlHelper.SaveObjectAsXml(saved, path));

            HyTravelProfile read = XmlHelper.DecodeXml<HyTravelProfile>(path);
            Assert.Equal(ProfileType.Game_WLLT_BASIC, read.GmType);
            Assert.Equal(new byte[] { 0xE0, 0xE4, 0xE3 }, read.SingleTravelKeys);
            Assert.Equal(new byte[] { 10, 10, 35 }, read.SingleTravels);
            Assert.Equal(new byte[] { 0x1A, 0x04, 0x16, 0x07 }, read.QuickTravelList);
            Assert.Equal(8, read.QuickTPressedTravel);
            Assert.Equal(20, read.GlobalTravel);
            // The test expects SingleTravelDict to come back empty after the round trip.
            Assert.Empty(read.SingleTravelDict);
        }

        [Fact]
        public void MissingFileGivesNothingAndBrokenFileThrows() {
            Assert.Null(XmlHelper.DecodeXml<HyTravelProfile>(Path.Combine(_dir, "none.xml")));
            string broken = Path.Combine(_dir, "broken.xml");
            // The document breaks off inside GlobalTravel, so it is not well-formed XML.
            File.WriteAllText(broken, "<?xml version=\"1.0\"?><HyTravelProfile><GlobalTravel>2");
            // XmlSerializer reports a malformed document as InvalidOperationException, not
            // XmlException.
            Assert.Throws<InvalidOperationException>(() => XmlHelper.DecodeXml<HyTravelProfile>(broken));
        }

        [Fact]
        public void LedPathsComeFromTheProductResource() {
            // ProfileBase/SavePathParam.GetLedPathParam read a product DLL's LightDataProfile.xml.
            const string xml = "<?xml version=\"1.0\"?><ArrayOfSavePathParam>" +
                "<SavePathParam><PathType>2</PathType><SaveIndex>1</SaveIndex><KeyIdIndex>7</KeyIdIndex><PathData>M 0 0 L 4 4</PathData></SavePathParam>" +
                "</ArrayOfSavePathParam>";
            var resource = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            List<SavePathParam> paths = XmlHelper.DecodeXmlFromResource<List<SavePathParam>>(resource);
            Assert.Single(paths);
            Assert.Equal(2, paths[0].PathType);
            Assert.Equal(7, paths[0].KeyIdIndex);
            Assert.Equal("M 0 0 L 4 4", paths[0].PathData);
            // A product without the resource keeps an empty list.
            Assert.Empty(new SavePathParam(typeof(ProfileFileTests).Assembly).LedPathParams);
        }

        [Fact]
        public void ClonedParamKeepsItsValuesAndDropsItsHandlers() {
            // Profiles are cloned with BinaryFormatter (ObjectOperator.Clone; DeviceBase.Clone adds
            // UBinder, which reads DeviceBase.ProductDllPaths and so does not load here).
            var param = new KeyButtonParamBase((DeviceBase)null) { Name = "Paste", Context = "ctx" };
            // Setting one array element checks that the contents of the array are copied, not just
            // its reference.
            param.Data[1] = 25;
            int calls = 0;
            var listener = new Listener(() => calls++);
            param.PropertyChanged += listener.OnChanged;
            var list = new List<KeyButtonParamBase> { param };
            var clone = ObjectOperator.Clone(list);

            Assert.Equal("Paste", clone[0].Name);
            Assert.Equal("ctx", clone[0].Context);
            Assert.Equal(25, clone[0].Data[1]);
            // The clone raises nothing that reaches the listener, so the count stays 0.
            clone[0].Name = "Copy";
            Assert.Equal(0, calls);
            // The original still has its subscription, which shows that the handler was live when
            // the object was cloned.
            param.Name = "Cut";
            Assert.Equal(1, calls);
        }

        // Not serializable: a handler that went into the stream would make Serialize throw.
        class Listener {
            readonly Action _onChanged;
            public Listener(Action onChanged) { _onChanged = onChanged; }
            public void OnChanged(object sender, PropertyChangedEventArgs e) { _onChanged(); }
        }
    }
}
