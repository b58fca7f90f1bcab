/*
 * Builds, for each sensor type, a table from an integer key to a DPI value. GetSensorDPIStage is
 * the only public entry point; it dispatches on SensorIndex and builds a fresh dictionary on every
 * call. A sensor index with no case gets an empty dictionary. Several tables go past their base
 * range by taking the key whose DPI is half the target and OR-ing a constant into it. Every table
 * is filled with Dictionary.Add, so each key may appear only once.
 */
using System.Collections.Generic;
using ToolLibrary;
using System.Windows.Media.Effects;
using HidControl;
using System.Windows;

namespace BelteTor
{
    public class SensorDPIStage
    {

        /// <summary>
        /// Walks keys 1 to 235 and skips the 33 listed values plus 7 and 13. Each kept key gets the
        /// next multiple of 50, so i=1 gives 50, i=6 gives 300 and i=8 gives 350. The 200 kept keys
        /// end at DPI 10000.
        /// </summary>
        private static Dictionary<int, int> Get_Sensor_3311()
        {
            Dictionary<int, int> _dic_dpi = new Dictionary<int, int>();
            int temp_dpi = 0;
            for (int i = 1; i <= 235; i++)
            {
                switch (i)
                {
                    case 20:
                    case 26:
                    case 33:
                    case 40:
                    case 46:
                    case 53:
                    case 60:
                    case 66:
                    case 73:
                    case 80:
                    case 86:
                    case 93:
                    case 100:
                    case 106:
                    case 113:
                    case 120:
                    case 126:
                    case 133:
                    case 140:
                    case 146:
                    case 153:
                    case 160:
                    case 166:
                    case 173:
                    case 180:
                    case 186:
                    case 193:
                    case 200:
                    case 206:
                    case 213:
                    case 220:
                    case 226:
                    case 233:
                        continue;
                    default:
                        if(i!=7 && i!=13)
                        {
                            temp_dpi += 50;
                            _dic_dpi.Add(i, temp_dpi);
                        }

                        break;
                }
            }
            return _dic_dpi;
        }

        private static Dictionary<int, int> Get_Sensor_3104()
        {
            
            // Fixed table with DPI in steps of 100 up to key 105 (4000) and steps of 200 from
            // there. The keys above 4000 follow the halving pattern: 4407 is 4352 + 55, and key 55
            // holds 2100, half of 4200.
            Dictionary<int, int> _dic_dpi = new Dictionary<int, int>() { { 5, 200 }, { 8, 300 }, { 11, 400 }, { 13, 500 }, { 16, 600 }, { 18, 700 }, { 21, 800 }, { 23, 900 }, { 26, 1000 }, { 29, 1100 }, { 31, 1200 }, { 34, 1300 }, { 37, 1400 }, { 39, 1500 }, { 42, 1600 }, { 45, 1700 }, { 47, 1800 }, { 50, 1900 }, { 52, 2000 }, { 55, 2100 }, { 58, 2200 }, { 60, 2300 }, { 63, 2400 }, { 66, 2500 }, { 68, 2600 }, { 71, 2700 }, { 74, 2800 }, { 76, 2900 }, { 79, 3000 }, { 82, 3100 }, { 84, 3200 }, { 87, 3300 }, { 89, 3400 }, { 92, 3500 }, { 95, 3600 }, { 97, 3700 }, { 100, 3800 }, { 103, 3900 }, { 105, 4000 }, { 4407, 4200 }, { 4410, 4400 }, { 4412, 4600 }, { 4415, 4800 }, { 4418, 5000 }, { 4420, 5200 }, { 4423, 5400 }, { 4426, 5600 }, { 4428, 5800 }, { 4431, 6000 }, { 4434, 6200 }, { 4436, 6400 }, { 4439, 6600 }, { 4441, 6800 }, { 4444, 7000 }, { 4447, 7200 }, { 4449, 7400 }, { 4452, 7600 }, { 4455, 7800 }, { 4457, 8000 } };
            return _dic_dpi;
        }

