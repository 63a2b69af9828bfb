/*
 * Drives a WPF page that shows a UWB tag's live position on a map canvas scaled to real units,
 * edits anchor coordinates and the work mode, and records or replays tracks as CSV. The
 * constructor asks DeviceManager for all six anchor positions. Replies and tag readings land in
 * the shared DataManager singleton. update is hooked to every UI-thread message and spots each new
 * reply by comparing its timestamp with the last one it handled. Once six anchor replies have
 * arrived, live streaming is switched on. Replays parse a saved CSV into segments up front, and a
 * timer then adds one segment per tick.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using System.ComponentModel;
using System.Windows.Media.Effects;

namespace RaltaNia.uwb_Pages
{
    /// <summary>
    /// Interaction logic for UWBSetParamPage.xaml
    /// </summary>
    public partial class UWBSetParamPage : Page
    {
        /// <summary>
        /// Last tag position in device coordinates, with Y not flipped, so the next trail segment
        /// starts where the previous one ended.
        /// </summary>
        private Point m_LastPoint = new Point(0, 0);
        /// <summary>
        /// Each tick of this timer writes a synthetic reading into DataManager through OnTick.
        /// </summary>
        private DispatcherTimer m_timer = new DispatcherTimer();
        /// <summary>
        /// Paces a replay, one segment per tick. OnSliderValueChanged changes the interval.
        /// </summary>
        private DispatcherTimer m_ReDrawTimer = new DispatcherTimer();
        /// <summary>
        /// m_curNum is the index of the next replay segment to add. x and y are the moving
        /// coordinates that OnTick feeds into DataManager.
        /// </summary>
        private int m_curNum = 0, x = 0, y = 50;
        private DataManager m_data = DataManager.Instance;
        /// <summary>
        /// Last anchor positions fetched, indexed by anchor id 0 to 5. A null entry means that
        /// anchor has not answered yet. Recording writes these into the CSV header.
        /// </summary>
        private PosXYZ[] ArryBSTPos = new PosXYZ[6];
        private MyImageBase m_ImgArrow;
        /// <summary>
        /// Anchor marker images by id, so a new reply can replace the old marker and clearing can
        /// re-add the markers.
        /// </summary>
        private MyImageBase[] ArryBSTImg = new MyImageBase[6];
        private bool bTrailShow = true;
        private const int MyImageArrowWidth = 50, MyImageArrowHeight = 35;
        private const int MyImageCycWidth = 40, MyImageCycHeight = 40;
        private const int LableFontsize = 28; //y轴view俯仰俯视图时建议20-30，正常时建议10-20
        /// <summary>
        /// Trail segments currently on the canvas, or queued for a replay. CanvasSnapshot flattens
        /// them into the background once there are 1000 of them.
        /// </summary>
        private List<Dot> m_listPos = new List<Dot>();
        private List<Line> m_listLine = new List<Line>();
        /// <summary>
        /// Each of these timestamps is the last value seen for the matching DataManager time field.
        /// When the two differ, update knows a new reply has arrived.
        /// </summary>
        private DateTime m_GetModuleTimeNow;
        private DateTime m_GetAnchTimeNow;
        private DateTime m_CalibAckTimeNow;
        private DateTime m_SetAnchAckTimeNow;
        private DateTime m_SetWorkModeAckTimeNow;
        private SolidColorBrush DefaultLineBrush = Brushes.Red;
        /// <summary>
        /// When true, the next reading only sets m_LastPoint and draws no segment, so the trail
        /// does not join up with an old position.
        /// </summary>
        private bool isFirstPoint = true;
        //store module infos
        private bool bStore = false;
        /// <summary>
        /// Open CSV stream while bStore is true, otherwise null.
        /// </summary>
        private FileStream m_csvFileStrem;
        /// <summary>
        /// m_realWidth and m_realHeight are the map size in real units. The canvas is sized to
        /// them, so a device coordinate is used directly as a canvas coordinate.
        /// </summary>
        private double m_ImgWith, m_ImgHeight, m_realHeight = 0, m_realWidth = 0;
        private int UWBID, UWBType;
        /// <summary>
        /// True while a replay is running. The mouse handlers show the speed slider only in this
        /// state.
        /// </summary>
        private bool BDuringReDraw = false;
        /// <summary>
        /// Set by OnUnloaded so that a later Loaded subscribes the handlers again exactly once.
        /// </summary>
        private bool m_unloaded;
        /// <summary>
        /// Replay tick interval in milliseconds, indexed by the slider value. Index 0 gives 80 ms
        /// (slowest) and index 6 or 7 gives 5 ms, so the slider must stay within 0 to 7.
        /// </summary>
        int[] SliderIndex = { 80, 60, 40, 20, 15, 10, 5,5 };
        private ImageBrush m_CanavsDefaultBkBrush = null;
        BitmapImage[] ArryIcons= new BitmapImage[3];
        /// <summary>
        /// Counts anchor position replies from 0. At 6 it switches to the sentinel -1, after which
        /// each further reply refreshes streaming instead.
        /// </summary>
        private int BSTAckCount = 0;
        /// <summary>
        /// The anchor id and coordinates last sent by OnBtnSetUWBPos. The set-anchor
        /// acknowledgement carries only a status, so these values are used to move the marker on
        /// success.
        /// </summary>
        private byte PreSetBSTId;
        private Int16  PresSetBSTX, PresSetBSTY, PresSetBSTZ;
        public UWBSetParamPage()
        {
            InitializeComponent();
            // ThreadFilterMessage is raised for every message pumped on the UI thread, so update
            // runs often and polls DataManager for changed timestamps.
            ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(update);
            m_timer.Interval = TimeSpan.FromMilliseconds(100);
            m_timer.Tick += OnTick;
            m_ReDrawTimer.Interval = TimeSpan.FromMilliseconds(100);
            m_ReDrawTimer.Tick += OnReDrawTick;
            comboMode.IsEnabled = false;
            m_ImgArrow = new MyImageBase(-1, MyImageArrowWidth, MyImageArrowHeight, 4, new Uri("pack://application:,,,/images/marker-aircraft5.png", UriKind.RelativeOrAbsolute), 0, 0, 0, 0, LableFontsize, 1);
            m_ImgArrow.Add(myCanvas);
            // The canvas size from the XAML is the default real size, until Loaded reads a valid
            // size from the config.
            m_realWidth = myCanvas.Width;
            m_realHeight = myCanvas.Height;
            txtRealLength.Text = myCanvas.Width.ToString();
            txtRealWidth.Text = myCanvas.Height.ToString();
            // Sends six position requests. Each reply is counted in update through BSTAckCount and
            // starts live streaming once all six are in.
            GetBSTPos();

        }

        /// <summary>
        /// Runs on every Loaded, and the page can be loaded again after Unloaded. Config values
        /// here override the defaults set in the constructor.
        /// </summary>
        private void Onloaded(object sender, RoutedEventArgs e)
        {
            if (m_unloaded)//再次加载：重新订阅卸载时取消的处理
            {
                m_unloaded = false;
                // A new delegate for the same instance and method compares equal to the one
                // removed in OnUnloaded, so removing and adding stay paired.
                ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(update);
                m_timer.Tick += OnTick;
                m_ReDrawTimer.Tick += OnReDrawTick;
            }
            m_data.LocalCfgEntity.Load();
            if (!String.IsNullOrEmpty(m_data.LocalCfgEntity.Mappath) && File.Exists(m_data.LocalCfgEntity.Mappath))
            {
                BitmapImage _bitmapImage = new BitmapImage(new Uri(m_data.LocalCfgEntity.Mappath, UriKind.Relative));
                m_ImgWith = _bitmapImage.Width;
                m_ImgHeight = _bitmapImage.Height;
                myCanvas.Background = new ImageBrush(_bitmapImage);
                // The brush is kept so that OnBtnClear can restore the map after clearing the
                // trail or a snapshot background.
                m_CanavsDefaultBkBrush = (ImageBrush)myCanvas.Background;
            }
            // Sizes outside the open range from 0 to 65535 are ignored, and the constructor's
            // canvas size stays.
            if (m_data.LocalCfgEntity.Realwidth >0 && m_data.LocalCfgEntity.Realwidth < 65535 && m_data.LocalCfgEntity.Realheight > 0 && m_data.LocalCfgEntity.Realheight < 65535)
            {
                   m_realHeight = m_data.LocalCfgEntity.Realheight;
                   m_realWidth = m_data.LocalCfgEntity.Realwidth;
                //set width height in case of no width／heigth in config
                myCanvas.Width = m_realWidth;
                myCanvas.Height = m_realHeight;
                txtRealLength.Text = m_realWidth.ToString();
                txtRealWidth.Text = m_realHeight.ToString();
                // Centers the replay speed slider horizontally on the resized canvas.
                Canvas.SetLeft(SliderInGrid, (myCanvas.Width - SliderInGrid.Width) / 2);
            }
            // SetLableContent takes its icons from this array: 0 is error, 1 is success and 2 is
            // alert.
            ArryIcons[0]= new BitmapImage(new Uri("pack://application:,,,/images/ico-error-4.png", UriKind.RelativeOrAbsolute));
            ArryIcons[1] = new BitmapImage(new Uri("pack://application:,,,/images/ico-success-4.png", UriKind.RelativeOrAbsolute));
            ArryIcons[2] = new BitmapImage(new Uri("pack://application:,,,/images/ico-alert-green.png", UriKind.RelativeOrAbsolute));
        }
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            m_timer.Tick -= OnTick;
            m_ReDrawTimer.Tick -= OnReDrawTick;
            ComponentDispatcher.ThreadFilterMessage -= new ThreadMessageEventHandler(update);
            // The CSV stream is only flushed here and stays open, so recording carries on if the
            // page is loaded again.
            m_csvFileStrem?.Flush();
            m_unloaded = true;
        }
        //获取指定基站和标签的坐标
        private void GetBSTPos()
        {
            for (int i = 0; i < 6; i++)
            {
                DeviceManager.Instance.GetUWBAnchPos((byte)i);
            }
        }
        /// <summary>
        /// Replaces any marker already drawn for this anchor with a new square image chosen by id
        /// and placed at pos.
        /// </summary>
        private void DrawBSTInMap(int Id, PosXYZ pos)
        {
            if (Id < 0 || Id > 6)
                return;
            if (ArryBSTImg[Id] != null)
            {
                ArryBSTImg[Id].Remove(myCanvas);
                ArryBSTImg[Id] = null;
            }
            string imgUri = $"pack://application:,,,/images/ic_base_station_{Id}@2x.png";
            MyImageBase lableimg = new MyImageBase(Id, MyImageArrowWidth, MyImageArrowWidth, 1, new Uri(imgUri, UriKind.RelativeOrAbsolute), pos.x, pos.y, pos.z, 0, LableFontsize, 2);
            lableimg.Add(myCanvas);
            ArryBSTImg[Id] = lableimg;
        }

        /// <summary>
        /// Handles each change it finds in DataManager state: the selected device, tag readings,
        /// anchor readings, and the acknowledgements for set-anchor, work mode and calibration.
        /// Each section runs only when its timestamp differs from the one stored last.
        /// </summary>
        private void update(ref MSG msg, ref bool handled)
        {
            // When the selected device changes, the combos follow its id. The device type then
            // sets the status label, the mode index, and whether anchor picking and calibration
            // are enabled.
            if (UWBID != m_data.UWBID || UWBType !=m_data.UWBType)
            {
                UWBID = m_data.UWBID;
                UWBType = m_data.UWBType;
                comboPosID.SelectedIndex = UWBID;
                comboID.SelectedIndex = UWBID;
                if (m_data.UWBType == 2) //UWBType= 2 -> modeule
                {
                    labState.SetResourceReference(ContentProperty, string.Format("LabUwbTag{0}Add", m_data.UWBID));
                    comboMode.SelectedIndex = 1;
                    comboPosID.IsEnabled = true;
                    BtnJiaozhun.IsEnabled = true;
                }
                else if (m_data.UWBType == 3) //UWBType= 3 -> anchor
                {
                    labState.SetResourceReference(ContentProperty, string.Format("LabUwbBst{0}Add", m_data.UWBID));
                    comboMode.SelectedIndex = 2;
                    comboPosID.IsEnabled = false;
                    BtnJiaozhun.IsEnabled = false;
                }
            }
            #region modInfo_process
            if (m_GetModuleTimeNow.CompareTo(m_data.modTime) != 0)
            {
                m_GetModuleTimeNow = m_data.modTime;
                // The top two bits of the mask select a signal icon from 0 to 3. For example, mask
                // 0xC001 gives (0xC001 >> 14) & 3 = 3.
                int uwbsignal = (m_data.modInfoErrMask >> 14) & 0x03;
                ImgSingal.Source = new BitmapImage(new Uri($"pack://application:,,,/images/ic_signal_{uwbsignal}@2x.png", UriKind.Absolute));
                // Clamps the reading into the map, from 0 to m_realWidth and from 0 to
                // m_realHeight. The clamped value is written back into DataManager, so the CSV and
                // the marker get the same value.
                if (m_data.modInfoX < 0)
                    m_data.modInfoX = 0;
                else if (m_data.modInfoX > m_realWidth)
                    m_data.modInfoX = (short)m_realWidth;
                if (m_data.modInfoY < 0)
                    m_data.modInfoY = 0;
                else if (m_data.modInfoY > m_realHeight)
                    m_data.modInfoY = (short)m_realHeight;
                // The first reading after streaming starts only sets the start point. Because the
                // check below then sees no movement, no segment is drawn for it.
                if (isFirstPoint)
                {
                    isFirstPoint = false;
                    m_LastPoint.X = m_data.modInfoX;
                    m_LastPoint.Y = m_data.modInfoY;
                }
                if (m_LastPoint.X != m_data.modInfoX || m_LastPoint.Y != m_data.modInfoY)
                {
                    // After 1000 segments the trail is rendered into the background image and the
                    // Line objects are dropped, which keeps the number of canvas children bounded.
                    if (m_listLine.Count >= 1000)
                    {
                        //support too many paths in canvase
                        CanvasSnapshot();
                    }
                    Line path = new Line();
                    path.Stroke = DefaultLineBrush;
                    path.X1 = m_LastPoint.X;
                    // Device Y grows upward and canvas Y grows downward, so Y is flipped against
                    // the map height. For example, with height 600 a device Y of 100 is drawn at
                    // 500.
                    path.Y1 = m_realHeight - m_LastPoint.Y;
                    path.X2 = m_data.modInfoX;
                    path.Y2 = m_realHeight - m_data.modInfoY;
                    path.StrokeThickness = 2;
                    m_listLine.Add(path);
                    myCanvas.Children.Add(path);
                    // The segment is still stored while the trail is switched off, so
                    // OnBtnTrailSwitch can show it again later.
                    if (!bTrailShow)
                    {
                        path.Visibility = Visibility.Hidden;
                    }
                    m_LastPoint.X = m_data.modInfoX;
                    m_LastPoint.Y = m_data.modInfoY;
                }
                if (bStore)
                {
                    // Each CSV row holds time, X, Y, yaw and six distances. OnBtnReDraw reads X
                    // and Y back from columns 1 and 2.
                    string csvInfo = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}\n", DateTime.Now.ToString("HH:mm:ss:fff"),
                        m_data.modInfoX, m_data.modInfoY, m_data.modInfoYaw, m_data.modInfoDist[0], m_data.modInfoDist[1], m_data.modInfoDist[2], m_data.modInfoDist[3], m_data.modInfoDist[4], m_data.modInfoDist[5]);
                    byte[] mybyte = Encoding.Default.GetBytes(csvInfo);
                    m_csvFileStrem.Write(mybyte, 0, mybyte.Length);
                }
                m_ImgArrow.Move(m_data.modInfoX, m_data.modInfoY, m_data.modInfoZ, m_data.modInfoYaw);
                // The cast to byte keeps only the low eight bits of the mask, which
                // ShowErrsInTrail tests. The signal bits above them are dropped.
                if (m_data.modInfoErrMask == 0)
                {
                    ShowErrsInTrail(true, 0);
                }
                else
                {
                    ShowErrsInTrail(false, (byte)m_data.modInfoErrMask);
                }
            }
            #endregion modInfo_process
            #region anchInfo_process
            if (m_GetAnchTimeNow.CompareTo(m_data.anchTime) != 0)//获取指定基站坐标的返回
            {
                m_GetAnchTimeNow = m_data.anchTime;
                // Only ids 0 to 5 count as a valid reply. Any other id is reported as a failed
                // fetch.
                if (m_data.anchId >= 0 && m_data.anchId <= 5)
                {
                    comboPosID.SelectedIndex = m_data.anchId;
                    txtXPos.Text = m_data.anchX.ToString();
                    txtYPos.Text = m_data.anchY.ToString();
                    txtZPos.Text = m_data.anchZ.ToString();
                    PosXYZ posxyz = new PosXYZ(m_data.anchId, m_data.anchX, m_data.anchY, 0, m_data.anchZ);
                    ArryBSTPos[m_data.anchId] = posxyz;
                    DrawBSTInMap(m_data.anchId, posxyz);
                    Shell.WriteLine(Shell.NOTE, "获取指定基站[{0}]成功 X:{1} Y:{2} Z:{3}", posxyz.id, posxyz.x, posxyz.y, posxyz.z);
                    SetLableContent(1, IconInAdvancepage, labAdvanceInfo, $"getBs{posxyz.id}Success");
                }
                else
                {
                    Shell.WriteLine(Shell.ERROR, "获取指定基站失败,返回ID：0x{0:X2}", m_data.anchId);
                    SetLableContent(0, IconInAdvancepage, labAdvanceInfo, "getBsFail");
                }
                // Every reply counts, failed ones included. When the sixth one arrives, the trail
                // checkbox is checked and streaming starts. After that (count -1), each new anchor
                // reply calls OnBtnDrawTrail again if the checkbox is checked.
                if (BSTAckCount>=0)
                { BSTAckCount++; }
                else if (CheckboxDrawTrail.IsChecked == true)
                {   OnBtnDrawTrail(null, null); }

                if (BSTAckCount ==6) 
                {
                    BSTAckCount = -1;
                    CheckboxDrawTrail.IsChecked = true;
                    OnBtnDrawTrail(null, null);
                }

            }
            //设置指定基站坐标的返回
            if (m_SetAnchAckTimeNow.CompareTo(m_data.SetAnchAckTime) != 0)
            {
                m_SetAnchAckTimeNow = m_data.SetAnchAckTime;
                if (m_data.SetAnchAck == 0)
                {
                    SetLableContent(1, IconInAdvancepage, labAdvanceInfo,$"setBs{PreSetBSTId}PosSuccess");
                    // Only a marker that has already been drawn is moved. ArryBSTPos keeps the
                    // last fetched position.
                    if (ArryBSTImg[PreSetBSTId] != null)
                    {
                        ArryBSTImg[PreSetBSTId].Move(PresSetBSTX, PresSetBSTY, PresSetBSTZ, 0);
                    }
                }
                else
                {
                    SetLableContent(0, IconInAdvancepage, labAdvanceInfo,$"setBs{PreSetBSTId}PosFail");
                }
                // Sends the streaming request again after the set-anchor acknowledgement, if the
                // trail checkbox is checked.
                if (CheckboxDrawTrail.IsChecked == true)
                {
                    OnBtnDrawTrail(null, null);
                }
            }
            //设置UWB工作模式的返回
            if (m_SetWorkModeAckTimeNow.CompareTo(m_data.SetWorkModeAckTime) != 0)
            {
                m_SetWorkModeAckTimeNow = m_data.SetWorkModeAckTime;
                if (m_data.SetWorkModeAck == 0)
                {
                    SetLableContent(1, IconInAdvancepage, labAdvanceInfo, "setWmModeSuccess");
                }
                else
                {
                    SetLableContent(0, IconInAdvancepage, labAdvanceInfo, "setWmModeFail");
                }
            }
            //设置校准坐标的返回
            if (m_CalibAckTimeNow.CompareTo(m_data.SetCalibAckTime) != 0)
            {
                m_CalibAckTimeNow = m_data.SetCalibAckTime;
                // Calibration has two positive acknowledgements, command received and calibration
                // succeeded. Any other code is shown as a failure.
                if (m_data.SetCalibAck == (byte)locator_err_e.LOCATOR_ACK_RECEIVED)
                {//收到校准指令
                    SetLableContent(1, IconInAdvancepage, labAdvanceInfo, "recieveCalibrationAck");
                }
                else if(m_data.SetCalibAck == (byte)locator_err_e.LOCATOR_ACK_CALIB_SUCCESS)
                {//校准成功
                    SetLableContent(1, IconInAdvancepage, labAdvanceInfo, "CalibrationSuccess");
                }
                else
                {//校准失败
                    SetLableContent(0, IconInAdvancepage, labAdvanceInfo, "CalibrationFail");
                }
            }
            #endregion anchInfo_process
        }
        /// <summary>
        /// Moves a fake tag one unit right per tick at Y 50 with yaw 7. Updating modTime makes
        /// update treat each tick as a new reading.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            x++;
           m_data.modInfoX= Convert.ToInt16(x);
           m_data.modInfoY= Convert.ToInt16(y);
           m_data.modInfoYaw= 7;
            m_data.modTime = DateTime.Now;
        }
        private void OnBtnLoapMap(object sender, RoutedEventArgs e)
        {
            // Only a non-null path is treated as a chosen map. The canvas background is then cast
            // to ImageBrush, so it must be an image brush at that point.
            string path = DrawTool.loadPictures(myCanvas, out m_ImgWith, out m_ImgHeight);
            if (path != null)
            {
                m_CanavsDefaultBkBrush = (ImageBrush)myCanvas.Background;
                m_data.LocalCfgEntity.Mappath = path;
                m_data.LocalCfgEntity.Save();
            }
        }
        /// <summary>
        /// Also called with null arguments from update after the anchor replies. Checked asks the
        /// device for position and yaw streaming (1), and unchecked stops it (0). Replay is
        /// disabled while streaming, and recording is allowed only during streaming.
        /// </summary>
        private void OnBtnDrawTrail(object sender, RoutedEventArgs e)
        {
            if (CheckboxDrawTrail.IsChecked == true)
            {
                DeviceManager.Instance.GetUWBPosYaW(1);
                m_ImgArrow.SetLableVisible(true);
                btnRedraw.IsEnabled = false;
                // Resets the first-point flag so that the first reading after a restart does not
                // link to the position from before the pause.
                isFirstPoint = true;
                btnStore.IsEnabled = true;
            }
            else
            {
                DeviceManager.Instance.GetUWBPosYaW(0);
                btnRedraw.IsEnabled = true;
                btnStore.IsEnabled = false;
            }
        }
        private void OnBtnSetUWBPos(object sender, RoutedEventArgs e)
        {
            // Non-integer input is dropped silently. Integers outside the Int16 range get a
            // message box, which keeps the Convert.ToInt16 calls below from throwing.
            if (!int.TryParse(txtXPos.Text, out _) || !int.TryParse(txtYPos.Text, out _) || !int.TryParse(txtZPos.Text, out _))
               return;
            if (Convert.ToInt32(txtXPos.Text) > 32767 || Convert.ToInt32(txtXPos.Text) < -32768)
            {
                MessageBox.Show("X坐标设置超出范围：[-32768，32768]");
                return;
            }
            if (Convert.ToInt32(txtYPos.Text) > 32767 || Convert.ToInt32(txtYPos.Text) < -32768)
            {
                MessageBox.Show("Y坐标设置超出范围：[-32768，32768]");
                return;
            }
            if (Convert.ToInt32(txtZPos.Text) > 32767 || Convert.ToInt32(txtZPos.Text) < -32768)
            {
                MessageBox.Show("Z坐标设置超出范围：[-32768，32768]");
                return;
            }
            // The anchor id is parsed from the combo's displayed text, so the items must be plain
            // numbers.
            PreSetBSTId = Convert.ToByte(comboPosID.Text);
            PresSetBSTX = Convert.ToInt16(txtXPos.Text);
            PresSetBSTY = Convert.ToInt16(txtYPos.Text);
            PresSetBSTZ = Convert.ToInt16(txtZPos.Text);
            DeviceManager.Instance.SetUWBAnchPos(PreSetBSTId, PresSetBSTX, PresSetBSTY, PresSetBSTZ);
        }
        private void OnBtnSetMapWH(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(txtRealLength.Text)|| String.IsNullOrEmpty(txtRealWidth.Text))
            {
                SetLableContent(0, IconInMappage, labInfo, "setPropertionFail");
                return;
            }
            // txtRealWidth supplies the height and txtRealLength supplies the width, matching how
            // Onloaded fills these boxes.
            m_realHeight = Convert.ToDouble(txtRealWidth.Text);
            m_realWidth = Convert.ToDouble(txtRealLength.Text);
            //save to config
            m_data.LocalCfgEntity.Realwidth = (int)m_realWidth;
            m_data.LocalCfgEntity.Realheight = (int)m_realHeight;
            m_data.LocalCfgEntity.Save();
            //set width height to map
            myCanvas.Width = m_realWidth;
            myCanvas.Height = m_realHeight;
            Canvas.SetLeft(SliderInGrid, (myCanvas.Width - SliderInGrid.Width) / 2);
            SetLableContent(1, IconInMappage, labInfo, "setProportionSuccess");
        }
        private void OnBtnSetUWBWorkMode(object sender, RoutedEventArgs e)
        {
            // The mode is the combo's selected index, and the id is parsed from the id combo's
            // text.
            DeviceManager.Instance.SetUWBWorkMode(Convert.ToByte(comboMode.SelectedIndex), Convert.ToByte(comboID.Text));
        }
        private void OnBtnCorrection(object sender, RoutedEventArgs e)
        {
            DeviceManager.Instance.SetImuCalib();
        }
        private void OnBtnGetUWBPos(object sender, RoutedEventArgs e)
        {
            DeviceManager.Instance.GetUWBAnchPos(Convert.ToByte(comboPosID.SelectedIndex));
        }
        private void OnBtnStore(object sender, RoutedEventArgs e)
        {
            if (!bStore)
            {
                OnBtnClear(null, null);
                string filename = DateTime.Now.ToString("yyy-MM-dd-HH-mm-ss") + ".csv";
                try
                {
                    // The file is created in the working directory and named after the current
                    // time.
                    m_csvFileStrem = File.Open(filename, FileMode.OpenOrCreate);
                    byte[] mybyte = Encoding.Default.GetBytes("基站坐标:\n");
                    m_csvFileStrem.Write(mybyte, 0, mybyte.Length);
                    for (int i = 0; i < ArryBSTPos.Length; i++)
                    {
                        string csvInfo = "";
                        if (ArryBSTPos[i] == null)
                        {
                            csvInfo = "\n";
                        }
                        else
                        {
                            csvInfo = string.Format("[{0},{1}]\n", ArryBSTPos[i].x, ArryBSTPos[i].y);
                        }

                        byte[] bstx = Encoding.Default.GetBytes(csvInfo);
                        m_csvFileStrem.Write(bstx, 0, bstx.Length);
                    }
                    mybyte = Encoding.Default.GetBytes("Time,X,Y,Yaw,Dist0,Dist1,Dist2,Dist3,Dist4,Dist5\n");
                    m_csvFileStrem.Write(mybyte, 0, mybyte.Length);
                    bStore = true;
                    btnStore.SetResourceReference(ContentProperty, "endRecording");
                }
                catch (Exception ex)
                {
                    bStore = false;
                    m_csvFileStrem?.Close();
                    m_csvFileStrem = null;
                    btnStore.SetResourceReference(ContentProperty, "startRecording");
                    Shell.WriteLine(Shell.ERROR, ex.StackTrace);
                }
            }
            else
            {
                bStore = false;
                m_csvFileStrem.Close();
                m_csvFileStrem = null;
                btnStore.SetResourceReference(ContentProperty, "startRecording");
            }
        }
        private void OnBtnReDraw(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog OFD = new System.Windows.Forms.OpenFileDialog();
            OFD.Filter = ("Image Files(*.csv)|*.csv");
            if (OFD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    OnBtnClear(null, null);
                    string[] lines = File.ReadAllLines(OFD.FileName);
                    // Data starts at index 8, after the header block written by OnBtnStore. Each
                    // pair of neighbouring rows becomes one segment, so 10 data rows give 9
                    // segments. Y is flipped into canvas space as in live drawing.
                    for (int j = 8; j < lines.Length - 1; j++)
                    {
                        string[] points1 = lines[j].Split(new char[] { ',' });
                        string[] points2 = lines[j + 1].Split(new char[] { ',' });
                        if (points1.Length >= 2 && points2.Length >= 2)
                        {
                            int p1X = Convert.ToInt32(points1[1]), p1Y = (int)m_realHeight - Convert.ToInt32(points1[2]);
                            int p2X = Convert.ToInt32(points2[1]), p2Y = (int)m_realHeight - Convert.ToInt32(points2[2]);
                            Line line = new Line();
                            line.Stroke = DefaultLineBrush;
                            line.StrokeThickness = 3;
                            line.X1 = p1X;
                            line.Y1 = p1Y;
                            line.X2 = p2X;
                            line.Y2 = p2Y;
                            // Segments are only queued here. OnReDrawTick adds them to the canvas
                            // one at a time.
                            m_listLine.Add(line);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Segments parsed before an exception stay queued and are still replayed.
                    Shell.WriteLine(Shell.ERROR, ex.Message + ex.StackTrace);
                }
            }
            else
            {
                return;
            }
            // During a replay the marker switches to the circle without yaw, since the segments
            // carry no heading.
            BDuringReDraw = true;
            CheckboxRotate.IsChecked = false;
            OnBtnRotate(null, null);
            m_ReDrawTimer.Start();
        }
        private void OnReDrawTick(object sender, EventArgs e)
        {
            // When every segment has been shown, the replay ends: the queue and index are reset,
            // the slider is hidden, and the arrow marker returns.
            if (m_curNum >= m_listLine.Count)
            {
                BDuringReDraw = false;
                SliderInGrid.Visibility = Visibility.Hidden;
                m_ReDrawTimer.Stop();
                m_curNum = 0;
                m_listLine.Clear();
                CheckboxRotate.IsChecked = true;
                OnBtnRotate(null, null);
            }
            else
            {
                myCanvas.Children.Add(m_listLine[m_curNum]);
                if (!bTrailShow)
                {
                    m_listLine[m_curNum].Visibility = Visibility.Hidden;
                }
                // The marker goes to the segment's end point, with Y converted back to device
                // space before Move, because the marker takes device coordinates.
                m_ImgArrow.Move((int)m_listLine[m_curNum].X2, (int)(m_realHeight - m_listLine[m_curNum].Y2), 0, 0);
                m_curNum++;
            }
        }
        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// Applies to all stored segments. Segments already flattened into a snapshot background
        /// are no longer in m_listLine and are not affected.
        /// </summary>
        private void OnBtnTrailSwitch(object sender, RoutedEventArgs e)
        {
            if (CheckboxTrail.IsChecked == true)
            {
                bTrailShow = true;
                foreach (Line item in m_listLine)
                {
                    item.Visibility = Visibility.Visible;
                }
            }
            else
            {
                bTrailShow = false;
                foreach (Line item in m_listLine)
                {
                    item.Visibility = Visibility.Hidden;
                }

            }
        }
        private void OnBtnLableSwitch(object sender, RoutedEventArgs e)
        {
            if (m_ImgArrow == null)
                return;
            // IsChecked is nullable, so an indeterminate state leaves the label unchanged.
            if (CheckboxLable.IsChecked == true)
            {
                m_ImgArrow.SetLableVisible(true);
            }
            else if (CheckboxLable.IsChecked == false)
            {
                m_ImgArrow.SetLableVisible(false);
            }

        }
        /// <summary>
        /// The colour chosen in these handlers applies only to segments created later. Existing
        /// lines keep their stroke.
        /// </summary>
        private void BtnSetLineBlackColor(object sender, MouseButtonEventArgs e)
        {
            DefaultLineBrush = Brushes.Black;
        }

        private void BtnSetLineWhiteColor(object sender, MouseButtonEventArgs e)
        {
            DefaultLineBrush = Brushes.White;
        }

        private void BtnSetLineGreenColor(object sender, MouseButtonEventArgs e)
        {
            DefaultLineBrush = Brushes.Green;
        }

        private void BtnSetLineRedColor(object sender, MouseButtonEventArgs e)
        {
            DefaultLineBrush = Brushes.Red;
        }
        /// <summary>
        /// Checked shows the arrow image with heading. Unchecked shows a smaller circle with yaw
        /// hidden. Replay uses the unchecked form.
        /// </summary>
        private void OnBtnRotate(object sender, RoutedEventArgs e)
        {
            if (CheckboxRotate.IsChecked== true)
            {
                m_ImgArrow.SetImageSource(new Uri("pack://application:,,,/images/marker-aircraft5.png", UriKind.RelativeOrAbsolute));
                m_ImgArrow.SetImageWH(MyImageArrowWidth, MyImageArrowHeight);
                m_ImgArrow.SetYawVisible(1);
            }
            else
            {
                m_ImgArrow.SetImageSource(new Uri("pack://application:,,,/images/hot-point-select.png", UriKind.RelativeOrAbsolute));
                m_ImgArrow.SetImageWH(MyImageCycWidth, MyImageCycHeight);
                m_ImgArrow.SetYawVisible(0);
            }
            
        }
        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated to an index into SliderIndex.
            int index = (int)((Slider)sender).Value;
            m_ReDrawTimer.Interval = TimeSpan.FromMilliseconds(SliderIndex[index]);
        }
        /// <summary>
        /// Children.Clear also removes the slider and every marker, so they are added back here.
        /// The background returns to the saved map brush, or to light gray when there is none,
        /// which also discards any snapshot background.
        /// </summary>
        private void OnBtnClear(object sender, RoutedEventArgs e)
        {
            myCanvas.Children.Clear();
            m_listLine.Clear();
            foreach (var item in ArryBSTImg)
            {
                if(item!=null)
                item.Add(myCanvas);
            }
            m_ImgArrow.Add(myCanvas);
            myCanvas.Children.Add(SliderInGrid);
            if (m_CanavsDefaultBkBrush != null)
            {
                myCanvas.Background = m_CanavsDefaultBkBrush;
            }
            else
            {
                myCanvas.Background = Brushes.LightGray;
            }
        }
        /// <summary>
        /// Accepts digits only. The value is checked as if the new text were appended at the end,
        /// so "6553" followed by "6" gives 65536 and is rejected.
        /// </summary>
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            if (!IsNumberic(e.Text))
            {
                e.Handled = true;
            }
            else if (Convert.ToInt32(txt.Text + e.Text) > 65535)
            {
                e.Handled = true;
            }
        }
        private void textBoxInt16_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            // A minus sign is allowed in an empty box, or at the caret start when the text does
            // not already begin with one.
            if (txt.Text.Length == 0 && e.Text == "-")
            {
                return;
            }
            if (txt.SelectionStart == 0 && txt.Text.Length > 0 && e.Text == "-" && txt.Text.ToString()[0] != '-')
            {
                return;
            }
            if (!IsNumberic(e.Text))
            {
                e.Handled = true;
            }
            else if (Convert.ToInt32(txt.Text + e.Text) > 32768 || Convert.ToInt32(txt.Text + e.Text) < -32768)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Space is blocked here because WPF's PreviewTextInput does not receive the space key, so
        /// the digit filter alone would let it through.
        /// </summary>
        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }
        /// <summary>
        /// Only pasted text made entirely of digits is accepted, so a pasted minus sign or non-text
        /// data is cancelled.
        /// </summary>
        private void textBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                if (!IsNumberic((string)e.DataObject.GetData(typeof(String))))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9. Null or empty
        /// input returns false.
        /// </summary>
        public static bool IsNumberic(string _string)
        {
            if (string.IsNullOrEmpty(_string))
                return false;

            return _string.All(char.IsDigit);
        }
        /// <summary>
        /// The speed slider appears on hover only while a replay is running.
        /// </summary>
        private void OnMouseEnterCanvas(object sender, MouseEventArgs e)
        {
            if (BDuringReDraw)
            {
                SliderInGrid.Visibility = Visibility.Visible;
            }
        }
        private void OnMouseLeaveCanvas(object sender, MouseEventArgs e)
        {
            if (BDuringReDraw)
            {
                SliderInGrid.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// The markers are taken off before rendering so they do not end up in the image, and then
        /// put back. OnBtnClear removes all trail lines, and the rendered image becomes the
        /// background, so the old trail stays visible as pixels.
        /// </summary>
        private void CanvasSnapshot()
        {
            for (int i = 0; i < ArryBSTImg.Length; i++)
            {
                if (ArryBSTImg[i] != null)
                    ArryBSTImg[i].Remove(myCanvas);
            }
            m_ImgArrow.Remove(myCanvas);
            RenderTargetBitmap snapshot = ControlToImage.ImageSave(myCanvas, "canvas.png");

            for (int i = 0; i < ArryBSTImg.Length; i++)
            {
                if (ArryBSTImg[i] != null)
                    ArryBSTImg[i].Add(myCanvas);
            }
            m_ImgArrow.Add(myCanvas);
            OnBtnClear(null, null);
            myCanvas.Background = new ImageBrush(snapshot);
        }
        /// <summary>
        /// Level 0 shows the error icon in red, level 1 the success icon in green, and any other
        /// level the alert icon. The label text is a resource key, so it follows resource changes.
        /// </summary>
        private void SetLableContent(int level,Image img,Label lb, string contents)
        {
            if (level == 0)
            {
                img.Source = ArryIcons[0];
                lb.Foreground = Brushes.Red;
                lb.SetResourceReference(ContentProperty, contents);
            }
            else if(level == 1)
            {
                img.Source = ArryIcons[1];
                lb.Foreground = new SolidColorBrush(Color.FromRgb(0x15, 0xC1, 0x4C));
                lb.SetResourceReference(ContentProperty, contents);
            }
            else
            {
                img.Source = ArryIcons[2];
                lb.Foreground = Brushes.YellowGreen;
                lb.SetResourceReference(ContentProperty, contents);
            }
        }
        /// <summary>
        /// Clears the saved map path and the cached brush, so later clears fall back to light gray.
        /// </summary>
        private void OnBtnClearMap(object sender, RoutedEventArgs e)
        {
            myCanvas.Background = Brushes.LightGray;
            m_data.LocalCfgEntity.Mappath = null;
            m_data.LocalCfgEntity.Save();
            m_CanavsDefaultBkBrush = null;
        }
        /// <summary>
        /// All status labels are hidden first. Success then shows the stable label. On failure,
        /// mask bits 0 to 3 are each tested, and every bit that is set shows its own label, so
        /// several can appear at once. Bits 2 and 3 are read from m_data, which gives the same low
        /// byte that update passes in.
        /// </summary>
        private void ShowErrsInTrail(bool bSuccess ,byte errcode)
        {
            LabErrStable.Visibility = Visibility.Collapsed;
            LabErrFailed.Visibility = Visibility.Collapsed;
            LabErrRisky.Visibility = Visibility.Collapsed;
            LabErrCalibratePos.Visibility = Visibility.Collapsed;
            LabErrSelfCheckFailed.Visibility = Visibility.Collapsed;
            if (bSuccess == true)
            {
                IconInTrail.Source = ArryIcons[1];
                LabErrStable.Visibility = Visibility.Visible;
            }   
            else
            {
                IconInTrail.Source = ArryIcons[0];
                if (Utility.BitFormOneByte(errcode, 0, 1) == 1)
                {
                    LabErrFailed.Visibility = Visibility.Visible;
                }
                if (Utility.BitFormOneByte(errcode, 1, 1) == 1)
                {
                    LabErrRisky.Visibility = Visibility.Visible;
                }
                if (Utility.BitFormOneByte((byte)m_data.modInfoErrMask, 2, 1) == 1)
                {
                    LabErrCalibratePos.Visibility = Visibility.Visible;
                }
                if (Utility.BitFormOneByte((byte)m_data.modInfoErrMask, 3, 1) == 1)
                {
                    LabErrSelfCheckFailed.Visibility = Visibility.Visible;
                }
            }

        }
    }
}
