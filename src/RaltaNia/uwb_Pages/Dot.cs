/// <summary>
/// 轨迹点（UWBSetParamPage 的点列表）
/// </summary>
public class Dot
{
}
