using System;
using System.Collections.Generic;
using System.IO;
using MotorUtility;
using PelsaNo.DataStruct;

/// <summary>
/// 设备产品信息
/// </summary>
public class ProductInfoEntity
{
    public string ProductID;
    public string ProductName;
    public string ProductVersion;
    public byte ProductType;
    public byte SubModuleID;
    public byte SubModuleType;
    public uint AppVersion;
    public uint LoadVersion;
    public byte[] CpuID = new byte[12];
}

/// <summary>
/// UWB 地图本地配置，保存为 key=value 文本
/// </summary>
public class LocalConfigEntity
{
    public const string FileName = "localconfig.txt";
    public string Mappath;
    public int Realwidth;
    public int Realheight;

    public void Load()
    {
        if (!File.Exists(FileName))
            return;
        foreach (string line in File.ReadAllLines(FileName))
        {
            int i = line.IndexOf('=');
            if (i < 0)
                continue;
            string key = line.Substring(0, i), value = line.Substring(i + 1);
            if (key == "Mappath")
                Mappath = value.Length > 0 ? value : null;
            else if (key == "Realwidth")
                int.TryParse(value, out Realwidth);
            else if (key == "Realheight")
                int.TryParse(value, out Realheight);
        }
    }

    public void Save()
    {
        File.WriteAllText(FileName, string.Format("Mappath={0}\nRealwidth={1}\nRealheight={2}\n", Mappath, Realwidth, Realheight));
    }
}

/// <summary>
/// TT 固件服务器信息
/// </summary>
public class TelloFirmwareInfo
{
    public string _2401version;
    public string _2402version;
    public string updateTime;
}

/// <summary>
/// GM6020 参数与数据交互
/// </summary>
public class GM6020Data
{
    public motor_gm6020_parameter_check_ack_t basicParams;
    public motor_gm6020_cl_check_ack_t clParams;
    public motor_gm6020_data_exchage_ack_t exchangeParams;
    public DateTime basicCheckTStamp;
    public DateTime exchangeTStamp;
    public int queMax = 300;
    public int m_curCurrentCrcVal;
    public int m_curSpeedCrcVal;
    public int m_curPosCrcVal;
}

/// <summary>
/// 数据中心，UI 与服务共享的设备状态
/// </summary>
public class DataManager
{
    static readonly DataManager instance = new DataManager();
    public static DataManager Instance { get { return instance; } }

    private DataManager()
    {
        //登录应答置登录状态，注销时 TelloControl 清除
        MainThreadEventCenter.Instance.AddEvent(EventsCode.LoginAck, new Action<LoginAckEvent>(e => Login = true));
    }

    public bool BTestFlag = false;

    //设备信息
    public ProductInfoEntity ProductInfo = new ProductInfoEntity();
    public DateTime CheckTime;
    public uint App_version;
    public uint Loader_version;
    public byte[] Cpu_id = new byte[12];
    public Dictionary<string, byte[]> DicDeviceIDs = new Dictionary<string, byte[]>();
    public robot_property_t Commom_Robot;

    //升级
    public int ProgressValue;
    public byte[] BytesFirmware;
    public ProductAndFirmwareInfo FirmwareConfigTable;
    public DateTime FirmwareConfigObjExistTime;

    //C620 基本参数
    public DateTime BasicCheckTime;
    public byte bsDeviceCode;
    public byte bsPwm_model;
    public ushort bsPwm_SpeedP;
    public ushort bsPwm_SpeedI;
    public ushort bsPwm_UserMaxSpeed;
    public byte bsBasicRecode;

    //C620 高级参数
    public DateTime AdvanceCheckTime;
    public byte adDeviceId;
    public ushort adVlimit;
    public ushort adElimit;
    public ushort adSlimit;

    //C620 数据交互
    public DateTime DataExchangeTime;
    public byte edDeviceid;
    public ushort edVoltage;
    public short edEcurrent;
    public short edSpeed;
    public byte edDtTemp;
    public byte edMotorTemp;
    public byte edRecode;
    public Queue<int> edQuepoints = new Queue<int>();

    //GM6020
    public GM6020Data m_GM6020Data = new GM6020Data();

    //UWB
    public byte UWBID;
    public byte UWBType;
    public DateTime modTime;
    public short modInfoX;
    public short modInfoY;
    public short modInfoZ;
    public short modInfoYaw;
    public short[] modInfoDist = new short[6];
    public ushort modInfoErrMask;
    public DateTime anchTime;
    public short anchId;
    public short anchX;
    public short anchY;
    public short anchZ;
    public DateTime SetAnchAckTime;
    public byte SetAnchAck;
    public DateTime SetCalibAckTime;
    public byte SetCalibAck;
    public DateTime SetWorkModeAckTime;
    public byte SetWorkModeAck;
    public LocalConfigEntity LocalCfgEntity = new LocalConfigEntity();

    //裁判系统
    public RefereeData refereeModulesData = new RefereeData();

    //TT/Tello
    public bool Login;
    public bool TT_Test;
    public bool upgradeok;
    public string tello_app_version;
    public string tello_wifi_firmware;
    public int tello_mainControl_firmware;
}
