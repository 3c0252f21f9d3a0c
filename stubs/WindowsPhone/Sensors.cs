// Stand-in of the phone's sensors (Microsoft.Devices.Sensors) and of XNA's Vector3: a started sensor
// reports the readings the host gives (Emulator "sensor accel X Y Z", "sensor compass HEADING ACCURACY").
// As on the phone, the compass asks for calibration when its accuracy is worse than 20 degrees.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}

namespace Microsoft.Devices.Sensors
{
    public class SensorReadingEventArgs<T> : EventArgs
    {
        public T SensorReading { get; internal set; }
    }

    public class CalibrationEventArgs : EventArgs { }

    public class AccelerometerFailedException : Exception { }

    public class AccelerometerReadingEventArgs : EventArgs
    {
        public double X { get; internal set; }
        public double Y { get; internal set; }
        public double Z { get; internal set; }
        public DateTimeOffset Timestamp { get; internal set; }
    }

    public struct CompassReading
    {
        public double TrueHeading { get; internal set; }
        public double MagneticHeading { get; internal set; }
        public double HeadingAccuracy { get; internal set; }
        public DateTimeOffset Timestamp { get; internal set; }
    }

    public abstract class SensorBase
    {
        internal static readonly List<SensorBase> Started = new List<SensorBase>();

        public bool IsDataValid { get; internal set; }
        /// <summary>
        /// TimeBetweenUpdates is ignored here: readings arrive only when the host reports one, not
        /// at the set interval as on the phone.
        /// </summary>
        public TimeSpan TimeBetweenUpdates { get; set; }

        public void Start()
        {
            lock (Started) if (!Started.Contains(this)) Started.Add(this);
        }

        public void Stop()
        {
            lock (Started) Started.Remove(this);
        }

        internal static List<T> Running<T>() where T : SensorBase
        {
            lock (Started) return Started.OfType<T>().ToList();
        }
    }

    public sealed class Accelerometer : SensorBase
    {
        /// <summary>
        /// IsSupported is fixed to true for both sensors in this stub, unlike the phone, where it
        /// is false on hardware without that sensor.
        /// </summary>
        public static bool IsSupported { get { return true; } }

        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        /// <summary>Host: a reading of the accelerometer, in g.</summary>
        internal static void Report(double x, double y, double z)
        {
            foreach (Accelerometer sensor in Running<Accelerometer>())
            {
                sensor.IsDataValid = true;
                if (sensor.ReadingChanged != null)
                    sensor.ReadingChanged(sensor, new AccelerometerReadingEventArgs { X = x, Y = y, Z = z, Timestamp = DateTimeOffset.Now });
            }
        }
    }

    public sealed class Compass : SensorBase
    {
        public static bool IsSupported { get { return true; } }

        public event EventHandler<SensorReadingEventArgs<CompassReading>> CurrentValueChanged;
        public event EventHandler<CalibrationEventArgs> Calibrate;

        /// <summary>Host: a heading (degrees) and its accuracy (degrees).</summary>
        internal static void Report(double heading, double accuracy)
        {
            foreach (Compass sensor in Running<Compass>())
            {
                sensor.IsDataValid = true;
                if (accuracy > 20 && sensor.Calibrate != null) sensor.Calibrate(sensor, new CalibrationEventArgs());
                // TrueHeading is set to the magnetic heading here, while the phone corrects it by
                // the local declination.
                if (sensor.CurrentValueChanged != null)
                    sensor.CurrentValueChanged(sensor, new SensorReadingEventArgs<CompassReading>
                    {
                        SensorReading = new CompassReading { TrueHeading = heading, MagneticHeading = heading, HeadingAccuracy = accuracy, Timestamp = DateTimeOffset.Now }
                    });
            }
        }
    }
}
