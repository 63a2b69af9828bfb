/*
 * Keeps at most one CommonHeaderData per (module type, module id) pair in a list. A push with an
 * existing key replaces the old entry, and lookups hand out copies of the stored entries.
 */
using System.Collections.Generic;

namespace MotorUtility
{
    /// <summary>
    /// 模块公共头信息
    /// </summary>
    public class CommonHeaderData
    {
        public robot_property_t robot;
        public module_property_t module;
        public uint appVersion;
        public uint loaderVersion;
        public byte[] deviceId;

        /// <summary>
        /// MemberwiseClone is shallow. The struct fields and versions are copied, but the deviceId
        /// array is shared with the stored entry.
        /// </summary>
        public CommonHeaderData Clone()
        {
            return (CommonHeaderData)MemberwiseClone();
        }
    }

    /// <summary>
    /// 按模块类型与ID保存模块信息
    /// </summary>
    public class RefereeData
    {
        private List<CommonHeaderData> m_moduleData;

        public RefereeData()
        {
            m_moduleData = new List<CommonHeaderData>();
        }

        /// <summary>
        /// Scans the list linearly and returns the first match, or -1 when no entry has both the
        /// type and the id.
        /// </summary>
        private int FindIndex(byte muduleType, byte moudleId)
        {
            for (int i = 0; i < m_moduleData.Count; i++)
            {
                if (m_moduleData[i].module.type == muduleType && m_moduleData[i].module.id == moudleId)
                    return i;
            }
            return -1;
        }

        public CommonHeaderData FindData(byte muduleType, byte moudleId)
        {
            int index = FindIndex(muduleType, moudleId);
            if (index == -1)
                return null;

            // Returns a clone, so replacing fields on the result leaves the stored entry
            // unchanged. Writes into its deviceId array still reach the stored entry.
            return m_moduleData[index].Clone();
        }

        public void Push(CommonHeaderData item)
        {
            // Stores the caller's object itself, not a clone, so later changes made by the caller
            // alter the stored entry.
            int index = FindIndex(item.module.type, item.module.id);
            if (index == -1)
                m_moduleData.Add(item);
            else
                m_moduleData[index] = item;
        }

        public void Clear()
        {
            m_moduleData.Clear();
        }
    }
}
