using System.Web;

/// <summary>
/// JsonBase 的摘要说明
/// </summary>
public class JsonBase
{
    public object ResponseData;
    public string ErrorMsg = "";
}
