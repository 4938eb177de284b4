/*
 * Carries one boolean signal from a device's motion or water sensor. LogString formats it as a
 * timestamped device-name line followed by the event type, left-aligned in 16 characters, and its
 * value.
 */
using System;

namespace AllJoynSensorTest
{
    public class AJSensorEvent : EventArgs
	{
        public AJSensorEvent() { }
        public AJSensorDevice AJDevice { get; set; }
        public DateTime Timestamp { get; set; }
        public enum SensorEventType
        {
            MotionSensorDetected,
            WaterSensorDetected
        }
        public SensorEventType EventType { get; set; }
        public Boolean BooleanValue { get; set; }
        public string LogString
        {
            get
            {
                string str = "";
                string devname = "?";
                if (AJDevice != null) devname = AJDevice.DeviceName;
                str += string.Format("{0} {1}" + Environment.NewLine, this.Timestamp.ToString("HH:mm:ss"), devname);
                str += string.Format("  シグナル:{0,-16}, センサ値:{1}", EventType, BooleanValue);
                return str;            
            }
        }
    }
}
