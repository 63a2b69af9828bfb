/// <summary>
/// Named byte values for packet flags: sender, data direction, packet type, reply mode and
/// encryption type. Each flag is a 0/1 pair, except encryption, which has only zero.
/// </summary>
public class FlowId
{
    #region Flow ID
    /////////////////////////////////////////Flow ID////////////////////////////////////////////////
    //发送者标志
    public const byte APP = 0x00;
    public const byte Airplane = 0x01;
    //数据流向标志
    public const byte Read = 0x00;
    public const byte Write = 0x01;
    //包类型
    public const byte Req = 0x00;
    public const byte Ack = 0x01;
    //回复动作类型
    public const byte NoReport = 0x00;        //没接收到飞机包的响应不返回响应
    public const byte Answer = 0x01;          //对发送的请求要求返回响应(接收到飞机应答包:开启多问多答模式)
    //加密类型
    public const byte NoEncryptType = 0X00;
    #endregion
}
