using System.ComponentModel;
using System.Runtime.CompilerServices;

/// <summary>
/// RFID卡属性，RefereeSetPage 的各输入框、下拉框绑定到这里
/// </summary>
public class RFIDProperty : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private byte cardType, witchSide, defendence, powerLevel, energy, funcCard;
    private ushort duringTime, cardID, addBloodSpeed, addBloodLevel;
    private float attackTimes, shootSpeedLevel, shootFreqLevel;

    public byte CardTypeProperty { get { return cardType; } set { Set(ref cardType, value); } }               //卡类型
    public byte WitchSideProperty { get { return witchSide; } set { Set(ref witchSide, value); } }            //阵营
    public ushort DuringTimeProperty { get { return duringTime; } set { Set(ref duringTime, value); } }       //持续时间
    public ushort CardIDProperty { get { return cardID; } set { Set(ref cardID, value); } }                   //卡ID
    public ushort AddBloodSpeedProperty { get { return addBloodSpeed; } set { Set(ref addBloodSpeed, value); } } //回血速度
    public ushort AddBloodLevelProperty { get { return addBloodLevel; } set { Set(ref addBloodLevel, value); } } //回血上限
    public float AttackTimesProperty { get { return attackTimes; } set { Set(ref attackTimes, value); } }    //攻击倍数
    public byte DefendenceProperty { get { return defendence; } set { Set(ref defendence, value); } }        //防御百分比
    public byte PowerLevelProperty { get { return powerLevel; } set { Set(ref powerLevel, value); } }        //能量等级
    public byte EnergyProperty { get { return energy; } set { Set(ref energy, value); } }                    //能量
    public float ShootSpeedLevelProperty { get { return shootSpeedLevel; } set { Set(ref shootSpeedLevel, value); } } //射速等级
    public float ShootFreqLevelProperty { get { return shootFreqLevel; } set { Set(ref shootFreqLevel, value); } }   //射频等级
    public byte FuncCardProperty { get { return funcCard; } set { Set(ref funcCard, value); } }              //功能卡

    private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
    {
        field = value;
        if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
    }
}
