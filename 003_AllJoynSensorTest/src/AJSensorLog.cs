/*
 * Groups the observable collections of sensor readings and signal events. The constructor starts
 * both collections empty rather than null.
 */
using System.Collections.ObjectModel;

namespace AllJoynSensorTest
{
    public class AJSensorLog
    {
        public AJSensorLog() {
            this.SensorData = new ObservableCollection<AJSensorData>();
            this.SensorEvents = new ObservableCollection<AJSensorEvent>();
        }
        public ObservableCollection<AJSensorData> SensorData { get; set; }
        public ObservableCollection<AJSensorEvent> SensorEvents { get; set; }
    }
}
