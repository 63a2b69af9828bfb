/*
 * Plain row for the update list, holding a version, an update time, a status text and a style
 * index. It raises no change events, so after editing a row, UWBUpdatePage clears the list and
 * adds the row back.
 */
using System;

namespace RaltaNia.uwb_Pages
{
    public class ListviewDeviceInfo
    {
        private string _version;
        private string _updatetime;
        private string _all;

        /// <summary>
        /// UWBUpdatePage sets 1 when the versions differ and 0 when they match. These are the two
        /// values BtnStyleConvert maps to styles.
        /// </summary>
        private int _styleInex;

        public string All
        {
            get { return _all; }
            set { _all = value; }
        }
        public string Updatetime
        {
            get
            {
                return _updatetime;
            }
            set
            {
                _updatetime = value;
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        public ListviewDeviceInfo(string version, string updatetime, string all, int styleindex)
        {
            
            this._version = version;
            this._updatetime = updatetime;
            this._all = all;
            this._styleInex = styleindex;

        }
        public int StyleIndex
        {
            get
            {
                return _styleInex;
            }
            set
            {
                _styleInex = value;
            }
        }
    }
}
