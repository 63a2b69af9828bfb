/*
 * Edits one module's RFID card through a WPF page in which thirteen controls are bound to a single
 * RFIDProperty object, and the selected card type decides which value fields are shown. BtnRead
 * sends a read request for RFIDModuleItem. RfidRead events are handled only while the page is
 * loaded, and OnRFIDReadEvent unpacks the card's header bits and payload bytes into the shared
 * property object. BtnSave first commits every binding and stops if a visible TextBox holds a
 * validation error. It then packs the properties into an 8-byte buffer whose layout mirrors what
 * OnRFIDReadEvent unpacks, and sends it as a write.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RaltaNia.RefereeSys_Pages
{
    /// <summary>
    /// RefereeSetPage.xaml 的交互逻辑
    /// </summary>
    public partial class RefereeSetPage : Page
    {
        /// <summary>
        /// Single binding source for every control on the page: OnRFIDReadEvent writes card data
        /// into it, and BtnSave reads the values it packs from it.
        /// </summary>
        private RFIDProperty m_RFIDProperties = new RFIDProperty();

        /// <summary>
        /// One binding per edited field, in a fixed index order that DynamicBindInit relies on when
        /// it attaches validation rules and targets. Index 0 is the card type, 1 the side, 2 the
        /// duration, 11 the function card and 12 the card ID.
        /// </summary>
        private Binding[] m_Bindings = new Binding[13];

        /// <summary>
        /// Must be assigned by the caller before BtnRead or BtnSave runs, because both dereference
        /// it and its Robot without a null check.
        /// </summary>
        public ModuleItem RFIDModuleItem;//要读写的模块

        /// <summary>
        /// 基本构造函数
        /// </summary>
        public RefereeSetPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since the named controls that DynamicBindInit binds
            // exist only after the XAML has been loaded.
            DynamicBindInit();
            ////设置默认下拉列表值
            comboBox_CardType.SelectedIndex = 7;
        }
        /// <summary>
        /// Removes the RfidRead subscription made in OnLoaded, so card data reaches OnRFIDReadEvent
        /// only while the page is loaded.
        /// </summary>
        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            MainThreadEventCenter.Instance.RemoveEvent(EventsCode.RfidRead);
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Registers OnRFIDReadEvent as this page's handler for RfidRead, which is the only
            // path by which read card data enters the page.
            MainThreadEventCenter.Instance.AddEvent(EventsCode.RfidRead, new Action<RFIDReadInfoEvent>(OnRFIDReadEvent));
            label_Official.Content = "2019官方写版本";

        }
        /// <summary>
        /// 动态绑定初始化
        /// </summary>
        private void DynamicBindInit()
        {
            // Every binding shares the same source and settings. NotifyOnValidationError is what
            // makes WPF raise Validation.ErrorEvent on the target, so ValidatiomError is called
            // only because of it. With the Default trigger, TextBox.Text pushes to the source on
            // LostFocus and ComboBox.SelectedIndex pushes on every change.
            m_Bindings[0] = new Binding("CardTypeProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            m_Bindings[1] = new Binding("WitchSideProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            m_Bindings[2] = new Binding("DuringTimeProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            m_Bindings[3] = new Binding("AddBloodSpeedProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            m_Bindings[4] = new Binding("AddBloodLevelProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            m_Bindings[5] = new Binding("AttackTimesProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            m_Bindings[6] = new Binding("DefendenceProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            m_Bindings[7] = new Binding("PowerLevelProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            m_Bindings[8] = new Binding("EnergyProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            m_Bindings[9] = new Binding("ShootSpeedLevelProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            m_Bindings[10] = new Binding("ShootFreqLevelProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            m_Bindings[11] = new Binding("FuncCardProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            m_Bindings[12] = new Binding("CardIDProperty")
            {
                Source = m_RFIDProperties,
                UpdateSourceTrigger = UpdateSourceTrigger.Default,
                NotifyOnValidationError = true
            };
            // Rules are added before any SetBinding call, because WPF refuses to modify a Binding
            // once it is in use. Only attack times, defence, shoot speed, shoot frequency and card
            // ID get a rule here.
            m_Bindings[5].ValidationRules.Add(new RangeValidationBFloat());
            m_Bindings[6].ValidationRules.Add(new RangeValidation0_100());
            m_Bindings[9].ValidationRules.Add(new RangeValidationUFloat());
            m_Bindings[10].ValidationRules.Add(new RangeValidationUFloat());
            // The card ID is packed into the top 4 bits of a 16-bit word in BtnSave, so only
            // values 0 to 15 survive that packing.
            m_Bindings[12].ValidationRules.Add(new RangeValidation0_15());


            //绑定特定检测函数
            textBox_DuringTime.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            // Handlers are attached to each validated TextBox, so ValidatiomError always receives
            // a TextBox as sender.
            textBox_AddBloodSpeed.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            textBox_BloodUpLevel.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            textBox_AttackTimes.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            textBox_DefendPercent.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            textBox_EnergyLevel.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            textBox_Energy.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            textBox_ShootSpeedLevel.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            textBox_FreqLevel.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            textBox_CardID.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));


            // The three combo boxes bind SelectedIndex, so an item's position in the list is the
            // numeric value stored in the property and written to the card. Their item order must
            // therefore match the numbering the code compares against. Note that
            // textBox_EnergyLevel is bound to PowerLevelProperty and textBox_Energy to
            // EnergyProperty.
            BindingOperations.SetBinding(comboBox_CardType, ComboBox.SelectedIndexProperty, m_Bindings[0]);
            BindingOperations.SetBinding(comboBox_WitchSide, ComboBox.SelectedIndexProperty, m_Bindings[1]);
            BindingOperations.SetBinding(textBox_DuringTime, TextBox.TextProperty, m_Bindings[2]);
            BindingOperations.SetBinding(textBox_AddBloodSpeed, TextBox.TextProperty, m_Bindings[3]);
            BindingOperations.SetBinding(textBox_BloodUpLevel, TextBox.TextProperty, m_Bindings[4]);
            BindingOperations.SetBinding(textBox_AttackTimes, TextBox.TextProperty, m_Bindings[5]);
            BindingOperations.SetBinding(textBox_DefendPercent, TextBox.TextProperty, m_Bindings[6]);
            BindingOperations.SetBinding(textBox_EnergyLevel, TextBox.TextProperty, m_Bindings[7]);
            BindingOperations.SetBinding(textBox_Energy, TextBox.TextProperty, m_Bindings[8]);
            BindingOperations.SetBinding(textBox_ShootSpeedLevel, TextBox.TextProperty, m_Bindings[9]);
            BindingOperations.SetBinding(textBox_FreqLevel, TextBox.TextProperty, m_Bindings[10]);
            BindingOperations.SetBinding(Combox_FuncCard, ComboBox.SelectedIndexProperty, m_Bindings[11]);
            BindingOperations.SetBinding(textBox_CardID, TextBox.TextProperty, m_Bindings[12]);
        }

        /// <summary>
        /// 检测状态发送错误时，显示ToolTip，显示最近的一条错误。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValidatiomError(object sender, RoutedEventArgs e)
        {
            // WPF raises Validation.ErrorEvent both when an error is added and when it is removed,
            // so the error count decides between showing the first error's text and clearing the
            // tooltip. The log line is written in both cases.
            TextBox textBox = sender as TextBox;
            Shell.WriteLine(eLOG_LEVEL.Error, "ERROR Valivation");
            if (Validation.GetErrors(textBox).Count > 0)
            {
                textBox.ToolTip = Validation.GetErrors(textBox)[0].ErrorContent.ToString();
            }
            else
            {
                textBox.ToolTip = null;
            }

        }

        /// <summary>
        /// 请求读取RFID模块
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRead(object sender, RoutedEventArgs e)
        {
            // Builds the target module and robot descriptors from RFIDModuleItem and sends only
            // the request. No reply is awaited here, and any data that comes back is applied by
            // OnRFIDReadEvent.
            module_property_t _target = new module_property_t();
            _target.type = this.RFIDModuleItem.ModuleType;
            _target.id = this.RFIDModuleItem.ModuleId;
            CRobot_property_t robot = new CRobot_property_t();
            robot.type = this.RFIDModuleItem.Robot.type;
            robot.id = this.RFIDModuleItem.Robot.id;
            // The device key name is derived from the module's type and ID. BtnSave uses the same
            // lookup, so reads and writes address the same device.
            String strKeyType = DeviceKeys.GetKeyTypeName(RFIDModuleItem.ModuleType, RFIDModuleItem.ModuleId);
            DeviceManager.Instance.RFID_Read_Req(strKeyType, _target, robot);

        }
        /// <summary>
        /// 请求写入RFID
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSave(object sender, RoutedEventArgs e)
        {
            // All thirteen binding expressions are fetched so the current control values can be
            // forced into m_RFIDProperties. Text typed without leaving the box would otherwise not
            // have reached the source yet, because of the LostFocus trigger.
            BindingExpression cardTypeBindingExpression = comboBox_CardType.GetBindingExpression(ComboBox.SelectedIndexProperty);
            BindingExpression witchSideBindingExpression = comboBox_WitchSide.GetBindingExpression(ComboBox.SelectedIndexProperty);
            BindingExpression funcCardBindingExpression = Combox_FuncCard.GetBindingExpression(ComboBox.SelectedIndexProperty);
            BindingExpression durringTimeBindingExpression = textBox_DuringTime.GetBindingExpression(TextBox.TextProperty);
            BindingExpression cardIDBindingExpression = textBox_CardID.GetBindingExpression(TextBox.TextProperty);
            BindingExpression addBloodBindingExpression = textBox_AddBloodSpeed.GetBindingExpression(TextBox.TextProperty);
            BindingExpression bloodUpBindingExpression = textBox_BloodUpLevel.GetBindingExpression(TextBox.TextProperty);
            BindingExpression attackNumBindingExpression = textBox_AttackTimes.GetBindingExpression(TextBox.TextProperty);
            BindingExpression defendBindingExpression = textBox_DefendPercent.GetBindingExpression(TextBox.TextProperty);
            BindingExpression energyBindingExpression = textBox_Energy.GetBindingExpression(TextBox.TextProperty);
            BindingExpression energyLevelBindingExpression = textBox_EnergyLevel.GetBindingExpression(TextBox.TextProperty);
            BindingExpression atk_frequeceBindingExpression = textBox_FreqLevel.GetBindingExpression(TextBox.TextProperty);
            BindingExpression spdLvBindingExpression = textBox_ShootSpeedLevel.GetBindingExpression(TextBox.TextProperty);
            // UpdateSource runs the attached validation rules. A value that fails leaves the
            // source property at its previous value and marks the TextBox with an error, which the
            // scan below then detects.
            cardTypeBindingExpression.UpdateSource();
            witchSideBindingExpression.UpdateSource();
            funcCardBindingExpression.UpdateSource();
            durringTimeBindingExpression.UpdateSource();
            cardIDBindingExpression.UpdateSource();
            addBloodBindingExpression.UpdateSource();
            bloodUpBindingExpression.UpdateSource();
            attackNumBindingExpression.UpdateSource();
            defendBindingExpression.UpdateSource();
            energyBindingExpression.UpdateSource();
            energyLevelBindingExpression.UpdateSource();
            atk_frequeceBindingExpression.UpdateSource();
            spdLvBindingExpression.UpdateSource();

            // Only direct children of BoxGrid whose exact type is TextBox are checked, and only
            // visible ones. Fields hidden by AllPropertyHide for other card types therefore cannot
            // block a save with a stale error. On the first error found, the method logs and
            // returns without writing.
            foreach (var item in BoxGrid.Children)
            {
                if (item.GetType() == typeof(TextBox))
                {
                    TextBox textBox = item as TextBox;
                    if (textBox.IsVisible == true)
                    {
                        if (Validation.GetErrors(textBox).Count > 0)
                        {
                            Shell.WriteLine(eLOG_LEVEL.Error, "TextBox input has err.");
                            return;
                        }
                    }

                }
            }
            module_property_t _target = new module_property_t();
            _target.type = this.RFIDModuleItem.ModuleType;
            _target.id = this.RFIDModuleItem.ModuleId;
            CRobot_property_t robot = new CRobot_property_t();
            robot.type = this.RFIDModuleItem.Robot.type;
            robot.id = this.RFIDModuleItem.Robot.id;
            // A new byte array starts as all zeros, so any byte that the chosen card type does not
            // fill is written as zero. Byte 7 is never set.
            byte[] res = new byte[8];
            // Byte 0 layout: card type in bits 0 to 4, a flag in bit 5 that is always set here,
            // and the side in bits 6 and 7. For example, type 3 and side 1 give 3 | 32 | 64 = 99.
            // This mirrors the bit ranges OnRFIDReadEvent extracts.
            res[0] = this.m_RFIDProperties.CardTypeProperty;
            //官方卡标志位
            res[0] |= (byte)(1 << 5);

            res[0] |= (byte)(this.m_RFIDProperties.WitchSideProperty << 6);

            // Bytes 1 and 2 hold a 16-bit word with the duration in its low 12 bits and the card
            // ID in its top 4 bits. For example, duration 30 and ID 2 give 30 | (2 << 12) = 8222.
            // Convert.ToUInt16 throws OverflowException if the combined int exceeds 65535, which
            // only happens when the ID is above 15.
            Array.Copy(Utility.StrcutToBytes(Convert.ToUInt16((this.m_RFIDProperties.DuringTimeProperty & 0x0fff) | (this.m_RFIDProperties.CardIDProperty << 12))), 0, res, 1, 2);
            // The payload starting at byte 3 depends on the card type. The switch cases line up
            // with the offsets OnRFIDReadEvent reads from its 5-byte property array.
            switch (this.m_RFIDProperties.CardTypeProperty)
            {
                case (int)(RFID_ChangeType_t.RFID_CHANGE_ADD_BLOOD):
                    // The add-blood type writes two 2-byte values: speed at bytes 3 and 4, level
                    // at bytes 5 and 6.
                    Array.Copy(Utility.StrcutToBytes(this.m_RFIDProperties.AddBloodSpeedProperty), 0, res, 3, 2);

                    Array.Copy(Utility.StrcutToBytes(this.m_RFIDProperties.AddBloodLevelProperty), 0, res, 5, 2);
                    break;

                case (int)(RFID_ChangeType_t.RFID_CHANGE_ATK_TIME):
                    // Attack times is a float stored in tenths in one byte, and the cast
                    // truncates. For example, 1.5 becomes 15, and 1.25 becomes 12.5, which
                    // truncates to 12.
                    res[3] = (byte)(this.m_RFIDProperties.AttackTimesProperty * 10);
                    break;

                case (int)(RFID_ChangeType_t.RFID_CHANGE_DEFENCE):
                    res[3] = this.m_RFIDProperties.DefendenceProperty;
                    break;

                case (int)(RFID_ChangeType_t.RFID_CHANGE_ENERGY):
                    res[3] = this.m_RFIDProperties.PowerLevelProperty;
                    res[4] = this.m_RFIDProperties.EnergyProperty;
                    break;

                case (int)(RFID_ChangeType_t.RFID_CHANGE_SHOOT_SPEED):
                    // Shoot speed is stored in tenths as a 2-byte value, so 2.5 becomes 25. The
                    // read side divides by 10 again.
                    Array.Copy(Utility.StrcutToBytes((ushort)(this.m_RFIDProperties.ShootSpeedLevelProperty * 10)), 0, res, 3, 2);
                    break;

                case (int)(RFID_ChangeType_t.RFID_CHANGE_FREQ):
                    Array.Copy(Utility.StrcutToBytes((ushort)(this.m_RFIDProperties.ShootFreqLevelProperty * 10)), 0, res, 3, 2);
                    break;

                case (int)(RFID_ChangeType_t.RFID_CHANGE_FUNC):
                    res[3] = this.m_RFIDProperties.FuncCardProperty;
                    break;

                // Card types without a case carry only the header bytes 0 to 2, with the payload
                // left zero.
                default:
                    break;
            }
            String strKeyType = DeviceKeys.GetKeyTypeName(RFIDModuleItem.ModuleType, RFIDModuleItem.ModuleId);
            DeviceManager.Instance.RFID_WRITE(strKeyType, _target, robot, res);
        }

        /// <summary>
        /// 取消，返回上一页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancle(object sender, RoutedEventArgs e)
        {
            // Leaves the page by posting a navigation event without writing anything, so unsaved
            // edits stay only in m_RFIDProperties.
            MainThreadEventCenter.Instance.PostEvent(new NavigatePageEvent(0, null));
        }

        /// <summary>
        /// 设定卡组下拉菜单动作，控制UI显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCardTypeSelected(object sender, SelectionChangedEventArgs e)
        {
            // The combo box index is used directly as the card type value passed to the visibility
            // switch.
            AllPropertyHide(comboBox_CardType.SelectedIndex);
        }

        /// <summary>
        /// 隐藏所有区块界面，方便显示区块
        /// </summary>
        public void AllPropertyHide(int cardType)
        {
            // Every optional field is hidden first, so exactly one group is shown afterwards.
            // Hidden, unlike Collapsed, keeps each control's layout space. It also makes IsVisible
            // false, which is what lets BtnSave skip these boxes.
            this.textBlock_AddBloodSpeed.Visibility = Visibility.Hidden;
            this.textBox_AddBloodSpeed.Visibility = Visibility.Hidden;
            this.textBlock_BloodUpLevel.Visibility = Visibility.Hidden;
            this.textBox_BloodUpLevel.Visibility = Visibility.Hidden;
            this.textBlock_AttackTimes.Visibility = Visibility.Hidden;
            this.textBox_AttackTimes.Visibility = Visibility.Hidden;
            this.textBlock_DefendPercent.Visibility = Visibility.Hidden;
            this.textBox_DefendPercent.Visibility = Visibility.Hidden;
            this.textBlock_EnergyLevel.Visibility = Visibility.Hidden;
            this.textBox_EnergyLevel.Visibility = Visibility.Hidden;
            this.textBlock_Energy.Visibility = Visibility.Hidden;
            this.textBox_Energy.Visibility = Visibility.Hidden;
            this.textBlock_ShootSpeedLevel.Visibility = Visibility.Hidden;
            this.textBox_ShootSpeedLevel.Visibility = Visibility.Hidden;
            this.textBlock_FreqLevel.Visibility = Visibility.Hidden;
            this.textBox_FreqLevel.Visibility = Visibility.Hidden;
            this.textBlock_FuncCard.Visibility = Visibility.Hidden;
            this.Combox_FuncCard.Visibility = Visibility.Hidden;

            switch (cardType)
            {
                case (int)(RFID_ChangeType_t.RFID_CHANGE_ADD_BLOOD):
                    this.textBlock_AddBloodSpeed.Visibility = Visibility.Visible;
                    this.textBox_AddBloodSpeed.Visibility = Visibility.Visible;
                    this.textBlock_BloodUpLevel.Visibility = Visibility.Visible;
                    this.textBox_BloodUpLevel.Visibility = Visibility.Visible;
                    break;

                case (int)(RFID_ChangeType_t.RFID_CHANGE_ATK_TIME):
                    this.textBlock_AttackTimes.Visibility = Visibility.Visible;
                    this.textBox_AttackTimes.Visibility = Visibility.Visible;
                    break;

                case (int)(RFID_ChangeType_t.RFID_CHANGE_DEFENCE):
                    this.textBlock_DefendPercent.Visibility = Visibility.Visible;
                    this.textBox_DefendPercent.Visibility = Visibility.Visible;
                    break;

                case (int)(RFID_ChangeType_t.RFID_CHANGE_ENERGY):
                    this.textBlock_EnergyLevel.Visibility = Visibility.Visible;
                    this.textBox_EnergyLevel.Visibility = Visibility.Visible;
                    this.textBlock_Energy.Visibility = Visibility.Visible;
                    this.textBox_Energy.Visibility = Visibility.Visible;
                    break;

                case (int)(RFID_ChangeType_t.RFID_CHANGE_SHOOT_SPEED):
                    this.textBlock_ShootSpeedLevel.Visibility = Visibility.Visible;
                    this.textBox_ShootSpeedLevel.Visibility = Visibility.Visible;
                    break;

                case (int)(RFID_ChangeType_t.RFID_CHANGE_FREQ):
                    this.textBlock_FreqLevel.Visibility = Visibility.Visible;
                    this.textBox_FreqLevel.Visibility = Visibility.Visible;
                    break;

                case (int)(RFID_ChangeType_t.RFID_CHANGE_FUNC):
                    this.textBlock_FuncCard.Visibility = Visibility.Visible;
                    this.Combox_FuncCard.Visibility = Visibility.Visible;
                    break;

                default:
                    // An index matching no card type leaves every optional field hidden and only
                    // logs.
                    Shell.WriteLine(eLOG_LEVEL.Error, "卡组下拉菜单选择溢出");
                    break;
            }
        }

        /// <summary>
        /// 响应RFIDReadInfoEvent，写入卡片属性
        /// </summary>
        private void OnRFIDReadEvent(RFIDReadInfoEvent ev)
        {
            RFID_data_t Info = ev.arryinfo;

            // A reply without a property array, or with one not exactly 5 bytes long, is ignored
            // entirely. In that case no field, not even the header, is updated.
            if (Info.property == null)
                return;
            if (Info.property.Length != 5)
                return;
            //更新属性
            byte Temp = Utility.BitFormOneByte(Info.cardtype, 0, 5);
            // The card type comes from the low five bits of the card byte, matching BtnSave's
            // layout. It is assigned before the switch below, so the payload is decoded according
            // to the card's own type rather than the page's previous selection. Each field here is
            // assigned only when its value differs.
            if (this.m_RFIDProperties.CardTypeProperty != Temp)
                this.m_RFIDProperties.CardTypeProperty = Temp;
            // Bit 5 is only logged as official or not official. It is not stored, and BtnSave
            // always sets it again when writing.
            byte officialFlag = Utility.BitFormOneByte(Info.cardtype, 5, 1);
            if (officialFlag == 0)
            {
                Shell.WriteLine(eLOG_LEVEL.Info, "========== 非官方卡=======");
            }
            else if (officialFlag == 1)
            {
                Shell.WriteLine(eLOG_LEVEL.Info, "========== 官方卡 ==========");
            }
            else
            {
                Shell.WriteLine(eLOG_LEVEL.Error, "官方位Error：{0}", officialFlag);
            }
            // Bits 6 and 7 hold the side, the same bits BtnSave shifts the side into.
            Temp = Utility.BitFormOneByte(Info.cardtype, 6, 2);
            if (this.m_RFIDProperties.WitchSideProperty != Temp)
                this.m_RFIDProperties.WitchSideProperty = Temp;
            // The 16-bit duration word is split back into the same fields BtnSave packed. For
            // example, 8222 yields duration 30 from the low 12 bits and ID 2 from the top 4 bits.
            ushort Temp16 = Utility.BitFromUInt16(Info.duritiontime, 0, 12);
            if (this.m_RFIDProperties.DuringTimeProperty != Temp16)
                this.m_RFIDProperties.DuringTimeProperty = Temp16;
            Temp16 = Utility.BitFromUInt16(Info.duritiontime, 12, 4);
            if (this.m_RFIDProperties.CardIDProperty != Temp16)
                this.m_RFIDProperties.CardIDProperty = Temp16;

            // The payload offsets here are the buffer offsets used in BtnSave minus 3. A card type
            // with no case leaves the payload fields at their previous values.
            switch (this.m_RFIDProperties.CardTypeProperty)
            {
                case (int)RFID_ChangeType_t.RFID_CHANGE_ADD_BLOOD:
                    // Two consecutive 2-byte values: speed at offset 0 and level at offset 2.
                    // BitConverter reads them in machine byte order.
                    ushort addBloodValue = BitConverter.ToUInt16(Info.property, 0);
                    if (this.m_RFIDProperties.AddBloodSpeedProperty != addBloodValue)
                        this.m_RFIDProperties.AddBloodSpeedProperty = addBloodValue;
                    addBloodValue = BitConverter.ToUInt16(Info.property, 2);
                    if (this.m_RFIDProperties.AddBloodLevelProperty != addBloodValue)
                        this.m_RFIDProperties.AddBloodLevelProperty = addBloodValue;
                    break;

                case (int)RFID_ChangeType_t.RFID_CHANGE_ATK_TIME:
                    // Compares in stored tenths so that a value that scales back to the same byte
                    // is not reassigned. For example, a raw 15 is assigned as 1.5.
                    int attackTimesValue = Info.property[0];
                    if ((int)(this.m_RFIDProperties.AttackTimesProperty * 10) != attackTimesValue)
                        this.m_RFIDProperties.AttackTimesProperty = (float)attackTimesValue / 10;
                    break;

                case (int)RFID_ChangeType_t.RFID_CHANGE_DEFENCE:
                    // A single byte at offset 0 holds the defence value, as written in BtnSave.
                    if (this.m_RFIDProperties.DefendenceProperty != Info.property[0])
                        this.m_RFIDProperties.DefendenceProperty = Info.property[0];
                    break;

                case (int)RFID_ChangeType_t.RFID_CHANGE_ENERGY:
                    // Two single bytes: the power level at offset 0 and the energy at offset 1.
                    if (this.m_RFIDProperties.PowerLevelProperty != Info.property[0])
                        this.m_RFIDProperties.PowerLevelProperty = Info.property[0];
                    if (this.m_RFIDProperties.EnergyProperty != Info.property[1])
                        this.m_RFIDProperties.EnergyProperty = Info.property[1];
                    break;

                case (int)RFID_ChangeType_t.RFID_CHANGE_SHOOT_SPEED:
                    // The stored tenths are compared as an int against the scaled property. On a
                    // mismatch the value is divided back, so 25 becomes 2.5.
                    ushort shootSpeedValue = BitConverter.ToUInt16(Info.property, 0);
                    if ((int)(this.m_RFIDProperties.ShootSpeedLevelProperty * 10) != shootSpeedValue)
                        this.m_RFIDProperties.ShootSpeedLevelProperty = shootSpeedValue / 10f;
                    break;

                case (int)RFID_ChangeType_t.RFID_CHANGE_FREQ:
                    // Same tenths encoding as shoot speed, which leaves 1 when the value read is
                    // 10.
                    ushort shootFreqValue = BitConverter.ToUInt16(Info.property, 0);
                    if ((int)(this.m_RFIDProperties.ShootFreqLevelProperty * 10) != shootFreqValue)
                        this.m_RFIDProperties.ShootFreqLevelProperty = shootFreqValue / 10f;
                    break;

                case (int)RFID_ChangeType_t.RFID_CHANGE_FUNC:
                    // The function card index sits in the first payload byte, and through the
                    // binding it selects the combo box item at that position.
                    if (this.m_RFIDProperties.FuncCardProperty != Info.property[0])
                        this.m_RFIDProperties.FuncCardProperty = Info.property[0];
                    break;
            }
            return;
        }
        public const bool m_bOfficial = true;                    //写入官方格式
    }
}
