/*
 * Runs a staged firmware update for a device on one serial port. OnLoaded checks the firmware
 * file, then starts esptool with a fixed flash sequence and a 500 ms timer. OnUpdate polls the
 * stages in order: the esptool run, a delayed country-code query through CCodeManager, the
 * TelloUpdater transfer, and a second CCodeManager run. The stages hand off through shared
 * singletons and the isReadCCode/waitReadCCode fields. Whichever check ends the sequence closes
 * the dialog with DialogResult true or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using RaltaNia.Tello.Visuals;

namespace RaltaNia.Tello
{
    /// <summary>
    /// TelloUpdating.xaml 的交互逻辑
    /// </summary>
    public partial class TelloUpdating : Window
    {
        private string portname;
        private Processer processer;
        private TelloUpdater updater;
        private DispatcherTimer timer;
        private LanguageManager language;
        private CCodeManager ccodeManager;
        private SNManager snManager;
        /// <summary>
        /// Set to false once the esptool and country-code stages are over and only the TelloUpdater
        /// state is being read.
        /// </summary>
        public bool IsProcessing = true;
		public bool isReadCCode=false;
		/// <summary>
		/// Seconds waited so far before the country-code query; OnUpdate adds 0.5 on each 500 ms
		/// tick.
		/// </summary>
		public float waitReadCCode=0;
        public TelloUpdating(string port)
        {
            InitializeComponent();
            portname = port;
            // Makes relative paths, such as the firmware path checked in OnLoaded, resolve against
            // MainApp.RootPath.
            Directory.SetCurrentDirectory(MainApp.RootPath);
        }


        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            DataManager dataMgr = DataManager.Instance;
            updater = TelloUpdater.Instance;
            language = LanguageManager.Instance;
            // Closes the shared updater before this dialog starts its own sequence; OnUpdate
            // starts it again later.
            TelloUpdater.Instance.Close();
            ccodeManager = CCodeManager.Instance;

            // An empty firmware path skips the check; only a set path that is missing aborts the
            // dialog with false.
            if (!string.IsNullOrEmpty(dataMgr.tello_wifi_firmware) && !File.Exists(dataMgr.tello_wifi_firmware))
            {
                MsgBox msg = new MsgBox("File Not Found");
                msg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msg.Owner = Window.GetWindow(this);
                msg.ShowDialog();

                DialogResult = false;
                Close();
                return;
            }

            timer = new DispatcherTimer();
            timer.Tick += OnUpdate;
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Start();

            // The commands run in this order: the whole flash is erased first, then each image is
            // written at its offset.
            List<string> cmdList = new List<string>();
            cmdList.Add(string.Format("--chip esp32 --port {0} erase_flash", portname));
            cmdList.Add(string.Format("--chip esp32 --port {0} write_flash -z 0xe000 boot_app0.bin", portname));
            cmdList.Add(string.Format("--chip esp32 --port {0} write_flash -z 0x1000 bootloader_dio_40m.bin", portname));
            cmdList.Add(string.Format("--chip esp32 --port {0} write_flash -z 0x8000  ra_upgrade.partitions.bin", portname));
            cmdList.Add(string.Format("--chip esp32 --port {0} write_flash -z 0x10000 ra_upgrade.bin", portname));

            string root = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "/Tool";
            processer = new Processer(root, "esptool.exe");
            processer.Start(cmdList.ToArray());

            labelBox.Text = Application.Current.FindResource("Tello_Query").ToString();
        }


        void OnUpdate(object sender, EventArgs e)
        {
            //国家码读取
            if(isReadCCode)
			{
				// At 0.5 per tick, four seconds means eight ticks after esptool finishes. The
				// query then starts with false, and the step is forced to Checking so the later
				// branches wait for it.
				waitReadCCode+=0.5f;
				if(waitReadCCode>=4)
				{
					isReadCCode=false;
					waitReadCCode=0;

					Shell.LogWarning("开始查询国家码");

					ccodeManager.Start(portname, false);
					ccodeManager.Step=CheckerStep.Checking;
				}
				
			}

			// This is checked on every tick, so an upgrade reported complete through DataManager
			// closes the dialog with true from any stage; the flag is reset so it is not seen
			// twice.
			if (DataManager.Instance.upgradeok)
            {
                DataManager.Instance.upgradeok = false;
                DialogResult = true;
                Close();
                return;
            }

            if (processer != null)
            {
                // On success the bar shows 100%, and the return skips the later stages; from the
                // next tick the country-code wait runs.
                if (processer.Step == ProcesserStep.Finish)
                {
                    processer.Kill();
                    processer = null;

                    UpdateProgressBar.Value = 100;
                    UpdateTextBlock.Text = "100%";
					
					isReadCCode=true;
					Shell.LogWarning("国家码标志位设为true");	
                    return;
                }
                else if (processer.Step == ProcesserStep.Failed)
                {
                    MsgBox msg = new MsgBox(Application.Current.FindResource("Referee_UpgradeFailed").ToString());
                    msg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    msg.Owner = Window.GetWindow(this);
                    msg.ShowDialog();

                    processer.Kill();
                    processer = null;

                    DialogResult = false;
                    Close();
                    return;
                }

                // While esptool runs, its progress drives the bar, and the text truncates it, e.g.
                // 37.8 shows as 37%.
                float value = processer.Progress;
                UpdateProgressBar.Value = value;
                UpdateTextBlock.Text = ((int)value).ToString() + "%";
                return;
            }

			// Once the first country-code query finishes, the checker is reset and stopped, and
			// the TelloUpdater transfer starts on the same port.
			if(ccodeManager.Step==CheckerStep.Finish && ccodeManager.firsttime == true)
			{

				ccodeManager.Step=CheckerStep.UnStart;
				ccodeManager.Stop();
				updater.Start(portname);
				Shell.LogError("11111111111111111111111111111111111111");	
				return;
			}			
			 // During the four-second wait no later stage is evaluated.
			 if(isReadCCode)
			{
				Shell.LogError("22222222222222222222222222222222222222222222");	
				return;
			}
			if(ccodeManager.Step==CheckerStep.Checking && ccodeManager.writecc == true)
			{
                UpdateProgressBar.Value = 100;
                UpdateTextBlock.Text = "100%";
				Shell.LogError("333333333333333333333333333333333333333333333333");	
				return;	
				
			}
			if(ccodeManager.Step==CheckerStep.Checking)
			{
				return;
			}
			else if(ccodeManager.Step==CheckerStep.Failed )
			{
				Shell.LogError("44444444444444444444444444444444444444444444444");	
				
				DialogResult=false;
				Close();
				return;
			}
			else  
			{
				// From here only the TelloUpdater state decides the outcome; when it finishes and
				// nosn is false, a second country-code run starts with true instead of closing.
				IsProcessing = false;
				if (updater.State == TelloUpdateState.Failed)
				{	
					DialogResult = false;
					Close();
					Shell.LogError("55555555555555555555555555555555555555555555");	
					return ;
				}
				else if (updater.State == TelloUpdateState.Finish)
				{
					if(updater.nosn==true)
					{
						DialogResult = true;
						Close();
						Shell.LogError("666666666666666666666666666666666666");	
						return ;
					}
					CCodeManager.Instance.Start(portname,true);
				}
			}
            if (updater.CurStep == TelloProtoDef.TelloReborn)
            {
                labelBox.Text = Application.Current.FindResource("Tello_TP1").ToString();
                UpdateProgressBar.Value = 100;
                UpdateTextBlock.Text = "100%";
            }
            else if (updater.CurStep == TelloProtoDef.CheckVersion)
            {
                if (updater.FirstCheckVersion)
                {
                }
            }
            else
            {
                labelBox.Text = Application.Current.FindResource("Tello_Updating").ToString();
                // For example, 3 of 12 files gives 25%; with FileIndex and FileCount both 0 the
                // division is NaN and 0% is shown.
                float value = (float)updater.FileIndex / (float)updater.FileCount * 100;
                UpdateProgressBar.Value = float.IsNaN(value) ? 0 : value;
                UpdateTextBlock.Text = float.IsNaN(value) ? "0%" : string.Format("{0}%", (int)value);
            }
        }

        private void OnBtnClose(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
            updater.Abort();
            Close();
        }


        private void OnClosed(object sender, EventArgs e)
        {
            // Kills a still-running esptool and stops the timer so no further ticks run after the
            // window has closed.
            if (processer != null)
                processer.Kill();
            if (timer != null)
                timer.Stop();

            processer = null;
            timer = null;
        }
		
		
    }
}
