/*
 * Four string fields for one barcode, all also found in BillInfo_PD.
 */
using System.Web;

/// <summary>
/// 单据信息
/// </summary>
public class ListInfo_WPD
{
    public string barcode;
    public string zcname;
    public string depname;
    public string cfdd;
}
