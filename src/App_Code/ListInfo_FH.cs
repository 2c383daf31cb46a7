/*
 * Same four-string shape as ListInfo_DB, with c_FHCode replacing c_DBCode.
 */
using System.Web;

/// <summary>
/// 单据信息
/// </summary>
public class ListInfo_FH
{
    public string BillCode;
    public string c_FHCode;
    public string CreateDate;
    public string id;
}