        /// <summary>
        /// Four blocks of 256 consecutive keys, starting at 0, 17408, 34816 and 43520, carry DPI 50
        /// to 12800, 12850 to 25600, 25650 to 38400 and 38450 to 51200, rising by 50 per key.
        /// </summary>
        private static Dictionary<int, int> Get_Sensor_3395()
        {
            Dictionary<int, int> _dic_dpi = new Dictionary<int, int>();
            for (int i = 0; i < 256; i++)
            {
                _dic_dpi.Add(i, 50 * (i + 1));
            }
            for (int i = 0; i < 256; i++)
            {
                _dic_dpi.Add(i + 17408, 50 * (i + 257));
            }
            for (int i = 0; i < 256; i++)
            {
                _dic_dpi.Add(i + 34816, 50 * (i + 513));
            }
            for (int i = 0; i < 256; i++)
            {
                _dic_dpi.Add(i + 43520, 50 * (i + 769));
            }
            return _dic_dpi;
        }

        private static Dictionary<int, int> Get_Sensor_3395_New()
        {
            Dictionary<int, int> _dic_dpi = new Dictionary<int, int>();
            // Position i gets DPI 50*(i+1), up to 26000 at i=519. Below 256 the key is i itself.
            // Above that, x = i/256 and y = i%256, so the key is x*1024 + x*16384 + y = x*17408 +
            // y. Example: i=300 gives x=1, y=44, key 17452, DPI 15050.
            for (int i = 0; i < 520; i++)
            {
                if (i < 256)
                {
                    _dic_dpi.Add(i, 50 * (i + 1));
                }
                else
                {
                    int x = i / 256;
                    int y = i % 256;
                    _dic_dpi.Add((x << 10) + (x << 14) + y, 50 * (i + 1));
                }

            }

            // Positions 260 to 519 are added again with doubled DPI under the same key with 4352
            // OR-ed in. Example: i=260 gives key 17412, then 17412 | 4352 = 21764, with DPI
            // 50*261*2 = 26100. The OR bits never overlap the base key, so these keys cannot clash
            // with the first loop.
            for (int i = 260; i < 520; i++)
            {
                int x = i / 256;
                int y = i % 256;
                _dic_dpi.Add(((x << 10) + (x << 14) + y) | 4352, 50 * (i + 1) * 2);
            }

            return _dic_dpi;
        }

        /// <summary>
        /// Same scheme as Get_Sensor_3395_New, but the base range runs to position 599 (DPI 30000).
        /// The doubled range starts at position 300 and reaches 60000.
        /// </summary>
        private static Dictionary<int, int> Get_Sensor_3950()
        {
            Dictionary<int, int> _dic_dpi = new Dictionary<int, int>();
            for (int i = 0; i < 600; i++)
            {
                if (i < 256)
                {
                    _dic_dpi.Add(i, 50 * (i + 1));
                }
                else
                {
                    int x = i / 256;
                    int y = i % 256;
                    _dic_dpi.Add((x << 10) + (x << 14) + y, 50 * (i + 1));
                }

            }

            for (int i = 300; i < 600; i++)
            {
                int x = i / 256;
                int y = i % 256;
                _dic_dpi.Add(((x << 10) + (x << 14) + y) | 4352, 50 * (i + 1) * 2);
            }

            return _dic_dpi;
        }

