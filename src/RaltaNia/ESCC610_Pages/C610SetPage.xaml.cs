/*
 * Reads and writes the C610 basic parameters, of which only the PWM frequency is exposed in the
 * controls. On load the page hooks update into the thread message filter, registers for
 * MotorBaseSetAck and queries the device; update polls DataManager for a new BasicCheckTime and
 * moves the frequency combo box to match. Saving packs the combo choice into BasicParam_other and
 * sends all basic parameters through DeviceManager, and a successful base ack triggers another
 * query so the combo reflects what the device stored. SetLableContent shows the icon and text for
 * each state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace RaltaNia.ESCC610_Pages
{
    public partial class C610SetPage : Page
    {
        #region variable
        /// <summary>
        /// Error, success and pending icons at indexes 0, 1 and 2; they are filled in OnPageLoaded,
        /// so SetLableContent shows no icon if called before the page has loaded.
        /// </summary>
        private BitmapImage[] ArryIcons = new BitmapImage[3];
        private DataManager m_data;
        private DeviceManager m_deviceMgr;
        #endregion

        public C610SetPage()
        {
            InitializeComponent();
            m_data = DataManager.Instance;
            m_deviceMgr = DeviceManager.Instance;
            this.Loaded += OnPageLoaded;
            this.Unloaded += OnUnloaded;
        }
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Undoes both subscriptions made in OnPageLoaded, so a later load does not subscribe
            // twice.
            ComponentDispatcher.ThreadFilterMessage -= new ThreadMessageEventHandler(update);
            MainThreadEventCenter.Instance.RemoveEvent(EventsCode.MotorBaseSetAck);
        }


        #region windowInit        
        /// <summary>
        /// Timestamp of the basic parameters last applied to the combo box; it starts at the
        /// DateTime default.
        /// </summary>
        private System.DateTime BasicCheckTime;
        private void update(ref MSG msg, ref bool handled)
        {
            if (m_data.BasicCheckTime.CompareTo(BasicCheckTime) != 0)
            {
                BasicCheckTime = m_data.BasicCheckTime;
                // A value from 0 to 3 selects the combo item at that index; any other value leaves
                // the selection as it was.
                byte fre = Utility.BitFormOneByte(m_data.bsBasicRecode, 4, 4);
                if (fre == 0)
                {
                    comboBox_freq.SelectedIndex = 0;
                }
                else if (1 == fre)
                {
                    comboBox_freq.SelectedIndex = 1;
                }
                else if (2 == fre)
                {
                    comboBox_freq.SelectedIndex = 2;
                }
                else if (3 == fre)
                {
                    comboBox_freq.SelectedIndex = 3;
                }
            }
        }


        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(update);
            MainThreadEventCenter.Instance.AddEvent(EventsCode.MotorBaseSetAck, new Action<MotorBaseSetAckEvent>(OnMotorBaseSetAckEvent));
            ArryIcons[0] = new BitmapImage(new Uri(@"pack://application:,,,/images/ico-error-4.png", UriKind.RelativeOrAbsolute));
            ArryIcons[1] = new BitmapImage(new Uri("pack://application:,,,/images/ico-success-4.png", UriKind.RelativeOrAbsolute));
            ArryIcons[2] = new BitmapImage(new Uri(@"pack://application:,,,/images/ico-alert-green.png", UriKind.RelativeOrAbsolute));
            // Only sends the query; the combo box is set later by update, after DataManager
            // records a new BasicCheckTime.
            OnBasicParamGet();
        }

        private void OnMotorBaseSetAckEvent(MotorBaseSetAckEvent ev)
        {
            // Acks of any other type are ignored by this page.
            if (ev.AckType == "base")
            {
                if (ev.Ack == 0)
                {
                    SetLableContent(1, IconBase, LabBaseState, "savingSuccessful");
                    // Reading back after a successful save lets update show the value the device
                    // actually holds.
                    OnBasicParamGet();
                }
                else
                {
                    SetLableContent(0, IconBase, LabBaseState, "savingFailed");
                }
                
            }
        }

        //base default
        private void OnBtnBasicParamDefault(object sender, RoutedEventArgs e)
        {
            // Sends fixed default values; the label is set at once and does not wait for an ack.
            m_deviceMgr.SetMotorBasicInfo(0, 0x01, 0x00, 0x0000, 0x0000, 0x0000, 0x00, "motorC610");
            SetLableContent(1, IconBase, LabBaseState, "resetToDefaultValue");
        }

        //base setting 
        private void OnBtnBasicParamSet(object sender, RoutedEventArgs e)
        {
            // Only BasicParam_other is refreshed from the controls; the id, code, PWM mode and
            // speed fields are sent with whatever values they hold.
            GetCtlValue();
            m_deviceMgr.SetMotorBasicInfo(BasicParam_Id, BasicParam_Code, BasicParam_PwmMode, BasicParam_SpeedP, BasicParam_SpeedI, BasicParam_UserMaxSpeed, BasicParam_other, "motorC610");
            // The pending state stays until OnMotorBaseSetAckEvent reports the outcome.
            SetLableContent(2, IconBase, LabBaseState, "savingIn");
        }

        private void GetCtlValue()
        {
            // Starts with all bits set and clears bits 4 to 7 by the frequency text: 1KHZ gives
            // 0x0F (upper nibble 0), 500HZ keeps bit 4 for 0x1F, 250HZ keeps bit 5 for 0x2F, 125HZ
            // keeps bits 4 and 5 for 0x3F. The match is exact and case-sensitive, and text
            // matching none of them leaves 0xFF.
            BasicParam_other = 0xFF;
            if (string.Equals(comboBox_freq.Text, "1KHZ"))
            {
                BasicParam_other = (byte)(BasicParam_other & 0xEF);
                BasicParam_other = (byte)(BasicParam_other & 0xDF);
                BasicParam_other = (byte)(BasicParam_other & 0xBF);
                BasicParam_other = (byte)(BasicParam_other & 0x7F);
            }
            else if (string.Equals(comboBox_freq.Text, "500HZ"))
            {
                BasicParam_other = (byte)(BasicParam_other & 0xDF);
                BasicParam_other = (byte)(BasicParam_other & 0xBF);
                BasicParam_other = (byte)(BasicParam_other & 0x7F);
            }
            else if (string.Equals(comboBox_freq.Text, "250HZ"))
            {
                BasicParam_other = (byte)(BasicParam_other & 0xEF);
                BasicParam_other = (byte)(BasicParam_other & 0xBF);
                BasicParam_other = (byte)(BasicParam_other & 0x7F);
            }
            else if (string.Equals(comboBox_freq.Text, "125HZ"))
            {
                BasicParam_other = (byte)(BasicParam_other & 0xBF);
                BasicParam_other = (byte)(BasicParam_other & 0x7F);
            }
        }

        //查询基本参数
        private void OnBasicParamGet()
        {
            DeviceManager.Instance.CheckMotorBasicInfo("motorC610");
        }

        /// <summary>
        /// Level 0 shows the error icon in red, 1 the success icon in green, and any other level
        /// the pending icon in yellow-green; contents is a resource key bound with
        /// SetResourceReference, so the text follows the resource if it changes.
        /// </summary>
        private void SetLableContent(int level, Image img, Label lb, string contents)
        {
            if (level == 0)
            {
                img.Source = ArryIcons[0];
                lb.Foreground = Brushes.Red;
                lb.SetResourceReference(ContentProperty, contents);
            }
            else if (1 == level)
            {
                img.Source = ArryIcons[1];
                lb.Foreground = new SolidColorBrush(Color.FromRgb(21, 193, 76));
                lb.SetResourceReference(ContentProperty, contents);
            }
            else
            {
                img.Source = ArryIcons[2];
                lb.Foreground = Brushes.YellowGreen;
                lb.SetResourceReference(ContentProperty, contents);
            }
        }
        #endregion
        #region device basic interface
        /// <summary>
        /// Values passed to SetMotorBasicInfo on save, in the order of its arguments.
        /// </summary>
        private byte BasicParam_Id;
        private byte BasicParam_Code;
        private byte BasicParam_PwmMode;
        private UInt16 BasicParam_SpeedP;
        private UInt16 BasicParam_SpeedI;
        private UInt16 BasicParam_UserMaxSpeed;
        private byte BasicParam_other;
        #endregion

    }
}
