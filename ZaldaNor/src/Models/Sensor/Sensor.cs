/*
 * Holds one sensor's current, minimum and maximum values, each raising its own event whenever it
 * is set, even to the same value. Setting CurrentValue also stamps the time that CurrentValueAge
 * is measured from.
 */
using System;

namespace ZaldaNor.Models.Sensor
{
    public class Sensor
    {
        public event Action SensorCurrentUpdated;
        public event Action SensorMinUpdated;
        public event Action SensorMaxUpdated;
        
        /// <summary>
        /// Before the first set, the age is measured from DateTime.MinValue and so is very large.
        /// </summary>
        public TimeSpan  CurrentValueAge { get { return DateTime.Now - sensorLastUpdatedTimestamp; } }

        private DateTime sensorLastUpdatedTimestamp = DateTime.MinValue;

        public string Name { get; set; }

        private float _currentValue;
        public float CurrentValue
        {
            get { return _currentValue; }
            set
            {
                sensorLastUpdatedTimestamp = DateTime.Now;
                _currentValue = value;

                SensorCurrentUpdated?.Invoke();
            }
        }

        private float _minValue;
        public float MinValue
        {
            get { return _minValue; }
            set {  _minValue = value; SensorMinUpdated?.Invoke(); }
        }

        private float _maxValue;
        public float MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; SensorMaxUpdated?.Invoke(); }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Range and NormalRange raise no events when changed.
        /// </summary>
        public (float Min, float Max) Range { get; set; }
        public (float Min, float Max) NormalRange { get; set; }

    }
}
