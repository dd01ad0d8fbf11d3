// Stand-in for the phone's accelerometer (Microsoft.Devices.Sensors), which a desktop does not have:
// each line "X Y Z" of standard input, in g and the invariant culture, is one reading.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Microsoft.Devices.Sensors
{
    internal class AccelerometerReadingEventArgs : EventArgs
    {
        public AccelerometerReadingEventArgs(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    internal class Accelerometer
    {
        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        public void Start()
        {
            TextReader input = Console.In;
            new Thread(() => Read(input)) { IsBackground = true }.Start();
        }

        private void Read(TextReader input)
        {
            string line;
            // Unlike the phone's sensor, which reports at a steady rate, this stub raises
            // ReadingChanged only when a line arrives, and it skips lines that are not three
            // numbers.
            while ((line = input.ReadLine()) != null)
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                double[] values = new double[3];
                if (parts.Length == 3
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out values[0])
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[1])
                    && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out values[2]))
                    ReadingChanged?.Invoke(this, new AccelerometerReadingEventArgs(values[0], values[1], values[2]));
            }
        }
    }
}
