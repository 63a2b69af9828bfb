/*
 * Holds one row of GM6020 runtime readings as display strings, with one property per reading for
 * data binding.
 */
namespace RaltaNia.GM6020_Pages
{
    /// <summary>
    /// The class raises no change notification, so a bound view does not see values changed through
    /// the setters later.
    /// </summary>
    public class DeviceDataExchangeInfo
    {
        private string _time;
        private string _voltage;
        private string _rotation;
        /// <summary>
        /// Backs the Speed property.
        /// </summary>
        private string _crcspeed;
        private string _ecurrent;
        /// <summary>
        /// Backs CPU_id; the constructor never sets it, so it stays null until the property is
        /// assigned.
        /// </summary>
        private string _cpuid;
        private string _motortemp;
        private string _recode;


        public string Ecurrent
        {
            get { return _ecurrent; }
            set { _ecurrent = value; }
        }

        public string Speed
        {
            get { return _crcspeed; }
            set { _crcspeed = value; }
        }

        public string Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public string Voltage
        {
            get { return _voltage; }
            set { _voltage = value; }
        }

        public string Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public string CPU_id
        {
            get { return _cpuid; }
            set { _cpuid = value; }
        }

        public string MotorTemp
        {
            get { return _motortemp; }
            set { _motortemp = value; }
        }

        public string Recode
        {
            get { return _recode; }
            set { _recode = value; }
        }

        /// <summary>
        /// The parameter order differs from the field order: current comes before rotation and
        /// speed, so callers must pass values in this order. Values are stored as given, without
        /// checks.
        /// </summary>
        public DeviceDataExchangeInfo(string time, string vol,string ecurrent,string rotation,string crcspeed,string motortemp,string recode)
        {
            _time = time;
            _voltage = vol;
            _rotation = rotation;
            _crcspeed = crcspeed;
            _ecurrent = ecurrent;
            _motortemp = motortemp;
            _recode = recode;
        }
    }
}
