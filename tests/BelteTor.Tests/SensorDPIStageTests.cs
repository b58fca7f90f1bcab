using System.Linq;
using Xunit;

namespace BelteTor.Tests {
    // The sensor code-to-DPI tables of SensorDPIStage.
    public class SensorDPIStageTests {
        [Fact]
        public void Sensor3311AboveTwentyThousandStopsAtTheDoubledBaseCodes() {
            var table = SensorDPIStage.GetSensorDPIStage(SensorIndex.Sensor_3311, 20200);
            // 200 base codes up to 10000, then 100 doubled ones (0x1100 | base code) up to 20000.
            Assert.Equal(300, table.Count);
            Assert.Equal(20000, table.Values.Max());
            Assert.Equal(20000, table[0x1100 | 235]);
        }
    }
}
