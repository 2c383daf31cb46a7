using System.Web;

/// <summary>
/// 单据信息
/// </summary>
public class DataList
{
    public string code;
    public string cols;
    public string data;
}
