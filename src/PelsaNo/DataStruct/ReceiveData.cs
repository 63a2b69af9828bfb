/*
 * Declares progress states for bin flashing, firmware upgrade and the motor-controller test, with
 * no logic attached. Values are implicit from 0, and TestStep puts Failed (3) before Finish (4),
 * so its numbers differ from the other two enums.
 */
using System.Collections.Concurrent;

namespace PelsaNo.DataStruct
{
    /// <summary>
    /// Implicit values run UnStart 0, Loading 1, Finish 2, Failed 3.
    /// </summary>
    public enum TelloLoderStep
    {
        /// <summary>未开始bin文件烧写</summary>
        UnStart,
        /// <summary>bin文件烧写中</summary>
        Loading,
        /// <summary>bin文件烧写完成</summary>
        Finish,
        /// <summary>bin文件烧写失败</summary>
        Failed,
    }

    /// <summary>
    /// Tello升级状态
    /// </summary>
    public enum TelloUpdateState
    {
        /// <summary>未开始升级固件</summary>
        UnStart,
        /// <summary>固件升级中</summary>
        Updating,
        /// <summary>固件升级完成</summary>
        Finish,
        /// <summary>固件升级失败</summary>
        Failed,
    }

    /// <summary>
    /// 测试进度状态
    /// </summary>
    public enum TestStep
    {
        /// <summary>未开始进行电管测试</summary>
        UnStart,
        /// <summary>获取3508固件信息中</summary>
        Loading,
        /// <summary>进行电管测试</summary>
        Testing,
        /// <summary>电管测试失败</summary>
        Failed,
        /// <summary>电管测试完成</summary>
        Finish,
        /// <summary>电管测试停止</summary>
        Stop,
    }
}
