using System;

namespace RaltaNia
{
    /// <summary>
    /// 程序的全局信息
    /// </summary>
    public static class MainApp
    {
        /// <summary>程序所在目录</summary>
        public static readonly string RootPath = AppDomain.CurrentDomain.BaseDirectory;
    }
}
