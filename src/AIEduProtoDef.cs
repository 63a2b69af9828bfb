/*
 * Maps AIEdu command ids to the struct types their payloads are marshalled into. Each public field
 * initializer calls DefType, which registers the pair as a side effect and returns the id, so the
 * fields double as named command constants. The static initializers fill the table before any
 * member is first used, and AIEduSerialPort.SearchPackage calls GetType to pick the type, getting
 * null for unknown ids.
 */
using System;
using System.Collections.Generic;
using AI.Edu.V1.Proto;

public static class AIEduProtoDef
{
    /// <summary>
    /// Created by the first DefType call; an initializer placed below the registrations would run
    /// after them and discard the table.
    /// </summary>
    private static Dictionary<ushort, Type> dic;

    public static Type GetType(UInt16 id)
    {
        if (dic.ContainsKey(id))
        {
            return dic[id];
        }
        return null;
    }

    private static ushort DefType(UInt16 id,Type type)
    {
        if(dic == null)
        {
            dic = new Dictionary<ushort, Type>();
        }
        try
        {
            // A repeated id replaces the earlier type, so the last registration wins.
            dic[id] = type;
        }
        catch (Exception e)
        {
            Shell.LogError(e.Message);
        }
        return id;
    }

    /// <summary>
    /// Requests and responses use neighbouring ids, e.g. 0x0304 and 0x0305.
    /// </summary>
    public static UInt16 ModelInfoReq = DefType(0x0304, typeof(aiedu_model_info_req)); //模型信息请求
    public static UInt16 ModelInfoRsp = DefType(0x0305, typeof(aiedu_model_info_rsp));  //模型信息回应
    public static UInt16 TransModelReq = DefType(0x0306, typeof(aiedu_trans_model_req)); //模型传输请求
    public static UInt16 TransModelRsp = DefType(0x0307, typeof(aiedu_trans_model_rsp));  //模型传输回应
    public static UInt16 TransModelFinshReq = DefType(0x0308, typeof(aiedu_trans_model_finsh_req)); //模型传输完成请求
    public static UInt16 TransModelFinshRsp = DefType(0x0309, typeof(aiedu_trans_model_finish_rsp));  //模型传输完成回应
    public static UInt16 FirmwareLoaderReq = DefType(0x0402, typeof(inloaderreq)); //模型固件请求
    public static UInt16 FirmwareLoaderRsp = DefType(0x0403, typeof(inloaderrsp));  //模型固件回应
    public static UInt16 TransFirmwareReq = DefType(0x0404, typeof(firmwaredatareq)); //传送固件请求
    public static UInt16 TransFirmwareRsp = DefType(0x0405, typeof(firmwaredatarsp));  //传送固件回应
    public static UInt16 TransFirmwareChunkReq = DefType(0x0406, typeof(firmwaredatachunkreq)); //传送固件数据请求
    public static UInt16 TransFirmwareChunkRsp = DefType(0x0407, typeof(firmwaredatachunkrsp));  //传送固件数据回应
    public static UInt16 TransFirmwareFinshReq = DefType(0x0408, typeof(aiedu_trans_firmware_finsh_req)); //传送固件完成请求
    public static UInt16 TransFirmwareFinshRsp = DefType(0x0409, typeof(aiedu_trans_firmware_finsh_rsp));  //传送固件完成回应
    public static UInt16 ImagePush = DefType(0x0201, typeof(aiedu_image_push));    //图片进度信息
}
