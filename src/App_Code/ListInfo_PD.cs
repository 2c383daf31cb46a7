using System.Web;

/// <summary>
/// 单据信息
/// </summary>
public class ListInfo_PD
{
    public string BillCode;
    public string CreateDate;
    public string id;
}
