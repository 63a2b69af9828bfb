/// <summary>
/// Decoded packet: header in the format isV1 selects, with the payload struct in proto.
/// </summary>
public class TelloEvent
{
    public TelloEvent(bool _isv1 = false)
    {
        isV1 = _isv1;
    }
    public bool isV1;
    public tello_header header;
    public T_V1_HEADER headerv1;
    public object proto;
}

public class TelloEventV1
{
    public T_V1_HEADER header;
    public object proto;
}