        private static Dictionary<int, int> Get_Sensor_3315()
        {
            Dictionary<int, int> _dic_dpi = new Dictionary<int, int>();
            int temp_dpi = 0;
            // Keys 0 to 238, minus the 39 listed values, leave 200 keys carrying 50 to 10000 in
            // steps of 50. Example: i=0 gives 50, i=1 gives 100, i=3 gives 150.
            for (int i = 0; i <= 238; i++)
            {
                switch (i)
                {
                    case 2:
                    case 6:
                    case 12:
                    case 18:
                    case 24:
                    case 31:
                    case 37:
                    case 43:
                    case 49:
                    case 56:
                    case 62:
                    case 68:
                    case 74:
                    case 81:
                    case 87:
                    case 93:
                    case 99:
                    case 106:
                    case 112:
                    case 118:
                    case 124:
                    case 130:
                    case 137:
                    case 143:
                    case 149:
                    case 155:
                    case 162:
                    case 168:
                    case 174:
                    case 180:
                    case 187:
                    case 193:
                    case 199:
                    case 205:
                    case 212:
                    case 218:
                    case 224:
                    case 230:
                    case 236:
                        continue;
                    default:
                        temp_dpi += 50;
                        _dic_dpi.Add(i, temp_dpi);
                        break;
                }
            }
            // Restarts the count at 10000 for keys 118 to 188, skipping 10 listed values. The 61
            // kept keys get 10100 to 16100 in steps of 100 under key 8704 | i, and since i is
            // below 256 that equals 8704 + i, so i=118 becomes 8822.
            temp_dpi = 10000;
            for (int i = 118; i <= 188; i++)
            {
                switch (i)
                {
                    case 120:
                    case 125:
                    case 132:
                    case 145:
                    case 152:
                    case 158:
                    case 165:
                    case 171:
                    case 178:
                    case 185:
                        continue;
                    default:
                        temp_dpi += 100;
                        _dic_dpi.Add(8704 | i, temp_dpi);
                        break;
                }
            }
            // Each target from 16100 to 20000 takes the key whose DPI is half the target (8050 to
            // 10000, all in the first pass) and ORs 4352 into it. The search stops at the first
            // match.
            for (int i = 16100; i <= 20000; i += 100)
            {
                int predpiorig = i / 2;
                int pdpi = 0;
                foreach (KeyValuePair<int, int> item in _dic_dpi)
                {
                    if (predpiorig == item.Value)
                    {
                        pdpi = 4352 | item.Key;
                        break;
                    }
                }
                _dic_dpi.Add(pdpi, i);
            }
            // Targets 20200 to 32000 in steps of 200 halve to 10100 to 16000, which only the
            // second pass holds. Example: 20200 halves to 10100 at key 8822, and 13056 | 8822
            // gives 13174.
            for (int i = 20200; i <= 32000; i += 200)
            {
                int predpiorig = i / 2;
                int pdpi = 0;
                foreach (KeyValuePair<int, int> item in _dic_dpi)
                {
                    if (predpiorig == item.Value)
                    {
                        pdpi = 13056 | item.Key;
                        break;
                    }
                }
                _dic_dpi.Add(pdpi, i);
            }
            return _dic_dpi;
        }
        public static Dictionary<int, int> GetSensorDPIStage(SensorIndex index, int MaxDPi)
        {
            Dictionary<int, int> _dic_dpi = new Dictionary<int, int>();
            switch (index)
            {
                case SensorIndex.Sensor_3311:
                    _dic_dpi = Get_Sensor_3311();
                    if (MaxDPi > 10000)
                    {
                        // For MaxDPi above 10000, each target 10000+i in steps of 100 uses the
                        // base key (at most 255) whose DPI is half of it. Example: target 10100
                        // looks for 5050. The match gets 4352 OR-ed in. Without a break the last
                        // match is kept. Key 0 is never in this table, so pdpi 0 means no match
                        // and the target is skipped.
                        for (int i = 100; i <= (MaxDPi - 10000); i += 100)
                        {
                            int predpiorig = (i + 10000) / 2;
                            int pdpi = 0;
                            foreach (KeyValuePair<int, int> item in _dic_dpi)
                            {
                                if (item.Value == predpiorig && item.Key <= 255)
                                {
                                    pdpi = item.Key;
                                }
                            }
                            if (pdpi != 0)
                            {
                                _dic_dpi.Add((pdpi & 255) | 4352, 10000 + i);
                            }
                        }
                    }

                    break;
                case SensorIndex.Sensor_3104:
                    _dic_dpi = Get_Sensor_3104();
                    break;
                case SensorIndex.Sensor_3395:
                    _dic_dpi = Get_Sensor_3395_New();
                    break;
                case SensorIndex.Sensor_3950:
                    _dic_dpi = Get_Sensor_3950();
                    break;
                case SensorIndex.Sensor_3955:
                    // Keys 0 to MaxDPi-1 map to DPI 1 to MaxDPi. A MaxDPi of zero or less leaves
                    // the table empty.
                    for (int i = 0; i < MaxDPi; i++)
                    {
                        _dic_dpi.Add(i, i + 1);
                    }
                    break;
                case SensorIndex.Sensor_3315:
                    _dic_dpi = Get_Sensor_3315();
                    break;
            }
            return _dic_dpi;
        }

    }
}
