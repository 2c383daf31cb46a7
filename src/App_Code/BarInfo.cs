using System.Web;

/// <summary>
/// 条码信息
/// </summary>
public class BarInfo
{
    public string IsOk;
    public string c_GoodsName;
}
