/*
 * Holds one bill's fields as public strings, each null until set.
 */
using System.Web;

/// <summary>
/// 单据信息
/// </summary>
public class ListInfo
{
    public string BillCode;
    public string c_JHDCode;
    public string CreateDate;
    public string id;
}
