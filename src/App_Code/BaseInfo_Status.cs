/*
 * Plain status record; all three fields, IsOk included, are strings.
 */
using System.Web;

/// <summary>
/// 状态信息
/// </summary>
public class BaseInfo_Status
{
    public string IsOk;
    public string statuscode;
    public string statusname;
}
