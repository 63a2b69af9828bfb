
/*
 * Provides the WPF setup page for a GM6020 motor: it edits basic and current-loop parameters,
 * sends them to the device, and runs a live data exchange whose readings fill a list and a
 * scrolling OxyPlot chart. Device traffic goes out through the DeviceManager singleton, and
 * replies come back as MainThreadEventCenter events or as new data in the shared DataManager
 * GM6020Data object. Update, hooked to the thread's message filter, copies newly arrived basic
 * parameters into BaseParameterEntity, which all parameter controls use as their DataContext. Page
 * load must run first, because it builds the chart, icons and event subscriptions that the other
 * handlers use; unload removes them and stores the current set-point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace RaltaNia.GM6020_Pages
{
    /// <summary>
    /// Interaction logic for SetupPage.xaml
    /// </summary>
    public partial class SetupPage : Page
    {
        /// <summary>
        /// Chart model, bound to the PlotView in InitLineGraph; the property raises no change
        /// notification, so it is assigned before that binding is made.
        /// </summary>
        public PlotModel Model { get; private set; }

        /// <summary>
        /// Timestamp of the last basic-parameter snapshot applied by Update; it starts as
        /// default(DateTime), so the first snapshot with a different stamp is applied.
        /// </summary>
        DateTime curBasicParamsTStamp;
        DeviceManager m_devMgr = DeviceManager.Instance;
        bool bExcOpen = false;
        /// <summary>
        /// False until the first OnSelectionChanged call, so the call made during page load sets up
        /// the axis without sending an exchange request.
        /// </summary>
        bool bModleComboInited = false;

        DataManager m_data = null;
        /// <summary>
        /// Assigned at the end of OnPageLoaded; DrowLineGraph reads queMax and exchangeParams from
        /// it, so chart updates depend on the page having loaded.
        /// </summary>
        GM6020Data excData = null;     

        LinearAxis xAxis = null;
        LinearAxis yAxis = null;
        LineSeries m_lineRotation = null;
        LineSeries m_lineRotSpeed = null;
        LineSeries m_lineStandard = null;

        /// <summary>
        /// Rolling point buffers for the angle, speed and set-point lines; each one is the
        /// ItemsSource of its LineSeries, and DrowLineGraph keeps all three the same length.
        /// </summary>
        ObservableCollection<DataPoint> m_rotationColle = new ObservableCollection<DataPoint>();
        ObservableCollection<DataPoint> m_rotSpeedColle = new ObservableCollection<DataPoint>();
        ObservableCollection<DataPoint> m_StandardColle = new ObservableCollection<DataPoint>();
        Queue<int> queStandardVal = new Queue<int>();

        /// <summary>
        /// Current set-point for the selected control mode; it is sent as gas_sig, drawn as the
        /// reference line, and saved per mode on unload.
        /// </summary>
        int m_standardVal = 0;
        private BaseParameterEntity m_CurBaseParamProperty;
        private ObservableCollection<DeviceDataExchangeInfo> m_deviceInfoList;

        /// <summary>
        /// Exposes the same collection as m_deviceInfoList, so rows added by OnExchangeDataRecv are
        /// visible through it.
        /// </summary>
        internal ObservableCollection<DeviceDataExchangeInfo> PersonalInfoList
        {
            get { return m_deviceInfoList; }
            set { m_deviceInfoList = value; }
        }

        /// <summary>
        /// Status icons indexed by SetLableContent level: 0 error, 1 success, 2 alert. They are
        /// loaded in OnPageLoaded, so slots stay null before that.
        /// </summary>
        BitmapImage[] ArryIcons = new BitmapImage[3];

        /// <summary>
        /// Every parameter control gets the same BaseParameterEntity as its DataContext, so the
        /// XAML bindings resolve against the one object that Update fills and OnBtnBasicParamSet
        /// reads.
        /// </summary>
        public SetupPage()
        {
            InitializeComponent();

            m_data = DataManager.Instance;
            m_CurBaseParamProperty = new BaseParameterEntity();
            m_deviceInfoList = new ObservableCollection<DeviceDataExchangeInfo>();

            comboBox_dtcode.DataContext = m_CurBaseParamProperty;
            comboBox_model.DataContext = m_CurBaseParamProperty;
            textBox_midPos.DataContext = m_CurBaseParamProperty;
            textBox_posP.DataContext = m_CurBaseParamProperty;
            textBox_posI.DataContext = m_CurBaseParamProperty;
            textBox_SpeedP.DataContext = m_CurBaseParamProperty;
            textBox_SpeedI.DataContext = m_CurBaseParamProperty;
            textBox_UserMaxSpeed.DataContext = m_CurBaseParamProperty;
            radioButton_zfznsz.DataContext = m_CurBaseParamProperty;
            radioButton_zfzssz.DataContext = m_CurBaseParamProperty;
            radioButton_dtwdclose.DataContext = m_CurBaseParamProperty;
            radioButton_dtwdopen.DataContext = m_CurBaseParamProperty;
            radioButton_djwdclose.DataContext = m_CurBaseParamProperty;
            radioButton_djwdopen.DataContext = m_CurBaseParamProperty;
            radioButton_eepromclsoe.DataContext = m_CurBaseParamProperty;
            radioButton_eepromopen.DataContext = m_CurBaseParamProperty;
            comboBox_freq.DataContext = m_CurBaseParamProperty;
            comboBox_maxPRM.DataContext = m_CurBaseParamProperty;
            textBox_CLP.DataContext = m_CurBaseParamProperty;
            textBox_CLI.DataContext = m_CurBaseParamProperty;
            comboBox_CLChoose.DataContext = m_CurBaseParamProperty;

            //添加错误响应函数,生成事件必须放在xaml.cs里
            textBox_SpeedP.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(this.ValidatiomError));
            // Validation.ErrorEvent bubbles from a box whenever one of its binding validation
            // errors is added or removed; ValidatiomError then recomputes which buttons are
            // enabled from all boxes.
            textBox_SpeedI.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(this.ValidatiomError));
            textBox_UserMaxSpeed.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(this.ValidatiomError));
            textBox_speed.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(this.ValidatiomError));
            textBox_midPos.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(this.ValidatiomError));
            textBox_posI.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(this.ValidatiomError));
            textBox_posP.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(this.ValidatiomError));
        }

        /// <summary>
        /// Builds the chart before OnSelectionChanged runs, because that call redraws yAxis and
        /// resets Model's axes. It subscribes to set-acknowledge and exchange-data events, and
        /// hooks Update into the dispatcher's message filter.
        /// </summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            this.deviceListView.ItemsSource = this.m_deviceInfoList;
            bool bTest = m_data.BTestFlag;
            this.InitLineGraph();

            MainThreadEventCenter.Instance.AddEvent((int)EVENT_TYPE.GM6020_CLIENT_SET_ACK, OnMotorBaseSetAckEvent);
            MainThreadEventCenter.Instance.AddEvent((int)EVENT_TYPE.DEVICE_EXCHGAE_DATA_ACK, OnExchangeDataRecv);

            ArryIcons[0] = new BitmapImage(new Uri("pack://application:,,,/images/ico-error-4.png", UriKind.RelativeOrAbsolute));
            ArryIcons[1] = new BitmapImage(new Uri("pack://application:,,,/images/ico-success-4.png", UriKind.RelativeOrAbsolute));
            ArryIcons[2] = new BitmapImage(new Uri("pack://application:,,,/images/ico-alert-green.png", UriKind.RelativeOrAbsolute));

            // Passing nulls runs the mode setup once for the initially selected control mode;
            // bModleComboInited makes this first call skip the exchange request.
            this.OnSelectionChanged(null, null);

            // ThreadFilterMessage fires for every message in this thread's loop, so Update runs
            // very often; it only does real work when the parameter timestamp changes.
            ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(this.Update);

            excData = m_data.m_GM6020Data;
        }

        /// <summary>
        /// Ignores ev and reads the latest values from the shared GM6020Data. Voltage is divided by
        /// 100 for display: a raw 2400 becomes "24".
        /// </summary>
        private void OnExchangeDataRecv(ExchangeDataPushEvent ev)
        {
            GM6020Data data = m_data.m_GM6020Data;
            DeviceDataExchangeInfo dataExc = new DeviceDataExchangeInfo(DateTime.Now.ToShortTimeString(),
                (data.exchangeParams.dt_valtage / 100.0f).ToString(),
                data.exchangeParams.dt_ecurrent.ToString(),
                data.exchangeParams.dt_rotation.ToString(),
                data.exchangeParams.dt_rotspeed.ToString(),
                data.exchangeParams.dt_motortemperature.ToString(),
                data.exchangeParams.recode.ToString());

            // Once 200 rows exist, the whole list is emptied before the new row is added, so the
            // view restarts from one row rather than scrolling a window.
            if (m_deviceInfoList.Count >= 200)
            {
                m_deviceInfoList.Clear();
            }
            m_deviceInfoList.Add(dataExc);
            // Selecting and scrolling to the last row keeps the newest reading in view.
            deviceListView.SelectedIndex = deviceListView.Items.Count - 1;
            deviceListView.ScrollIntoView(deviceListView.SelectedItem);
            DrowLineGraph();
        }

        /// <summary>
        /// Decides from m_data.App_version: at or below 0x100FF00 it hides the current-loop P/I
        /// boxes, the loop choice combo and labels 6 to 10; above it, it shows them.
        /// </summary>
        public void CheckAPPVersion(UInt32 appversion)
        {
            if (m_data.App_version <= 0x100FF00)
            {
                textBox_CLP.Visibility = Visibility.Hidden;
                textBox_CLI.Visibility = Visibility.Hidden;
                comboBox_CLChoose.Visibility = Visibility.Hidden;

                label6.Visibility = Visibility.Hidden;
                label7.Visibility = Visibility.Hidden;
                label8.Visibility = Visibility.Hidden;
                label9.Visibility = Visibility.Hidden;
                label10.Visibility = Visibility.Hidden;
            }
            else
            {
                textBox_CLP.Visibility = Visibility.Visible;
                textBox_CLI.Visibility = Visibility.Visible;
                comboBox_CLChoose.Visibility = Visibility.Visible;

                label6.Visibility = Visibility.Visible;
                label7.Visibility = Visibility.Visible;
                label8.Visibility = Visibility.Visible;
                label9.Visibility = Visibility.Visible;
                label10.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs on each dispatcher message. It re-checks control visibility for the app version,
        /// and it copies a new basic-parameter snapshot into the bound entity only when
        /// basicCheckTStamp differs from the last applied stamp.
        /// </summary>
        private void Update(ref MSG msg, ref bool handled)
        {
            this.CheckAPPVersion(this.m_data.App_version);

            GM6020Data curGM6020Data = m_data.m_GM6020Data;
            if (curGM6020Data.basicCheckTStamp.CompareTo(curBasicParamsTStamp) != 0)
            {
                curBasicParamsTStamp = curGM6020Data.basicCheckTStamp;
                m_CurBaseParamProperty.Id = curGM6020Data.basicParams.dt_id;
                m_CurBaseParamProperty.Code = curGM6020Data.basicParams.dt_code;
                // pwm_model is split the same way the entity's getters read it: PWMModule from bit
                // 0 and MaxRPM from bits 1 and 2. Assigning through the setters rebuilds the
                // entity's pwmModule byte.
                m_CurBaseParamProperty.PWMModule = Utility.BitFormOneByte(curGM6020Data.basicParams.dt_pwm_model, 0, 1);
                m_CurBaseParamProperty.MaxRPM = Utility.BitFormOneByte(curGM6020Data.basicParams.dt_pwm_model, 1, 2);
                m_CurBaseParamProperty.MiddlePos = curGM6020Data.basicParams.dt_middle_pos;
                m_CurBaseParamProperty.Poscrc_P = curGM6020Data.basicParams.dt_poscrc_P;
                m_CurBaseParamProperty.Poscrc_I = curGM6020Data.basicParams.dt_poscrc_I;
                m_CurBaseParamProperty.Rotcrc_P = curGM6020Data.basicParams.dt_rotcrc_P;
                m_CurBaseParamProperty.Rotcrc_I = curGM6020Data.basicParams.dt_rotcrc_I;
                m_CurBaseParamProperty.MaxRotation = curGM6020Data.basicParams.dt_maxrevolution;
                // Assigning Other sets the whole options byte, from which the BOrentation,
                // BDTTmpProtect, BMotorTmpProtect, BEEPROM and SpeedCrcFeedback views are read.
                m_CurBaseParamProperty.Other = curGM6020Data.basicParams.recode;
                m_CurBaseParamProperty.Current_P = curGM6020Data.clParams.current_p;
                m_CurBaseParamProperty.Current_I = curGM6020Data.clParams.current_i;
                m_CurBaseParamProperty.CurrentFlag = curGM6020Data.clParams.current_flag;

                Shell.WriteLine(LogFilter.DTL_LEVEL, "收到的dt_pwm_model = {0}", curGM6020Data.basicParams.dt_pwm_model);

                // update binding
                radioButton_zfznsz.GetBindingExpression(RadioButton.IsCheckedProperty).UpdateTarget();
                // Together with the call above, these refreshes pull the radio buttons' state by
                // hand. The bit-view setters and Other raise only "Other", so a binding on a bit
                // view is not notified under its own name.
                radioButton_zfzssz.GetBindingExpression(RadioButton.IsCheckedProperty).UpdateTarget();
                radioButton_dtwdclose.GetBindingExpression(RadioButton.IsCheckedProperty).UpdateTarget();
                radioButton_dtwdopen.GetBindingExpression(RadioButton.IsCheckedProperty).UpdateTarget();
                radioButton_djwdclose.GetBindingExpression(RadioButton.IsCheckedProperty).UpdateTarget();
                radioButton_djwdopen.GetBindingExpression(RadioButton.IsCheckedProperty).UpdateTarget();
                radioButton_eepromopen.GetBindingExpression(RadioButton.IsCheckedProperty).UpdateTarget();
                radioButton_eepromclsoe.GetBindingExpression(RadioButton.IsCheckedProperty).UpdateTarget();
                // Feedback codes 0 to 3 map one-to-one to the frequency combo's indices; any other
                // value leaves the current selection as it is.
                if(curGM6020Data.basicParams.SpeedCrcFeedback == 0)
                {
                    comboBox_freq.SelectedIndex = 0;
                }
                if(curGM6020Data.basicParams.SpeedCrcFeedback == 1)
                {
                    comboBox_freq.SelectedIndex = 1;
                }
                if (curGM6020Data.basicParams.SpeedCrcFeedback == 2)
                {
                    comboBox_freq.SelectedIndex = 2;
                }
                if (curGM6020Data.basicParams.SpeedCrcFeedback == 3)
                {
                    comboBox_freq.SelectedIndex = 3;
                }

                SetLableContent(1, IconBase, LabBaseState, "基本参数查询成功");
            }
        }
        /// <summary>
        /// The three FunctionSeries span x from 0 to 0, so they add legend entries whose titles and
        /// colors match the three LineSeries below, which carry the real data.
        /// </summary>
        private void InitLineGraph()
        {
            var tv = new PlotModel { Title = "ESC T-Speed Graph (Mouse wheel control zoom scale)", Subtitle = "GM6020" };
            // X spans one sample index per point across 200 slots; y starts at ±10000, and pan and
            // zoom are clamped to the short range ±32768.
            xAxis = new LinearAxis() { Position = AxisPosition.Bottom, Minimum = 0, Maximum = 200, MajorStep = 10, AbsoluteMaximum = 200, AbsoluteMinimum = 1 };
            yAxis = new LinearAxis() { Position = AxisPosition.Left, Minimum = -10000, Maximum = 10000, MajorStep = 2000, AbsoluteMaximum = 32767, AbsoluteMinimum = -32768};
            tv.Axes.Add(xAxis);
            tv.Axes.Add(yAxis);
            tv.Series.Add(new FunctionSeries(Math.Tan, 0, 0, 0.1, "参考值") { Color = OxyColor.FromRgb(78, 154, 6) });
            tv.Series.Add(new FunctionSeries(Math.Tan, 0, 0, 0.1, "角度") { Color = OxyColor.FromRgb(204, 0, 0) });
            tv.Series.Add(new FunctionSeries(Math.Tan, 0, 0, 0.1, "转速") { Color = OxyColor.FromRgb(200, 141, 0) });

            m_lineRotation = new LineSeries { Color = OxyColor.FromRgb(204, 0, 0), MarkerType = MarkerType.Circle, MarkerSize = 1 };
            m_lineRotSpeed = new LineSeries { Color = OxyColor.FromRgb(200, 141, 0), MarkerType = MarkerType.Circle, MarkerSize = 1 };
            m_lineStandard = new LineSeries { Color = OxyColor.FromRgb(78, 154, 6), MarkerType = MarkerType.Circle, MarkerSize = 1 };

            tv.Series.Add(m_lineRotation);
            tv.Series.Add(m_lineRotSpeed);
            tv.Series.Add(m_lineStandard);

            Model = tv;
            // The binding reads Model once when it is made, because the property does not notify;
            // Model must therefore be set before this line.
            view.SetBinding(OxyPlot.Wpf.PlotView.ModelProperty, new Binding("Model") { Source = this });

            m_lineRotation.ItemsSource = m_rotationColle;
            m_lineRotSpeed.ItemsSource = m_rotSpeedColle;
            m_lineStandard.ItemsSource = m_StandardColle;
        }

        /// <summary>
        /// Sets the clamp limits and the visible range; OnSelectionChanged calls ResetAllAxes
        /// afterwards so the new Minimum and Maximum take effect.
        /// </summary>
        private void RedrawYAxis(int _absoluteMin, int _absoluteMax, int _min, int _max, int _step)
        {
            yAxis.AbsoluteMinimum = _absoluteMin;
            yAxis.AbsoluteMaximum = _absoluteMax;
            yAxis.Minimum = _min;
            yAxis.Maximum = _max;
            yAxis.MajorStep = _step;
        }

        /// <summary>
        /// Appends one sample to each line. Once the buffers hold excData.queMax points, it drops
        /// the oldest and renumbers the X values so the window keeps X from 0 to queMax-1.
        /// </summary>
        private void DrowLineGraph()
        {
            if (m_StandardColle.Count < excData.queMax)
            {
                m_StandardColle.Add(new DataPoint(m_StandardColle.Count, m_standardVal));
                m_rotationColle.Add(new DataPoint(m_rotationColle.Count, excData.exchangeParams.dt_rotation));
                m_rotSpeedColle.Add(new DataPoint(m_rotSpeedColle.Count, excData.exchangeParams.dt_rotspeed));
            }
            else
            {
                // Trace for a full window of N points with X 0..N-1: removal leaves X 1..N-1 in
                // N-1 items, the add gives X (N-1)+1 = N, and the loop below subtracts 1 from
                // every X, giving 0..N-1 again.
                m_StandardColle.RemoveAt(0);
                m_rotationColle.RemoveAt(0);
                m_rotSpeedColle.RemoveAt(0);
                m_StandardColle.Add(new DataPoint(m_StandardColle.Count + 1, m_standardVal));
                m_rotationColle.Add(new DataPoint(m_rotationColle.Count + 1, excData.exchangeParams.dt_rotation));
                m_rotSpeedColle.Add(new DataPoint(m_rotSpeedColle.Count + 1, excData.exchangeParams.dt_rotspeed));

                DataPoint dataPoint = new DataPoint();

                // DataPoint is a struct, so each point is replaced with a new value; replacing
                // items also raises the collection's change events.
                for (int i = 0; i < m_StandardColle.Count; i++)
                {
                    dataPoint = new DataPoint(m_StandardColle[i].X - 1, m_StandardColle[i].Y);
                    m_StandardColle[i] = dataPoint;

                    dataPoint = new DataPoint(m_rotationColle[i].X - 1, m_rotationColle[i].Y);
                    m_rotationColle[i] = dataPoint;

                    dataPoint = new DataPoint(m_rotSpeedColle[i].X - 1, m_rotSpeedColle[i].Y);
                    m_rotSpeedColle[i] = dataPoint;
                }
            }
            // Passing true makes OxyPlot re-read the ItemsSource collections rather than only
            // repainting.
            Model.InvalidatePlot(true);
        }

        /// <summary>
        /// Handles replies to set requests by ack type. For "base" and "cl", Ack 0 counts as
        /// success and re-queries the parameters so the form shows what the device now holds;
        /// "exchange" acks are ignored.
        /// </summary>
        private void OnMotorBaseSetAckEvent(MotorBaseSetAckEvent ev)
        {
            if(ev.AckType == "base")
            {
                if(ev.Ack == 0)
                {
                    SetLableContent(1, IconBase, LabBaseState, "savingSuccessful");
                    // Both queries run, because OnBtnBasicParamSet sends the basic and
                    // current-loop requests together.
                    this.OnBasicParamGet();
                    this.OnCLParamGet();
                }
                else
                {
                    SetLableContent(0, IconBase, LabBaseState, "savingFailed");
                }
                
            }
            else if(ev.AckType == "exchange")
            {

            }
            else if (ev.AckType == "cl")
            {
                if(ev.Ack == 0)
                {
                    SetLableContent(1, IconBase, LabBaseState, "savingSuccessful");
                    this.OnCLParamGet();
                }
                else
                {
                    SetLableContent(0, IconBase, LabBaseState, "savingFailed");
                }
                
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in OnPageLoaded. The removal works with a new delegate
        /// because delegates with the same target and method compare equal.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ComponentDispatcher.ThreadFilterMessage -= new ThreadMessageEventHandler(this.Update);
            MainThreadEventCenter.Instance.RemoveEvent((int)EVENT_TYPE.GM6020_CLIENT_SET_ACK);
            MainThreadEventCenter.Instance.RemoveEvent((int)EVENT_TYPE.DEVICE_EXCHGAE_DATA_ACK);
            m_devMgr.SetExchangeDataOffline();
            // Stores the set-point in the slot of the active mode so that OnSelectionChanged can
            // restore it on the next visit; index -1 or other values store nothing.
            switch (comboBox_controlMod.SelectedIndex)
            {
                case 0: m_data.m_GM6020Data.m_curCurrentCrcVal = m_standardVal; break;
                case 1: m_data.m_GM6020Data.m_curSpeedCrcVal = m_standardVal; break;
                case 2: m_data.m_GM6020Data.m_curPosCrcVal = m_standardVal; break;
                default: break;
            }
        }

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so combo boxes and the list inside the tabs
        /// also reach this handler; the Source check keeps only the TabControl's own changes.
        /// </summary>
        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source is TabControl)
            {
                switch (this.TabMotor.SelectedIndex)
                {
                    // Opening the basic tab queries both the basic and the current-loop
                    // parameters; the replies arrive through the shared data object and are
                    // applied by Update.
                    case 0:
                        this.OnBasicParamGet();
                        this.OnCLParamGet();
                        break;

                    case 1:
                        Shell.WriteLine(LogFilter.INF_LEVEL, "暂不支持高级查询");
                        break;

                    case 2:
                        break;
                    default:
                        break;
                }
            }
        }

        private void OnBasicParamGet()
        {
            m_devMgr.CheckGM6020BasicInfo("motorGM6020");
        }
        private void OnCLParamGet()
        {
            m_devMgr.CheckGM6020CurrentLoopInfo("motorGM6020");
        }
        /// <summary>
        /// Builds the basic request from the bound entity with dt_default_operation 0, then sends
        /// the current-loop request. The label shows the pending state until OnMotorBaseSetAckEvent
        /// reports the result.
        /// </summary>
        private void OnBtnBasicParamSet(object sender, RoutedEventArgs e)
        {
            motor_gm6020_basicparam_set_request_t req = new motor_gm6020_basicparam_set_request_t();

            req.dt_id = m_CurBaseParamProperty.Id;
            req.dt_default_operation = 0;
            // Keeps bits 0 to 2 of pwmModule, the PWM bit and the two MaxRPM bits that the
            // entity's setters maintain.
            req.dt_pwm_model = (byte)(m_CurBaseParamProperty.pwmModule & 0x07);
            req.dt_middle_pos = m_CurBaseParamProperty.MiddlePos;
            req.dt_poscrc_P = m_CurBaseParamProperty.Poscrc_P;
            req.dt_poscrc_I = m_CurBaseParamProperty.Poscrc_I;
            req.dt_rotcrc_P = m_CurBaseParamProperty.Rotcrc_P;
            req.dt_rotcrc_I = m_CurBaseParamProperty.Rotcrc_I;
            req.dt_rot_usermaxspeed = m_CurBaseParamProperty.MaxRotation;
            // The frequency combo text only clears bits in the high nibble of Other, where
            // SpeedCrcFeedback is read. For example, Other 0x3F becomes 0x0F with "1KHZ" and 0x1F
            // with "500HZ"; unmatched text leaves Other as it is.
            if(String.Equals(comboBox_freq.Text,"1KHZ"))
            {
                m_CurBaseParamProperty.Other &= 0xef;
                m_CurBaseParamProperty.Other &= 0xdf;
                m_CurBaseParamProperty.Other &= 0xbf;
                m_CurBaseParamProperty.Other &= 0x7f;
            }
            else if (String.Equals(comboBox_freq.Text, "500HZ"))
            {
                m_CurBaseParamProperty.Other &= 0xdf;
                m_CurBaseParamProperty.Other &= 0xbf;
                m_CurBaseParamProperty.Other &= 0x7f;
            }
            else if (String.Equals(comboBox_freq.Text, "250HZ"))
            {
                m_CurBaseParamProperty.Other &= 0xef;
                m_CurBaseParamProperty.Other &= 0xbf;
                m_CurBaseParamProperty.Other &= 0x7f;
            }
            else if (String.Equals(comboBox_freq.Text, "125HZ"))
            {
                m_CurBaseParamProperty.Other &= 0xbf;
                m_CurBaseParamProperty.Other &= 0x7f;
            }
            // Other is updated first, so the entity and its bound controls also hold the byte that
            // is sent.
            req.setpara = m_CurBaseParamProperty.Other;
            
            Shell.WriteLine(LogFilter.DTL_LEVEL, "dt_pwm_model = 0x{0:X}", req.dt_pwm_model);
            m_devMgr.SetGM6020MotorBasicInfo("motorGM6020", req);

            motor_gm6020_cl_set_request_t reqCl = new motor_gm6020_cl_set_request_t();

            reqCl.current_p = m_CurBaseParamProperty.Current_P;
            reqCl.current_i = m_CurBaseParamProperty.Current_I;
            reqCl.current_flag = m_CurBaseParamProperty.CurrentFlag;

            m_devMgr.SetGM602CurrentLoopInfo("motorGM6020", reqCl);
            SetLableContent(2, IconBase, LabBaseState, "savingIn");
        }

        /// <summary>
        /// Sends the current form values with dt_default_operation 1 and pwmModule unmasked. The
        /// success label is set right away, and a later "base" ack will overwrite it through
        /// OnMotorBaseSetAckEvent.
        /// </summary>
        private void OnBtnBasicParamDefault(object sender, RoutedEventArgs e)
        {
            motor_gm6020_basicparam_set_request_t req = new motor_gm6020_basicparam_set_request_t();

            req.dt_id = m_CurBaseParamProperty.Id;
            req.dt_default_operation = 1;
            req.dt_pwm_model = m_CurBaseParamProperty.pwmModule;
            req.dt_middle_pos = m_CurBaseParamProperty.MiddlePos;
            req.dt_poscrc_P = m_CurBaseParamProperty.Poscrc_P;
            req.dt_poscrc_I = m_CurBaseParamProperty.Poscrc_I;
            req.dt_rotcrc_P = m_CurBaseParamProperty.Rotcrc_P;
            req.dt_rotcrc_I = m_CurBaseParamProperty.Rotcrc_I;
            req.dt_rot_usermaxspeed = m_CurBaseParamProperty.MaxRotation;
            req.setpara = m_CurBaseParamProperty.Other;
            m_devMgr.SetGM6020MotorBasicInfo("motorGM6020", req);
            SetLableContent(1, IconBase, LabBaseState, "resetToDefaultValue");
        }
        /// <summary>
        /// The control mode is the combo index cast to byte, so index -1 would be sent as 255. The
        /// set-point is cast to short, and all the slider ranges in OnSelectionChanged fit within
        /// -32768..32767.
        /// </summary>
        private void SendExchangeDataReq()
        {
            motor_gm6020_data_exchage_request_t req = new motor_gm6020_data_exchage_request_t();

            req.dt_id = m_CurBaseParamProperty.Id;
            req.control_model = (byte)comboBox_controlMod.SelectedIndex;
            req.gas_sig = (short)(m_standardVal);

            m_devMgr.GM6020DataExchange("motorGM6020", req);
            Shell.WriteLine(LogFilter.DTL_LEVEL, "请求周期数据...");
        }
        private void OnDataExchange(object sender, RoutedEventArgs e)
        {
            SendExchangeDataReq();
        }

        /// <summary>
        /// Only flips bExcOpen; it sends nothing to the device.
        /// </summary>
        private void OnbtnCommunicate(object sender, RoutedEventArgs e)
        {
            if (!bExcOpen)
            {
                bExcOpen = true;
            }
            else
            {
                bExcOpen = false;
            }
        }

        /// <summary>
        /// Level 0 shows the error icon in red, level 1 the success icon in green, and any other
        /// level the alert icon in yellow-green. contents is a resource key, so the label follows
        /// resource dictionary changes.
        /// </summary>
        private void SetLableContent(int level, Image img, Label lb,  string contents)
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

        //当文本框粘贴的时候触发
        private void textBox_Pasting(object sender, System.Windows.DataObjectPastingEventArgs e)
        {
            // Pasting is allowed only for string data made entirely of digits; anything else,
            // including non-text data, cancels the paste.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                if (!IsNumberic((String)e.DataObject.GetData(typeof(String))))
                    e.CancelCommand();//如果粘贴内容不为数字就取消此事件
            }
            else
            {
                //如果粘贴对象的数据类型不是字符串，直接取消此次粘贴操作。
                e.CancelCommand();
            }
        }

        #region 判断字符串是否为正整数
        /// <summary>
        /// Returns false for null or empty input. char.IsDigit also accepts Unicode decimal digits
        /// from other scripts, and because '-' is rejected, negative values cannot be typed or
        /// pasted into boxes using these handlers.
        /// </summary>
        public static bool IsNumberic(string _string)
        {
            if (string.IsNullOrEmpty(_string))
            {
                return false;
            }
            return _string.All(char.IsDigit);
        }
        #endregion

        /// <summary>
        /// WPF does not deliver Space through PreviewTextInput, so the digit filter there misses
        /// it; marking the key handled here blocks spaces.
        /// </summary>
        private void textBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Space)
            {
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Marking the input handled when it is not all digits stops the characters from reaching
        /// the TextBox.
        /// </summary>
        private void textBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !IsNumberic(e.Text);
        }

        //保存验证状态的函数
        private void ValidationOfButton()
        {
            if (Validation.GetErrors(textBox_SpeedP).Count <= 0 && Validation.GetErrors(textBox_SpeedI).Count <= 0
                && Validation.GetErrors(textBox_UserMaxSpeed).Count <= 0 && Validation.GetErrors(textBox_midPos).Count <= 0
                && Validation.GetErrors(textBox_posP).Count <= 0 && Validation.GetErrors(textBox_posI).Count <= 0)
                buttonSetBase.IsEnabled = true;
            else
                buttonSetBase.IsEnabled = false;
        }

        /// <summary>
        /// Enables both buttons first, then disables the set button if any of the six parameter
        /// boxes has an error, and the exchange button if textBox_speed has one. Each failing box's
        /// tooltip shows the text of its first error.
        /// </summary>
        private void ValidatiomError(object sender, RoutedEventArgs e)
        {
            buttonSetBase.IsEnabled = true;
            if (Validation.GetErrors(textBox_midPos).Count > 0)
            {
                textBox_midPos.ToolTip = Validation.GetErrors(textBox_midPos)[0].ErrorContent.ToString();
                buttonSetBase.IsEnabled = false;
            }
            if (Validation.GetErrors(textBox_posP).Count > 0)
            {
                textBox_posP.ToolTip = Validation.GetErrors(textBox_posP)[0].ErrorContent.ToString();
                buttonSetBase.IsEnabled = false;
            }
            if (Validation.GetErrors(textBox_posI).Count > 0)
            {
                textBox_posI.ToolTip = Validation.GetErrors(textBox_posI)[0].ErrorContent.ToString();
                buttonSetBase.IsEnabled = false;
            }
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

            btnExchangeData.IsEnabled = true;
            if (Validation.GetErrors(textBox_speed).Count > 0)
            {
                textBox_speed.ToolTip = Validation.GetErrors(textBox_speed)[0].ErrorContent.ToString();
                btnExchangeData.IsEnabled = false;
            }
        }

        /// <summary>
        /// Applies the newly selected control mode: it sets the slider range, loads that mode's
        /// saved set-point into textBox_speed and m_standardVal, and rescales the y axis. After the
        /// first call, it also sends an exchange request with the new mode.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early while slider1 is still null, as can happen when selection changes
            // during construction before the slider exists.
            if(null == slider1)
            {
                return;
            }
            int controlMod = comboBox_controlMod.SelectedIndex;
            int step = 100;

            int absmin = 0,absmax = 0,min = 0,max = 0;
            switch (controlMod)
            {
                // Mode 0: the slider and the axis both span ±30000, with gridlines every 3000.
                case 0:
                    {
                        slider1.Minimum = -30000;
                        slider1.Maximum = 30000;
                        textBox_speed.Text = m_data.m_GM6020Data.m_curCurrentCrcVal.ToString();
                        m_standardVal = m_data.m_GM6020Data.m_curCurrentCrcVal;
                        step = 3000;
                        absmin = -30000;
                        absmax = 30000;
                        min = -30000;
                        max = 30000; 
                    }
                    break;

                // Mode 1: the slider spans only ±300, while the axis spans -300..15000 with
                // gridlines every 2000.
                case 1:
                    {
                        slider1.Minimum = -300;
                        slider1.Maximum = 300;
                        textBox_speed.Text = m_data.m_GM6020Data.m_curSpeedCrcVal.ToString();
                        m_standardVal = m_data.m_GM6020Data.m_curSpeedCrcVal;
                        step = 2000;
                        absmin = -300;
                        absmax = 15000;
                        min = -300;
                        max = 15000;
                        
                    }
                    break;
                // Mode 2: the slider and the axis span 0..8191, with gridlines every 300.
                case 2:
                    {
                        slider1.Minimum = 0;
                        slider1.Maximum = 8191;
                        textBox_speed.Text = m_data.m_GM6020Data.m_curPosCrcVal.ToString();
                        m_standardVal = m_data.m_GM6020Data.m_curPosCrcVal;
                        step = 300;
                        absmin = 0;
                        absmax = 8191;
                        min = 0;
                        max = 8191;
                    }
                    break;

                // For an unknown index, every limit stays 0, so the axis is given a zero-width
                // range.
                default:
                    break;
            }
            // Pushes the text assigned above back through its binding, which also runs validation
            // on the restored value.
            textBox_speed.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            RedrawYAxis(absmin,absmax, min, max, step);
            Model.ResetAllAxes();
            
            if (bModleComboInited)
            {
                SendExchangeDataReq();
            }
            else
            {
                bModleComboInited = true;
            }
        }

        /// <summary>
        /// The dropdown opens before the selection changes, so this saves the typed set-point into
        /// the slot of the mode being left. A failed parse stores 0, because int.TryParse writes 0
        /// to its out field on failure.
        /// </summary>
        private void OnCtlModDropOpened(object sender, EventArgs e)
        {
            switch (comboBox_controlMod.SelectedIndex)
            {
                case 0: int.TryParse(textBox_speed.Text, out m_data.m_GM6020Data.m_curCurrentCrcVal); break;
                case 1: int.TryParse(textBox_speed.Text, out m_data.m_GM6020Data.m_curSpeedCrcVal); break;
                case 2: int.TryParse(textBox_speed.Text, out m_data.m_GM6020Data.m_curPosCrcVal); break;
                default: break;
            }
        }

        /// <summary>
        /// Enter commits a parseable value to m_standardVal without sending it; the value goes out
        /// with the next exchange request. Moving focus to the exchange button takes focus off the
        /// text box.
        /// </summary>
        private void OnTxtboxValKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Return)
            {
                return;
            }
            int iVal = 0;
            if (!int.TryParse(textBox_speed.Text, out iVal))
            {
                return;
            }

            if (m_standardVal != iVal)
            {
                m_standardVal = iVal;
            }
            btnExchangeData.Focus();
        }

        private void OnSliderValChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
        }

        private void OnBtnPauseDataExchange(object sender, RoutedEventArgs e)
        {
            m_devMgr.SetExchangeDataPause();
        }

        private void OnBtnStopDataExchange(object sender, RoutedEventArgs e)
        {
            m_devMgr.SetExchangeDataOffline();
        }

        /// <summary>
        /// Commits only when the drag ends, truncating the slider value to int, and sends it at
        /// once.
        /// </summary>
        void Slider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            m_standardVal =(int)(slider1.Value);
            SendExchangeDataReq();
        }

        /// <summary>
        /// Bindable parameter set that WPF controls read and write. Several properties are bit
        /// views over the pwmModule and other bytes, so that one byte can be edited through
        /// separate controls.
        /// </summary>
        public class BaseParameterEntity : INotifyPropertyChanged
        {
            private byte id;
            private byte code;
            public byte pwmModule;
            private ushort middlePos;
            private ushort poscrc_P;
            private ushort poscrc_I;
            private ushort rotcrc_P;
            private ushort rotcrc_I;
            private ushort maxRotation;
            private byte other;
            public ushort current_p;
            public ushort current_i;
            public byte current_flag;

            public event PropertyChangedEventHandler PropertyChanged;

            public byte Id
            {
                get { return id; }
                set
                {
                    id = value;
                    SendTrigger("Id");
                }
            }

            public byte Code
            {
                get { return code; }
                set
                {
                    code = value;
                    SendTrigger("Code");
                }
            }

            /// <summary>
            /// Setter keeps bits 1 to 7 and ORs value in at bit 0. For example, with pwmModule
            /// 0x05, setting 0 gives 0x04.
            /// </summary>
            public byte PWMModule
            {
                get { return Utility.BitFormOneByte(pwmModule, 0, 1); }
                set
                {
                    pwmModule = (byte)(value | (0xFE & pwmModule));
                    SendTrigger("PWMModule");
                }
            }

            /// <summary>
            /// Setter clears bits 1 and 2 and ORs in value shifted left by 1. For example, with
            /// pwmModule 0x01, setting 2 gives (2&lt;&lt;1) | 0x01 = 0x05.
            /// </summary>
            public byte MaxRPM
            {
                get { return Utility.BitFormOneByte(pwmModule, 1, 2); }
                set
                {
                    pwmModule = (byte)((value << 1) | (0xF9 & pwmModule));
                    SendTrigger("MaxRPM");
                }
            }

            public ushort MiddlePos
            {
                get { return middlePos; }
                set
                {
                    middlePos = value;
                    SendTrigger("MiddlePos");
                }
            }

            public ushort Poscrc_P
            {
                get { return poscrc_P; }
                set
                {
                    poscrc_P = value;
                    SendTrigger("Poscrc_P");
                }
            }

            public ushort Poscrc_I
            {
                get { return poscrc_I; }
                set
                {
                    poscrc_I = value;
                    SendTrigger("Poscrc_I");
                }
            }

            public ushort Rotcrc_P
            {
                get { return rotcrc_P; }
                set
                {
                    rotcrc_P = value;
                    SendTrigger("Rotcrc_P");
                }
            }

            public ushort Rotcrc_I
            {
                get { return rotcrc_I; }
                set
                {
                    rotcrc_I = value;
                    SendTrigger("Rotcrc_I");
                }
            }

            public ushort MaxRotation
            {
                get { return maxRotation; }
                set
                {
                    maxRotation = value;
                    SendTrigger("MaxRotation");
                }
            }

            /// <summary>
            /// Options byte: bits 0 to 3 are single flags exposed by the views below, and bits 4 to
            /// 7 are the SpeedCrcFeedback field.
            /// </summary>
            public byte Other
            {
                get { return other; }
                set
                {
                    other = value;
                    SendTrigger("Other");
                }
            }

            /// <summary>
            /// Each flag setter clears its own bit and ORs in value shifted to that bit. All of
            /// them raise "Other", not their own names.
            /// </summary>
            public byte BOrentation
            {
                get { return Utility.BitFormOneByte(other, 0, 1); }
                set
                {
                    other = (byte)(value | (0xFE & other));
                    SendTrigger("Other");
                }
            }

            public byte BDTTmpProtect
            {
                get { return Utility.BitFormOneByte(other, 1, 1); }
                set
                {
                    other = (byte)((value << 1) | (0xFD & other));
                    SendTrigger("Other");
                }
            }

            public byte BMotorTmpProtect
            {
                get { return Utility.BitFormOneByte(other, 2, 1); }
                set
                {
                    other = (byte)((value << 2) | (0xFB & other));
                    SendTrigger("Other");
                }
            }

            public byte BEEPROM
            {
                get { return Utility.BitFormOneByte(other, 3, 1); }
                set
                {
                    other = (byte)((value << 3) | (0xF7 & other));
                    SendTrigger("Other");
                }
            }

            /// <summary>
            /// Setter keeps the low nibble and puts value in the high nibble. For example, with
            /// other 0x0B, setting 2 gives 0x2B.
            /// </summary>
            public byte SpeedCrcFeedback
            {
                get { return Utility.BitFormOneByte(other, 4, 4); }
                set
                {
                    other = (byte)((value << 4) | (0x0F & other));
                    SendTrigger("Other");
                }
            }

            public ushort Current_P
            {
                get { return current_p; }
                set
                {
                    current_p = value;
                    SendTrigger("Current_P");
                }
            }

            public ushort Current_I
            {
                get { return current_i; }
                set
                {
                    current_i = value;
                    SendTrigger("Current_I");
                }
            }

            public byte CurrentFlag
            {
                get { return current_flag; }
                set
                {
                    current_flag = value;
                    SendTrigger("CurrentFlag");
                }
            }

            /// <summary>
            /// Copies nothing and raises PropertyChanged only when there are subscribers, such as
            /// the bindings on the page's controls.
            /// </summary>
            private void SendTrigger(string strProperty)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(strProperty));
                }
            }
        }
    }
}
