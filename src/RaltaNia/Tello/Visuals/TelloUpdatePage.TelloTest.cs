using System;
using System.Windows.Controls;

namespace RaltaNia.Tello_Pages
{
    /// <summary>
    /// 工厂测试（TelloTester）从其线程发起升级：在界面线程上按下对应的升级按钮
    /// </summary>
    public partial class TelloUpdatePage : ITelloTestPage
    {
        public void StartUpdate(string type)
        {
            Dispatcher.BeginInvoke(new Action(() => OnUpdateFromService(new Button { Tag = type }, null)));
        }
    }
}
