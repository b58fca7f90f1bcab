using System.IO;

namespace BelteTor
{
    public static class SensorInterface
    {
        /// <summary>
        /// Creates the sensor data folder of a product model, home\Sensor\VVVVPPPP (VID and PID in
        /// hex, as the common devices name their folders), and points SensorParameterPath at it.
        /// </summary>
        public static void CreateDataDirecty<T>(this T sensor, string homeDirectory, ushort vid, ushort pid) where T : ISensor
        {
            string path = string.Format(@"{0}\Sensor\{1:X4}{2:X4}", homeDirectory, vid, pid);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            sensor.SensorParameterPath = path;
        }
    }
}
