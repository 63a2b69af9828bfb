/// <summary>
/// RFID卡类型（卡片第一字节低5位），与 RefereeSetPage 卡类型下拉框的序号一致，0 为用户卡
/// </summary>
public enum RFID_ChangeType_t
{
    RFID_CHANGE_ADD_BLOOD = 1,      //加血卡
    RFID_CHANGE_ATK_TIME = 2,       //攻击卡
    RFID_CHANGE_DEFENCE = 3,        //防御卡
    RFID_CHANGE_ENERGY = 4,         //能量卡
    RFID_CHANGE_SHOOT_SPEED = 5,    //射速卡
    RFID_CHANGE_FREQ = 6,           //射频卡
    RFID_CHANGE_FUNC = 7,           //功能卡
}
