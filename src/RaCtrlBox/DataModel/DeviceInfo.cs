/*
 * Holds one device's details as display strings: time, description, loader and app versions, CPU
 * id, and module type and id. All values are set through the constructor and exposed as plain
 * get/set properties with no conversion or validation.
 */
namespace RaCtrlBox.DataModel
{
    public class DeviceInfo
    {
       private string _time;
        private string _description;
        private string _loadder;
        private string _app;
        private string _cpuid;
        private string _moduleType;
        private string _moduleID;


        #region publicpropertys
        public string App { get { return _app; } set { _app = value; } }
        public string Loadder { get { return _loadder; } set { _loadder = value; } }
        public string Description { get { return _description; } set { _description = value; } }
        public string Time { get { return _time; } set { _time = value; } }
        public string CPU_id { get { return _cpuid; } set { _cpuid = value; } }
       
        public string Module_Type { get { return _moduleType; } set { _moduleType = value; } }
        public string Module_Id { get { return _moduleID; } set { _moduleID = value; } }
        #endregion




        /// <summary>
        /// Arguments go to the fields in parameter order. Nothing is checked, so null strings are
        /// stored as given.
        /// </summary>
        public DeviceInfo(string time, string description, string loadder, string app, string cpuid, string moduletype, string moduleid)
        {

            _time = time;
            _description = description;
            _loadder = loadder;
            _app = app;
            _cpuid = cpuid;
            _moduleType = moduletype;
            _moduleID = moduleid;
        }
    }
}
