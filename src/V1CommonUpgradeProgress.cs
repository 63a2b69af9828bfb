/*
 * Drives a firmware upgrade as a chain of requests and responses: PreUpgradeReq, then
 * StartUpgradeReq, then one FirmwareTransReq per packet, then FinishUpgradeReq with an MD5, then
 * ReBootModel. Each On…Rsp handler starts the next request only when the result is 0. On any other
 * result it logs an error and stops, leaving the upgrade to be started again. Frames are built by
 * V1Encoder.SendProtoReq and passed to the send delegates. The file data, size, packet count,
 * packet index and isEnc must be set before the chain starts.
 */
using System;
using System.IO;
using System.Security.Cryptography;


class V1CommonUpgradeProgress
{
    public const int PACKAGECHUNK = 256;

    /// <summary>
    /// 数据
    /// </summary>
    public Byte[] m_file_data = null;
    /// <summary>
    /// Size in bytes of each firmware packet; only the last packet may carry fewer.
    /// </summary>
    public Byte[] m_file_data_aienc = null;
    /// <summary>
    /// 数据大小
    /// </summary>
    public int m_filesize = 0;

    /// <summary>
    /// 数据当前下标(升级进度为 m_file_idx/m_file_final_idx
    /// </summary>
    public int m_file_idx = 0;

    /// <summary>
    /// 数据总分包数
    /// </summary>
    public int m_file_final_idx = 0;

    /// <summary>
    /// md5校验值
    /// </summary>
    public Byte[] m_file_md5 = null;
	
	/// <summary>
	/// 是否加密保存
	/// </summary>
	public Byte isEnc = 0;

    /// <summary>
    /// 发送数据委托
    /// </summary>
    private Action<byte[]> SendProto;
    /// <summary>
    /// The send and log delegates must be set through the setters before any request or handler
    /// runs, because they are invoked without a null check. Data packets go through the
    /// retransmitting sender and all other requests through SendProto.
    /// </summary>
    private Action<byte[]> SendProtoWithReTran;

    private Action<string> SetLog;


    public string status;
    
    public V1CommonUpgradeProgress()
    {
    }


    public void SetProtoSend(Action<byte[]> sendProto)
    {
        SendProto = sendProto;
    }
    public void SetProtoSendWithReTran(Action<byte[]> sendProto)
    {
        SendProtoWithReTran = sendProto;
    }

    

    public void SetStatusLog(Action<string> setLog)
    {
        SetLog = setLog;
    }

    /// <summary>
    /// 获取版本
    /// </summary>
    public void GetVesion()
    {
        //V1.5版本版本获取类型为1
        SendProto(V1Encoder.SendProtoReq(0, 1, null));
        Shell.Log("[V1 Req] 查询固件版本号");
    }

    /// <summary>
    /// 请求升级前准备
    /// </summary>
    public void PreUpgradeReq()
    {
        v1_upgrade_req req = new v1_upgrade_req();
		req.encrypt = isEnc;
        // Every request passes isEnc as its encrypt field, so the device is told the same mode at
        // each step.
        SendProto(V1Encoder.SendProtoReq(0, 7, req));
        Shell.Log("[V1 Req] 请求进入升级状态");
    }

    /// <summary>
    /// 启动升级
    /// </summary>
    public void StartUpgradeReq()
    {
        v1_firmware_data_req req = new v1_firmware_data_req();
		req.encrypt = isEnc;
        // The announced size is the length of m_file_data, not m_filesize; packet slicing relies
        // on the two agreeing.
        req.firmware_size = (uint)m_file_data.Length;
        SendProto(V1Encoder.SendProtoReq(0, 8, req));
        Shell.Log("[V1 Req] 请求开始升级");
    }

    /// <summary>
    /// 升级数据传输
    /// </summary>
    public void FirmwareTransReq()
    {
        v1_firmware_data_trans_req req = new v1_firmware_data_trans_req();
		req.encrypt = isEnc;
        // The index is advanced before the packet is built, so pack_idx is zero-based while
        // m_file_idx counts packets already sent. It reaches m_file_final_idx after the last one.
        m_file_idx++;
        req.pack_idx = (UInt16)(m_file_idx-1);
        if (m_file_idx < m_file_final_idx)
        {
            req.pack_size = (UInt16)PACKAGECHUNK;
            req.m_data = new byte[PACKAGECHUNK];
            Array.Copy(m_file_data, (m_file_idx- 1) * PACKAGECHUNK, req.m_data, 0, req.pack_size);
        }
        else //m_file_idx == m_file_final_idx
        {
            // Example: m_filesize 600 and m_file_final_idx 3 give two 256-byte packets, then 600 %
            // 256 = 88 bytes from offset 512. A size that is an exact multiple of 256 leaves a
            // remainder of 0, so a full chunk is sent instead.
            int restfilesize = (UInt16)(m_filesize % PACKAGECHUNK);
            if (restfilesize == 0)
            {
                restfilesize = PACKAGECHUNK;
            }
            req.pack_size = (UInt16)restfilesize;
            // The buffer is always a full chunk. Bytes past pack_size stay zero.
            req.m_data = new byte[PACKAGECHUNK];
            Array.Copy(m_file_data, (m_file_idx-1) * PACKAGECHUNK, req.m_data, 0, restfilesize);
        }

        SendProtoWithReTran(V1Encoder.SendProtoReq(0, 9, req));
        
        Shell.Log("[V1 Req]" + string.Format("发送固件的数据包，序列号为{0}/{1}", m_file_idx, m_file_final_idx));

        // For example, packet 1 of 3 shows 1/3 with progress 33.33%.
        status = string.Format("{0}/{1}  进度：{2:F2}%", m_file_idx, m_file_final_idx, m_file_idx*100.0f/m_file_final_idx);

        SetLog(status);

    }

