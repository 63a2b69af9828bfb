using System;

namespace RaltaNia.Pages
{
    public class DeviceDataExchangeInfo
    {
        public string Ecurrent
        {
            set { _ecurrent = value; }
            get
            {
                return this._ecurrent;
            }
            
        }
        public DeviceDataExchangeInfo(String time, String vol, String speed, String ecurrent, String cpuid, String dttemp, String motortemp, String recode)
        {
            _time = time;
            _voltage = vol;
            _speed = speed;
            _ecurrent = ecurrent;//电流
            _cpuid = cpuid;
            _dttemp = dttemp;
            _motortemp = motortemp;
            _recode = recode;
        }

        private String _time;

        private String _voltage;

        private String _speed;
        private String _ecurrent;
        private String _cpuid;
        private String _dttemp;
        private String _motortemp;
        private String _recode;

        public string Speed
        {
            set { _speed = value; }
            get { return this._speed; }
        }

        public string Voltage
        {
            set { _voltage = value; }
            get { return this._voltage; }
        }
        public string Time
        {
            set { _time = value; }
            get { return this._time; }
        }
        public string CPU_id
        {
            set { _cpuid = value; }
            get { return this._cpuid; }
        }
        public string DtTemp
        {
            set { _dttemp = value; }
            get { return this._dttemp; }
        }

        public string MotorTemp
        {
            set { _motortemp = value; }
            get { return this._motortemp; }
        }
        public string Recode
        {
            set { _recode = value; }
            get { return this._recode; }
        }
    }
}
