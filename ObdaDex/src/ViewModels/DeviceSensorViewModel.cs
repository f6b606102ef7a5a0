/*
 * Exposes one sensor's name and its current, minimum and maximum readings as display strings, and
 * raises a change notice for each reading when the sensor reports that it changed.
 */
using ZaldaNor.Models.Sensor;

namespace ObdaDex.ViewModels
{
    class DeviceSensorViewModel : BaseViewModel
    {
        public string SensorName => Sensor.Name;

        /// <summary>
        /// Two decimal places, e.g. 3.14159 shows as "3.14".
        /// </summary>
        public string SensorValue => string.Format("{0:0.00}", Sensor.CurrentValue);
        public string SensorMin => string.Format("{0:0.00}", Sensor.MinValue);
        public string SensorMax => string.Format("{0:0.00}", Sensor.MaxValue);

        private Sensor Sensor { get; set; }
        public DeviceSensorViewModel(Sensor sensor)
        {
            // With a null sensor no handlers are attached and Sensor stays unset.
            if (sensor == null) return;
            this.Sensor = sensor;

            this.Sensor.SensorCurrentUpdated += Sensor_SensorCurrentUpdated;
            this.Sensor.SensorMinUpdated += Sensor_SensorMinUpdated;
            this.Sensor.SensorMaxUpdated += Sensor_SensorMaxUpdated;
        }

        private void Sensor_SensorMaxUpdated() => NotifyPropertyChanged("SensorMax");
        private void Sensor_SensorMinUpdated() => NotifyPropertyChanged("SensorMin");
        private void Sensor_SensorCurrentUpdated() => NotifyPropertyChanged("SensorValue");
    }

}
