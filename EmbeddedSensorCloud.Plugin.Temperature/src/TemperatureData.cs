/*
 * Holds one reading as a timestamp and a float value, both freely settable with no checks.
 */
using System;

namespace EmbeddedSensorCloud.Plugin.Temperature
{
    internal class TemperatureData
    {
        private DateTime date;
        private float value;

        public DateTime Date
        {
            get { return this.date; }
            set { this.date = value; }
        }

        public float Value
        {
            get { return this.value; }
            // Here value is the setter's implicit parameter, so this.value is needed to name the
            // field.
            set { this.value = value; }
        }
    }
}
