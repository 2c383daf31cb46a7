using System.Web;

/// <summary>
/// 部门信息
/// </summary>
public class BaseInfo_Dep
{
    public string IsOk;
    public string depcode;
    public string depname;
}
