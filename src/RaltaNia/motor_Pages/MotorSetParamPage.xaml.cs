/*
 * Drives a WPF page for reading and writing motor parameters through DeviceManager and for a live
 * data-exchange view. The set and query buttons only send commands. Replies arrive in DataManager
 * instead. The update hook runs for each UI-thread message and compares DataManager timestamps
 * with the page's own copies. When one changes, it refreshes the basic or advanced fields or
 * appends one exchange row. A 200 ms DispatcherTimer repeats the exchange request and redraws the
 * graph from DataManager's point queue. Code-built bindings with range rules enable or disable the
 * set buttons through ValidatiomError, and SetLableContent shows status icons that OnPageLoaded
 * loads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media;

namespace RaltaNia.Pages
{
    /// <summary>
    /// MotorSetParamPage.xaml 的交互逻辑
    /// </summary>
    public partial class MotorSetParamPage : Page
    {
        /// <summary>
        /// Exposes the same collection that OnPageLoaded assigns as deviceListView.ItemsSource. A
        /// collection assigned here after loading is not the one the list shows, because update
        /// appends to whatever the field holds.
        /// </summary>
        internal ObservableCollection<DeviceDataExchangeInfo> PersonalInfoList
        {
            get
            {
                return m_deviceInfoList;
            }
            set
            {
                m_deviceInfoList = value;
            }
        }
        private ObservableCollection<DeviceDataExchangeInfo> m_deviceInfoList = new ObservableCollection<DeviceDataExchangeInfo>();
        /// <summary>
        /// Status icons indexed by the SetLableContent level: 0 error, 1 success, 2 pending. They
        /// are filled in OnPageLoaded, so they are null until the page has loaded.
        /// </summary>
        private BitmapImage[] ArryIcons = new BitmapImage[3];

        #region 基础参数绑定使用
        /// <summary>
        /// 基础参数输入文本框软件绑定
        /// </summary>
        public class BaseParameterEntity : INotifyPropertyChanged
        {
            /// <summary>
            /// These string fields belong to the nested entity and are separate from the page's
            /// UInt16 fields with the same names. They hold the raw TextBox text that
            /// RangeValidationRuleUint16 checks.
            /// </summary>
            private string BasicParam_SpeedP;
            private string BasicParam_SpeedI;
            private string BasicParam_UserMaxSpeed;

            /// <summary>
            /// Starts each field at "0", so the bound boxes show a value that passes the range rule
            /// before any device data arrives.
            /// </summary>
            public BaseParameterEntity()
            {
                BP_SpeedP = "0";
                BP_SpeedI = "0";
                BP_MaxUS = "0";
            }
            public event PropertyChangedEventHandler PropertyChanged;
            public string BP_SpeedP
            {
                get
                {
                    return BasicParam_SpeedP;
                }
                set
                {
                    BasicParam_SpeedP = value;
                    // The name raised must match the binding path set up in the constructor, or
                    // the bound TextBox is not refreshed.
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("BP_SpeedP"));
                    }
                }
            }
            public string BP_SpeedI
            {
                get
                {
                    return BasicParam_SpeedI;
                }
                set
                {
                    BasicParam_SpeedI = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("BP_SpeedI"));
                    }
                }
            }
            public string BP_MaxUS
            {
                get
                {
                    return BasicParam_UserMaxSpeed;
                }
                set
                {
                    BasicParam_UserMaxSpeed = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("BP_MaxUS"));
                    }
                }
            }
        }
        private BaseParameterEntity m_BaseParameterEntity;
        #endregion
        #region 数据交互软件输入速度绑定
        /// <summary>
        /// Holds the text of textBox_speed for the data-exchange view. It is checked by
        /// RangeValidationRuleInt16, so negative speeds down to -32768 pass.
        /// </summary>
        public class ExchangeParamEntity : INotifyPropertyChanged
        {
            private string exSpeed;
            public ExchangeParamEntity()
            {
                ExSpeed = "0";
            }
            public event PropertyChangedEventHandler PropertyChanged;
            public string ExSpeed
            {
                get
                {
                    return exSpeed;
                }
                set
                {
                    exSpeed = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ExSpeed"));
                    }
                }
            }
        }
        private ExchangeParamEntity m_ExchanegParaEntity;
        #endregion

        private DeviceManager manager = DeviceManager.Instance;
        /// <summary>
        /// Starts in OnDataExchange or OnbtnCommunicate. Each 200 ms tick repeats the exchange
        /// request and redraws the graph.
        /// </summary>
        DispatcherTimer ExchangeData_dispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// 基础参数界面，读取及软件定时刷新设置,基础参数赋值
        /// </summary>
        private DateTime BasicCheckTime = new DateTime();
        /// <summary>
        /// Filled by getValue and sent by OnBtnBasicParamSet. They are rebuilt from the controls on
        /// every set, so they carry nothing from one press to the next.
        /// </summary>
        private Byte BasicParam_Id = 0x00;
        private Byte BasicParam_Code = 0x00;
        private Byte BasicParam_PwmMode = 0x00;
        private UInt16 BasicParam_SpeedP = 0x0000;
        private UInt16 BasicParam_SpeedI = 0;
        private UInt16 BasicParam_UserMaxSpeed = 0x00;
        private Byte BasicParam_other = 0x00;
        /// <summary>
        /// The last DataManager.AdvanceCheckTime the page has shown. A different value in
        /// DataManager means a new advanced-parameter reply.
        /// </summary>
        private DateTime AdvanceCheckTime = new DateTime();
        private Byte AdvanceParam_Id = 0x00;
        private UInt16 AdvanceParam_IeLimit = 0x00;
        private UInt16 AdvanceParam_IvLimit = 0x00;
        private UInt16 AdvanceParam_IsLimit = 0x00;

        /// <summary>
        /// 数据交互界面，所需成员变量
        /// </summary>
        private Queue<Int32> ExChangeData_Quepoints = DataManager.Instance.edQuepoints;
        private DateTime ExchangeDataTime = new DateTime();
        private lineGraph ExchangeData_g;
        private OxyPlot.Series.LineSeries ExchangeDate_line;
        private DataManager m_data;
        /// <summary>
        /// Exchange mode: 0 is current and 1 is speed, set by OnCheckedMoel. m_value and device_id
        /// keep the last sent input so that SendEmptyReq can resend it.
        /// </summary>
        private Byte m_model = 0;
        private Int16 m_value = 0;
        private Byte device_id = 0;
        /// <summary>
        /// Set when an exchange starts. update appends one row for the next new DataExchangeTime
        /// and then clears it, so later replies add no rows until it is set again.
        /// </summary>
        private Boolean bflag = false;

        /// <summary>
        /// 设备参数界面构造
        /// </summary>
        public MotorSetParamPage()
        {
            // update is attached to ThreadFilterMessage, so it runs on the UI thread for each
            // message the dispatcher pumps, not on a timer. OnUnloaded detaches it.
            Loaded += OnPageLoaded;
            ComponentDispatcher.ThreadFilterMessage += update;
            InitializeComponent();
            m_data = DataManager.Instance;
            ExchangeData_dispatcherTimer.Interval = TimeSpan.FromMilliseconds(200);
            ExchangeData_dispatcherTimer.Tick += new EventHandler(Timer_Tick);
            #region  基础参数软件物理绑定
            m_BaseParameterEntity = new BaseParameterEntity();
            // The bindings are built in code so the range rules can be attached.
            // UpdateSourceTrigger.PropertyChanged validates on each keystroke, and
            // NotifyOnValidationError raises Validation.ErrorEvent, which ValidatiomError handles.
            Binding bindingSpeedP = new Binding { Source = m_BaseParameterEntity, Path = new PropertyPath("BP_SpeedP"), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, NotifyOnValidationError = true };
                Binding bindingISpeed = new Binding { Source = m_BaseParameterEntity, Path = new PropertyPath("BP_SpeedI"), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, NotifyOnValidationError = true };
            Binding bindingMaxSpeed = new Binding { Source = m_BaseParameterEntity, Path = new PropertyPath("BP_MaxUS"), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, NotifyOnValidationError = true };
            // One rule instance serves all three boxes. It keeps no state, so each Validate result
            // depends only on the text passed in.
            RangeValidationRuleUint16 ruleUint16 = new RangeValidationRuleUint16();
            bindingSpeedP.ValidationRules.Add(ruleUint16);
            bindingISpeed.ValidationRules.Add(ruleUint16);
            bindingMaxSpeed.ValidationRules.Add(ruleUint16);
            textBox_SpeedP.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            textBox_SpeedI.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            textBox_UserMaxSpeed.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            BindingOperations.SetBinding(textBox_SpeedP, TextBox.TextProperty, bindingSpeedP);
            BindingOperations.SetBinding(textBox_SpeedI, TextBox.TextProperty, bindingISpeed);
            BindingOperations.SetBinding(textBox_UserMaxSpeed, TextBox.TextProperty, bindingMaxSpeed);
            #endregion
            #region 数据交互软件物理绑定
            m_ExchanegParaEntity = new ExchangeParamEntity();
            Binding bindingExSpeed = new Binding { Source = m_ExchanegParaEntity, Path = new PropertyPath("ExSpeed"), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, NotifyOnValidationError = true };
            RangeValidationRuleInt16 ruleInt16 = new RangeValidationRuleInt16();
            bindingExSpeed.ValidationRules.Add(ruleInt16);
            textBox_speed.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            BindingOperations.SetBinding(textBox_speed, TextBox.TextProperty, bindingExSpeed);
            #endregion
        }
        /// <summary>
        /// 定时刷新界面
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="handled"></param>
        private void update(ref MSG msg, ref Boolean handled)
        {
            // Controls are rewritten only when DataManager holds a basic-parameter timestamp
            // different from the one last shown, so user edits are not overwritten on every
            // message.
            if (m_data.BasicCheckTime.CompareTo(BasicCheckTime) != 0)
            {
                BasicCheckTime = m_data.BasicCheckTime;
                // Device codes 1 to 3 select combo indexes 0 to 2. Any other code leaves the
                // current selection unchanged.
                if (m_data.bsDeviceCode == 1)
                {
                    comboBox_Deviceid.SelectedIndex = 0;
                }
                else if (m_data.bsDeviceCode == 2)
                {
                    comboBox_Deviceid.SelectedIndex = 1;
                }
                else if (m_data.bsDeviceCode == 3)
                {
                    comboBox_Deviceid.SelectedIndex = 2;
                }
                // Any nonzero PWM mode selects index 1.
                if (m_data.bsPwm_model == 0)
                {
                    comboBox_model.SelectedIndex = 0;
                }
                else
                {
                    comboBox_model.SelectedIndex = 1;
                }
                // Bits 0 to 3 are the same flags getValue builds into BasicParam_other. A 0 bit
                // checks the first or 'close' radio button of the pair, and a 1 bit checks the
                // other.
                if (Utility.BitFormOneByte(m_data.bsBasicRecode, 0, 1) == 0)
                    radioButton_zfznsz.IsChecked = true;
                else
                    radioButton_zfzssz.IsChecked = true;
                if (Utility.BitFormOneByte(m_data.bsBasicRecode, 1, 1) == 0)
                    radioButton_dtwdclose.IsChecked = true;
                else
                    radioButton_dtwdopen.IsChecked = true;
                if (Utility.BitFormOneByte(m_data.bsBasicRecode, 2, 1) == 0)
                    radioButton_djwdclose.IsChecked = true;
                else
                    radioButton_djwdopen.IsChecked = true;
                if (Utility.BitFormOneByte(m_data.bsBasicRecode, 3, 1) == 0)
                    radioButton_eepromclsoe.IsChecked = true;
                else
                    radioButton_eepromopen.IsChecked = true;
                // This field holds the frequency code that getValue writes into the high nibble: 0
                // for 1KHZ, 1 for 500HZ, 2 for 250HZ and 3 for 125HZ. Any other value leaves the
                // combo unchanged.
                byte pwmfreq = Utility.BitFormOneByte(m_data.bsBasicRecode, 4, 4);
                if (pwmfreq == 0)
                    comboBox_freq.SelectedIndex = 0;
                else if (1 == pwmfreq)
                    comboBox_freq.SelectedIndex = 1;
                else if (2 == pwmfreq)
                    comboBox_freq.SelectedIndex = 2;
                else if (3 == pwmfreq)
                    comboBox_freq.SelectedIndex = 3;
                // Writing Text goes through the TextBox binding, so the entity is updated and the
                // range rule runs on the device value.
                textBox_SpeedP.Text = m_data.bsPwm_SpeedP.ToString();
                textBox_SpeedI.Text = m_data.bsPwm_SpeedI.ToString();
                textBox_UserMaxSpeed.Text = m_data.bsPwm_UserMaxSpeed.ToString();
            }
            if (AdvanceCheckTime.CompareTo(m_data.AdvanceCheckTime) != 0)
            {
                AdvanceCheckTime = m_data.AdvanceCheckTime;
                // Device id 1 selects index 0. An id of 0 gives -1, which clears the selection.
                comboBox_adDeviceid.SelectedIndex = Convert.ToInt32(m_data.adDeviceId) - 1;
                textBoxVol.Text = m_data.adVlimit.ToString();
                textBoxEcu.Text = m_data.adElimit.ToString();
                textBoxSpe.Text = m_data.adSlimit.ToString();
            }
            // A row is added only while bflag is set, and bflag is cleared right after. One press
            // therefore logs one reply, even though the timer keeps requesting.
            if (bflag == true && ExchangeDataTime.CompareTo(m_data.DataExchangeTime) != 0)
            {
                ExchangeDataTime = m_data.DataExchangeTime;
                bflag = false;
                DeviceDataExchangeInfo info = new DeviceDataExchangeInfo(ExchangeDataTime.ToShortTimeString(), m_data.edVoltage.ToString(),
                    m_data.edSpeed.ToString(), m_data.edEcurrent.ToString(), m_data.edDeviceid.ToString(),
                    m_data.edDtTemp.ToString(), m_data.edMotorTemp.ToString(), m_data.edRecode.ToString());
                m_deviceInfoList.Add(info);
                // Selecting and scrolling to the last item keeps the newest row in view.
                deviceListView.SelectedIndex = deviceListView.Items.Count - 1;
                deviceListView.ScrollIntoView(deviceListView.SelectedItem);
            }
        }

        /// <summary>
        /// 设备参数界面装载成功
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            deviceListView.ItemsSource = m_deviceInfoList;
            // The EEPROM controls are shown only when BTestFlag is true.
            if (m_data.BTestFlag == true)
            {
                label2_eeprom.Visibility = Visibility.Visible;
                stackEEprom.Visibility = Visibility.Visible;
            }
            #region 数据交互界面图表初始化
            // The axes start at x 0 to 500 and y -1000 to 1000. Timer_Tick plots queue positions
            // on x, so points past position 500 fall outside this initial range.
            ExchangeData_g = new lineGraph("ESC T-Speed Graph (Mouse wheel control zoom scale)", //title of grap
            0,  //x axis min value
            500, //x axis max value
            20, //x axis interval 
            -1000, //y axis min value
            1000, //y axis max value
            100  // y axis interval
            );
            Binding data = new Binding("graph");
            data.Source = ExchangeData_g;//设置数据源  
            view.SetBinding(OxyPlot.Wpf.PlotView.ModelProperty, data);
            // The first Timer_Tick removes this placeholder series before creating the colored
            // one.
            ExchangeDate_line = ExchangeData_g.getDashedLineSeries(0, 0, 0);//format of line
            #endregion
            // OnUnloaded removes this handler by its event code.
            MainThreadEventCenter.Instance.AddEvent(EventsCode.MotorBaseSetAck, new Action<MotorBaseSetAckEvent>(OnMotorBaseSetAckEvent));
            ArryIcons[0] = new BitmapImage(new Uri("pack://application:,,,/images/ico-error-4.png", UriKind.RelativeOrAbsolute));
            ArryIcons[1] = new BitmapImage(new Uri("pack://application:,,,/images/ico-success-4.png", UriKind.RelativeOrAbsolute));
            ArryIcons[2] = new BitmapImage(new Uri("pack://application:,,,/images/ico-alert-green.png", UriKind.RelativeOrAbsolute));
        }
        private void OnMotorBaseSetAckEvent(MotorBaseSetAckEvent obj)
        {
            // Only acks of type "base" are handled, and an Ack of 0 counts as success. A new query
            // follows, so the fields refresh through update once the reply's timestamp changes.
            if (obj.AckType == "base")
            {
                if (obj.Ack == 0)
                {
                    SetLableContent(1, IconBase, LabBaseState, "savingSuccessful");
                    OnBasicParamGet();
                }
                else
                {
                    SetLableContent(0, IconBase, LabBaseState, "savingFailed");
                }
            }
        }
        /// <summary>
        /// 设备参数界面卸载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Undoes the hooks added in the constructor and OnPageLoaded. Removing Tick with a new
            // delegate works because delegates for the same method and target compare equal.
            ExchangeData_dispatcherTimer.Stop();
            Loaded -= OnPageLoaded;
            ComponentDispatcher.ThreadFilterMessage -= update;
            ExchangeData_dispatcherTimer.Tick -= new EventHandler(Timer_Tick);
            MainThreadEventCenter.Instance.RemoveEvent(EventsCode.MotorBaseSetAck);
        }

        /// <summary>
        /// 设备参数界面Tab切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from the ComboBoxes and the ListView inside the tabs.
            // Checking e.Source keeps their selection changes from sending parameter queries.
            if (e.Source is TabControl)
            {
                // Tab 0 queries basic parameters and tab 1 advanced ones. Other tabs send nothing.
                if (TabMotor.SelectedIndex == 0)
                {
                    OnBasicParamGet();
                }
                else if (TabMotor.SelectedIndex == 1)
                {
                    OnAdvanceParamCheck();
                }
            }
        }

        /// <summary>
        /// 基础参数页面，设置操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBtnBasicParamSet(object sender, RoutedEventArgs e)
        {
            // getValue uses Convert.ToUInt16, which throws on empty or out-of-range text. This
            // relies on ValidatiomError disabling the button while a bound box fails its rule.
            getValue();
            if (errorChecking() != 0)
                return;
            manager.SetMotorBasicInfo(BasicParam_Id, BasicParam_Code, BasicParam_PwmMode, BasicParam_SpeedP, BasicParam_SpeedI, BasicParam_UserMaxSpeed, BasicParam_other, "motor");
            // Shows the pending state. The final success or failure label comes from
            // OnMotorBaseSetAckEvent.
            SetLableContent(2, IconBase, LabBaseState, "savingIn");
        }
        /// <summary>
        /// 基础参数查询
        /// </summary>
        private void OnBasicParamGet()
        {
            DeviceManager.Instance.CheckMotorBasicInfo("motor");//查询指令下发，稍后回复界面响应基础参数

        }
        private void getValue()
        {
            // The device id is parsed from the combo's displayed text, not from its index.
            BasicParam_Id = Convert.ToByte(comboBox_Deviceid.Text);
            BasicParam_Code = 0x00;
            // Any index other than 0 or 1 sends 0xff as the PWM mode.
            if (comboBox_model.SelectedIndex == 0)
                BasicParam_PwmMode = 0x00;
            else if (comboBox_model.SelectedIndex == 1)
                BasicParam_PwmMode = 0x01;
            else
                BasicParam_PwmMode = 0xff;
            BasicParam_SpeedP = Convert.ToUInt16(textBox_SpeedP.Text);
            BasicParam_SpeedI = Convert.ToUInt16(textBox_SpeedI.Text);
            BasicParam_UserMaxSpeed = Convert.ToUInt16(textBox_UserMaxSpeed.Text);
            // Starts with all bits set and clears only the chosen ones. Each of the four radio
            // pairs clears one of bits 0 to 3 when its first or 'close' option is checked, and the
            // frequency text clears bits in the high nibble.
            BasicParam_other = 0xff;
            if (radioButton_zfznsz.IsChecked == true)
                BasicParam_other &= 0xfe;
            if (radioButton_dtwdclose.IsChecked == true)
                BasicParam_other &= 0xfd;
            if (radioButton_djwdclose.IsChecked == true)
                BasicParam_other &= 0xfb;
            if (radioButton_eepromclsoe.IsChecked == true)
                BasicParam_other &= 0xf7;
            // Worked example: 500HZ clears bits 5, 6 and 7 and keeps bit 4, so the high nibble is
            // 0001, code 1. With all four radios on their first option the byte is 0x10. If no
            // text matches, the high nibble stays 0xF.
            if (string.Equals(comboBox_freq.Text, "1KHZ"))
            {
                BasicParam_other &= 0xef;
                BasicParam_other &= 0xdf;
                BasicParam_other &= 0xbf;
                BasicParam_other &= 0x7f;
            }
            else if (string.Equals(comboBox_freq.Text, "500HZ"))
            {
                BasicParam_other &= 0xdf;
                BasicParam_other &= 0xbf;
                BasicParam_other &= 0x7f;
            }
            else if (string.Equals(comboBox_freq.Text, "250HZ"))
            {
                BasicParam_other &= 0xef;
                BasicParam_other &= 0xbf;
                BasicParam_other &= 0x7f;
            }
            else if (string.Equals(comboBox_freq.Text, "125HZ"))
            {
                BasicParam_other &= 0xbf;
                BasicParam_other &= 0x7f;
            }
        }
        /// <summary>
        /// 参数错误检查
        /// </summary>
        private int errorChecking()
        {
            // Returns 0, so OnBtnBasicParamSet always goes on to send.
            return 0;
        }
        #region 高级参数界面
        /// <summary>
        /// 高级参数界面，设置按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBtnAdvanceParemSet(object sender, RoutedEventArgs e)
        {
            // These boxes have no binding rules. Empty text, non-numeric text or values above
            // 65535 make these conversions throw.
            AdvanceParam_Id = Convert.ToByte(comboBox_adDeviceid.Text);
            AdvanceParam_IvLimit = Convert.ToUInt16(textBoxVol.Text);
            AdvanceParam_IeLimit = Convert.ToUInt16(textBoxEcu.Text);
            AdvanceParam_IsLimit = Convert.ToUInt16(textBoxSpe.Text);
            // The voltage, current and speed limits come from textBoxVol, textBoxEcu and
            // textBoxSpe, in that argument order.
            manager.SetMotorAdvanceInfo(AdvanceParam_Id, AdvanceParam_IvLimit, AdvanceParam_IeLimit, AdvanceParam_IsLimit, "motor");
        }
        /// <summary>
        /// 高级参数界面，查询函数
        /// </summary>
        private void OnAdvanceParamCheck()
        {
            DeviceManager.Instance.CheckMotorAdvanceInfo("motor");
            // The success label is shown as soon as the query is sent, without waiting for a
            // reply.
            SetLableContent(1, IconAdvance, LabAdvanceState, "savingSuccessful");
        }
        #endregion

        /// <summary>
        /// 基础参数界面恢复默认
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBtnBasicParamDefault(object sender, RoutedEventArgs e)
        {
            // Sends code 0x01 with every other field zero and shows success at once. The controls
            // change only when a later query reply moves BasicCheckTime.
            manager.SetMotorBasicInfo(0x00, 0x01, 0x00, 0, 0, 0, 0x00, "motor");
            SetLableContent(1, IconBase, LabBaseState, "resetToDefaultValue");
        }

        #region 数据交互界面函数
        /// <summary>
        /// 数据交互发送定时器函数
        /// </summary>
        private void SendEmptyReq()
        {
            // Resends the mode, value and device id saved by OnDataExchange.
            DeviceManager.Instance.DataExchange(device_id, m_model, m_value, "motor");
        }
        /// <summary>
        /// 数据交互界面，radiobutton转换模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCheckedMoel(object sender, RoutedEventArgs e)
        {
            // Both checks run, so radioButtonExSpe wins if both are checked. If neither is
            // checked, m_model keeps its previous value.
            if (radioButtonExEcur.IsChecked == true)
            {
                m_model = 0x00;
            }
            if (radioButtonExSpe.IsChecked == true)
            {
                m_model = 0x01;
            }
        }
        /// <summary>
        /// 数据交互按下按钮执行，
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDataExchange(object sender, RoutedEventArgs e)
        {
            // Mode 0 reads textBox_ecurrent, and any other mode reads textBox_speed.
            // Convert.ToInt16 throws on empty text or on values outside -32768 to 32767.
            if (m_model == 0x00)
            {
                m_value = Convert.ToInt16(textBox_ecurrent.Text);
            }
            else
            {
                m_value = Convert.ToInt16(textBox_speed.Text);
            }
            // SelectionBoxItem is the item shown in the closed combo, so its text must parse as a
            // byte.
            device_id = Convert.ToByte(comboBoxExDeviceid.SelectionBoxItem.ToString());
            // Sends once right away. The timer then repeats the same request every 200 ms.
            DeviceManager.Instance.DataExchange(device_id, m_model, m_value, "motor");
            bflag = true;
            ExchangeData_dispatcherTimer.Start();
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            SendEmptyReq();
            // The series is removed and rebuilt on each tick, so the graph always mirrors the
            // queue's current contents. Points that leave the queue also leave the graph.
            ExchangeData_g.removeSeries(ExchangeDate_line);
            ExchangeDate_line = ExchangeData_g.getColoredLineSeries(245, 222, 179);
            int head = 0;
            foreach (int point in ExChangeData_Quepoints)
            {
                ExchangeData_g.addPoints(ExchangeDate_line, head, point);
                head++;
            }
        }
        /// <summary>
        /// 数据交互定时刷新开关
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnbtnCommunicate(object sender, RoutedEventArgs e)
        {
            // Toggles polling. update clears bflag after logging a row, so a press after that sets
            // bflag again and starts the timer instead of stopping it.
            if (bflag == false)
            {
                bflag = true;
                ExchangeData_dispatcherTimer.Start();
            }
            else
            {
                bflag = false;
                ExchangeData_dispatcherTimer.Stop();
            }
        }
        #endregion
        #region 通用代码
        /// <summary>
        /// 设置控件状态显示(0-失败，1-成功，2-提示)
        /// </summary>
        private void SetLableContent(int level, Image img, Label lb, String contents)
        {
            // The content is set as a resource reference keyed by contents, so the label follows
            // changes to that resource. CheckBox.ContentProperty is the ContentControl property
            // that Label also uses.
            if (level == 0) //error
            {
                img.Source = ArryIcons[0];
                lb.Foreground = Brushes.Red;
                lb.SetResourceReference(CheckBox.ContentProperty, contents);
            }
            else if (1 == level)
            {
                img.Source = ArryIcons[1];
                // Level 1 uses green (21, 193, 76). Any level other than 0 or 1 falls through to
                // the alert icon.
                lb.Foreground = new SolidColorBrush(Color.FromRgb(21, 193, 76));
                lb.SetResourceReference(CheckBox.ContentProperty, contents);
            }
            else
            {
                img.Source = ArryIcons[2];
                lb.Foreground = Brushes.YellowGreen;
                lb.SetResourceReference(CheckBox.ContentProperty, contents);
            }
        }
        /// <summary>
        /// 粘贴内容限制，非数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes without string data are cancelled as well, so only all-digit text can be
            // pasted.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsNumberic(text)) e.CancelCommand();
            }
            else e.CancelCommand();
        }
        /// <summary>
        /// 判断输入内容是否数字
        /// </summary>
        /// <param name="_string"></param>
        /// <returns></returns>
        public static bool IsNumberic(string _string)
        {
            // Null or empty input is not a number. char.IsDigit accepts Unicode decimal digits, so
            // "120" passes while "-5" and "1.5" fail.
            if (string.IsNullOrEmpty(_string)) return false;
            return _string.All(char.IsDigit);
        }
        /// <summary>
        /// 通过空格键控件屏蔽，
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked at key level. PreviewTextInput filters the other characters.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 通过键入法控件屏蔽，非数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed chunk must be all digits, so characters such as '-' or '.' are rejected
            // as they are typed.
            e.Handled = !IsNumberic(e.Text);
        }
        /// <summary>
        /// 基础参数页面，软件绑定错误检查，参数允许范围校验
        /// </summary>
        private void ValidationOfButton()
        {
            // Enables buttonSetBase only when none of the three basic boxes has a validation
            // error.
            if (Validation.GetErrors(textBox_SpeedP).Count <= 0 && Validation.GetErrors(textBox_SpeedI).Count <= 0 && Validation.GetErrors(textBox_UserMaxSpeed).Count <= 0)
                buttonSetBase.IsEnabled = true;
            else
                buttonSetBase.IsEnabled = false;
        }
        /// <summary>
        /// 软件绑定错误回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValidatiomError(object sender, RoutedEventArgs e)
        {
            // Validation.ErrorEvent is raised both when an error is added and when it is removed.
            // The method enables both buttons, then disables each one whose boxes still have
            // errors and shows the first error as a tooltip.
            buttonSetBase.IsEnabled = true;
            if (Validation.GetErrors(textBox_SpeedP).Count > 0)
            {
                textBox_SpeedP.ToolTip = Validation.GetErrors(textBox_SpeedP)[0].ErrorContent.ToString();
                buttonSetBase.IsEnabled = false;
            }
            if (Validation.GetErrors(textBox_SpeedI).Count > 0)
            {
                textBox_SpeedI.ToolTip = Validation.GetErrors(textBox_SpeedI)[0].ErrorContent.ToString();
                buttonSetBase.IsEnabled = false;
            }
            if (Validation.GetErrors(textBox_UserMaxSpeed).Count > 0)
            {
                textBox_UserMaxSpeed.ToolTip = Validation.GetErrors(textBox_UserMaxSpeed)[0].ErrorContent.ToString();
                buttonSetBase.IsEnabled = false;
            }
            // btnExchangeData depends only on textBox_speed, since textBox_ecurrent has no binding
            // rule here.
            btnExchangeData.IsEnabled = true;
            if (Validation.GetErrors(textBox_speed).Count > 0)
            {
                textBox_speed.ToolTip = Validation.GetErrors(textBox_speed)[0].ErrorContent.ToString();
                btnExchangeData.IsEnabled = false;
            }

        }

        /// <summary>
        /// 基础参数，基础参数编辑框软件绑定校验，范围
        /// </summary>
        public class RangeValidationRuleUint16 : ValidationRule
        {
            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                int num = 0;
                // The text is parsed as an int and then range-checked. "65535" passes, while
                // "65536" and "abc" return "Validation Failed".
                if (int.TryParse(value.ToString(), out num))
                {
                    if (num >= 0 && num <= 65535)
                    {
                        return new ValidationResult(true, null);
                    }
                }
                return new ValidationResult(false, "Validation Failed");
            }
        }
        /// <summary>
        /// 基础参数，基础参数编辑框软件绑定校验，范围
        /// </summary>
        public class RangeValidationRuleInt16 : ValidationRule
        {
            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                int num = 0;
                // Parsing into an int before the range check makes values just outside Int16, such
                // as 40000, fail the range test rather than the parse. "-32768" passes.
                if (int.TryParse(value.ToString(), out num))
                {
                    if (num >= -32768 && num <= 32767)
                    {
                        return new ValidationResult(true, null);
                    }
                }
                return new ValidationResult(false, "Validation Failed");
            }
        }
        #endregion
    }
}