    /// <summary>
    /// 传输完成
    /// </summary>
    public void FinishUpgradeReq()
    {
        v1_trans_finsh_req req = new v1_trans_finsh_req();
		req.encrypt = isEnc;
		
		// In encrypted mode the stored m_file_md5 is sent as given. Otherwise the MD5 is computed
		// over the raw m_file_data.
		if(isEnc == 1)
			req.md5 = m_file_md5;//设置MD5
		else
		{
			using MD5 md5 = MD5.Create();// 实例化一个md5对像
		    req.md5 = md5.ComputeHash(m_file_data);
		}
        
        var md5Str = "";
        foreach (var c in req.md5)
        {

            // Each byte becomes two lowercase hex digits, so a 16-byte digest logs as 32
            // characters.
            md5Str += c.ToString("x2");
        }
        Shell.Log(String.Format("[MD5] {0}", md5Str));
        SendProto(V1Encoder.SendProtoReq(0, 10, req));
        Shell.Log("[V1 Req] HUB模块升级完成");
    }

    public void ReBootModel()
    {
        v1_reboot_req req = new v1_reboot_req();
		req.encrypt = isEnc;
        SendProto(V1Encoder.SendProtoReq(0, 11, req));
        Shell.Log("[V1 Req] 发送重启指令");
    }

    /// <summary>
    /// 请版本号返回,可以根据现有版本号判断是否可以升级
    /// </summary>
    public void OnVersionRsp(v1_version_rsp rsp)
    {
    }

    /// <summary>
    /// 升级状态请求返回
    /// </summary>
    public void OnPreUpgradeRsp(v1_upgrade_rsp rsp)
    {
        Shell.Log("[V1 RSP] 请求进入升级状态结果{0}", rsp.result);
        if (rsp.result == 0)
        {
            StartUpgradeReq();
        }
        else
        {
            Shell.LogError("[V1 RSP]请求进入升级状态失败，请重新开始升级");
            status = "[V1 RSP]请求进入升级状态失败，请重新开始升级";
            SetLog(status);
        }
    }

    /// <summary>
    /// 开始发送消息返回
    /// </summary>
    public void OnStartUpgradeRsp(v1_firmware_data_rsp rsp)
    {
        Shell.Log("[V1 RSP] 请求开始升级态结果{0}", rsp.result);
        if (rsp.result == 0)
        {
            FirmwareTransReq();
            
        }
        else
        {
            Shell.LogError("[V1 RSP]请求开始升级失败，请重新开始升级");
            status = "[V1 RSP]请求开始升级失败，请重新开始升级";
            SetLog(status);
        }
    }

    /// <summary>
    /// 发送消息数据包返回
    /// </summary>
    public void OnDataTransRsp(v1_firmware_data_trans_rsp rsp)
    {
        Shell.Log("[V1 RSP] 固件数据包{0} 传输返回结果{1}", rsp.pack_idx, rsp.result);
        if (rsp.result == 0)
        {
            Shell.Log("模型数据段返回成功，数据包序号{0}",m_file_idx);
            // Continuing until the index equals the packet count makes this handler loop the
            // transfer. Each success sends the next packet, and the success after the last packet
            // sends the MD5 instead.
            if (m_file_idx != m_file_final_idx)
            {
                FirmwareTransReq();
            }
            else
            {
                FinishUpgradeReq();
            }
        }
        else
        {
            Shell.LogError("[V1 RSP]固件数据包传输失败，请重新开始升级");
            status = "[V1 RSP]固件数据包传输失败，请重新开始升级";
            SetLog(status);
        }
    }

    /// <summary>
    /// 发送消息数据包返回
    /// </summary>
    public void OnDataTransRspWithResTran(v1_firmware_data_trans_rsp rsp)
    {
        // Same flow as OnDataTransRsp, but the logged packet number is made one-based to match
        // m_file_idx.
        Shell.Log("[V1 RSP] 固件数据包{0} 传输返回结果{1}", rsp.pack_idx+1, rsp.result);
        if (rsp.result == 0)
        {
            Shell.Log("模型数据段返回成功，数据包序号{0}", m_file_idx);
            if (m_file_idx != m_file_final_idx)
            {
                FirmwareTransReq();
            }
            else
            {
                FinishUpgradeReq();
            }
        }
        else
        {
            Shell.LogError("[V1 RSP]固件数据包传输失败，请重新开始升级");
            status = "[V1 RSP]固件数据包传输失败，请重新开始升级";
            SetLog(status);
        }
    }

    /// <summary>
    /// md5上传完成返回
    /// </summary>
    public void OnFinishUpgradeRsp(v1_trans_finsh_rsp rsp)
    {
        Shell.Log("[V1 RSP] 请求结束升级结果{0}", rsp.result);
        if (rsp.result == 0)
        {
            Shell.LogSuc(" 恭喜！升级成功,正在重启中...");
            status = "恭喜！升级成功,设备会自动重启";
            SetLog(status);
            // Reboot is requested only after the device accepts the MD5.
            ReBootModel();
        }
        else
        {
            Shell.LogError("[V1 RSP]请求结束升级失败，请重新升级");
            status = "[V1 RSP]请求结束升级失败，请重新升级";
            SetLog(status);
        }
    }

   /// <summary>
   /// 设备重启返回
   /// </summary>
    public void OnRebootRsp(v1_reboot_rsp rsp)
    {

    }
    
}
