/*
 * Window that loads a web portal page into its frame on construction. If setting the source
 * throws, the message and stack trace go to the Info log and the frame stays empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// PelsaNoWebWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PelsaNoWebWindow : Window
    {
        public PelsaNoWebWindow()
        {
            InitializeComponent();

            try
            {
                frame.Source = new Uri("http://forum.example/portal.php");
            }

            catch (Exception ex)
            {
                Shell.WriteLine(ErrorLev.Info, ex.Message + ex.StackTrace);
                return;
            }
        }
    }
}
