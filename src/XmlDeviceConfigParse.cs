using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// 模块固件信息
/// </summary>
public class ModuleInfo
{
    public string ModuleName;
    public string ModuleID;
    public string ModuleVersion;
    public string ModuleFirmwName;
}

/// <summary>
/// 产品配置表：产品信息与各模块固件
/// </summary>
public class ProductAndFirmwareInfo
{
    public string ProductID;
    public string ProductVersion;
    public string EnforceTime;
    public List<ModuleInfo> ListModules = new List<ModuleInfo>();
}

/// <summary>
/// 服务器配置表解析
/// &lt;product id="motor" version="1.0.0.0" enforce_time="..."&gt;&lt;module id="" name="" version="" firmware=""/&gt;&lt;/product&gt;
/// &lt;app version="1.0.0.33"/&gt;
/// update.xml: &lt;update state="latest"/&gt;
/// </summary>
public static class XmlDeviceConfigParse
{
    public static ProductAndFirmwareInfo XmlParseForBrirerelDeviceCfg(string xml)
    {
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement product = doc.DocumentElement;
            if (product == null || product.Name != "product")
                return null;
            ProductAndFirmwareInfo info = new ProductAndFirmwareInfo();
            info.ProductID = product.GetAttribute("id");
            info.ProductVersion = product.GetAttribute("version");
            info.EnforceTime = product.GetAttribute("enforce_time");
            foreach (XmlElement module in product.GetElementsByTagName("module"))
            {
                info.ListModules.Add(new ModuleInfo
                {
                    ModuleID = module.GetAttribute("id"),
                    ModuleName = module.GetAttribute("name"),
                    ModuleVersion = module.GetAttribute("version"),
                    ModuleFirmwName = module.GetAttribute("firmware"),
                });
            }
            return info;
        }
        catch (XmlException e)
        {
            Shell.WriteLine(Shell.ERROR, "配置表解析失败:" + e.Message);
            return null;
        }
    }

    public static string XmlParseAppConfig(string xml)
    {
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            string version = doc.DocumentElement?.GetAttribute("version");
            return string.IsNullOrEmpty(version) ? null : version;
        }
        catch (XmlException e)
        {
            Shell.WriteLine(Shell.ERROR, "app配置表解析失败:" + e.Message);
            return null;
        }
    }

    /// <summary>
    /// 本地 update.xml 记录的状态为 latest 时返回真
    /// </summary>
    public static bool XmlParseLoaclUpdate(string file)
    {
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement?.GetAttribute("state") == "latest";
        }
        catch (Exception e)
        {
            Shell.WriteLine(Shell.ERROR, "update.xml解析失败:" + e.Message);
            return false;
        }
    }
}
