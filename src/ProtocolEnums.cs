/// <summary>
/// Integer-backed codes for anchor positions, checker and processor step states, device and robot
/// types, and interface languages. AnchorPoint numbers a 3-by-3 grid row by row from the bottom, so
/// value = row * 3 + column; for example, RightCenter is 1 * 3 + 2 = 5. TelloControl casts the
/// current LanguageEnum straight to a combo box index, so those values must follow that list's item
/// order.
/// </summary>
public enum AnchorPoint : int
{
    LeftBottom = 0,
    CenterBottom = 1,
    RightBottom = 2,
    LeftCenter = 3,
    CenterCenter = 4,
    RightCenter = 5,
    LeftTop = 6,
    CenterTop = 7,
    RightTop = 8,
}

public enum CheckerStep : int
{
    UnStart = 0,
    Checking = 1,
    Finish = 2,
    Failed = 3,
    WriteCC = 4,
}

public enum Device_Type : int
{
    MODULE_TYPE_MAIN_CONTROLLER = 1,
    MODULE_TYPE_STRIKE_SENSOR = 2,
    MODULE_TYPE_SPEED_CHECKER = 3,
    MODULE_TYPE_RFID = 4,
    MODULE_TYPE_BLOOD_BAR = 5,
    MODULE_TYPE_CAMERA = 6,
    MODULE_TYPE_VIDEO_TRANSFER = 7,
    MODULE_TYPE_WIRELESS_LINK = 8,
    MODULE_TYPE_MOTOR_DRIVER = 9,
    MODULE_TYPE_ROBOT_CONTROL = 10,
    MODULE_TYPE_UWB = 14,
    MODULE_TYPE_POWERBORDER = 15,
    MODULE_TYPE_PC = 128,
    MODULE_TYPE_ALL = 255,
}

public enum LanguageEnum : int
{
    Chinese = 0,
    English = 1,
    zh_Hant = 2,
    DE = 3,
    ES = 4,
    Japanese = 5,
    KR = 6,
    FR = 7,
    IT = 8,
    NL = 9,
    PT = 10,
    RU = 11,
    AR = 12,
    ID = 13,
}

/// <summary>
/// Failed and Finish are in the reverse order of CheckerStep (2 and 3 here, 3 and 2 there), so raw
/// values can't be carried between the two enums.
/// </summary>
public enum ProcesserStep : int
{
    UnStart = 0,
    Running = 1,
    Failed = 2,
    Finish = 3,
}

public enum Robot_Type : int
{
    ROBOT_INVALID_TYPE = 0,
    ROBOT_TYPE_INFANTRY = 1,
    ROBOT_TYPE_HERO = 2,
    ROBOT_TYPE_SAPPER = 3,
    ROBOT_TYPE_GUARD = 4,
    ROBOT_TYPE_AIRPLANE = 5,
    ROBOT_TYPE_MAIN_BUFF = 32,
    ROBOT_TYPE_TELEPORT = 33,
    ROBOT_TYPE_AIRPORT = 34,
    ROBOT_TYPE_MAGAZINE = 35,
    ROBOT_TYPE_FN_BUFF = 36,
    ROBOT_TYPE_BRIDGE = 37,
    ROBOT_TYPE_MAIN_BUFF_MC = 38,
    ROBOT_TYPE_ISLAND = 39,
    ROBOT_TYPE_BASE = 128,
    ROBOT_TYPE_ALL = 255,
}
