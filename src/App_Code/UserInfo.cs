using System.Web;

/// <summary>
/// 用户信息
/// </summary>
public class UserInfo
{
    public string UserID;
    public string UserName;
}
