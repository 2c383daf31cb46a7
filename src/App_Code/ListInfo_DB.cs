/*
 * Bill list entry of four strings; CreateDate is text, not DateTime.
 */
using System.Web;

/// <summary>
/// 单据信息
/// </summary>
public class ListInfo_DB
{
    public string BillCode;
    public string c_DBCode;
    public string CreateDate;
    public string id;
}
