/*
 * Answers each request with a serialized JsonBase, holding either the data JsonData.GetData reads
 * from the request or, on any exception, only its message.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;

/// <summary>
/// 扫描枪接口 Json.ashx：执行 cmd 指令，以 JsonBase 返回结果或错误信息
/// </summary>
public class Json : IHttpHandler
{
    public void ProcessRequest(HttpContext context)
    {
        JsonBase json = new JsonBase();
        try
        {
            json.ResponseData = JsonData.GetData(context.Request);
        }
        catch (Exception ex)
        {
            // Errors still come back as JSON, with ResponseData never assigned.
            json.ErrorMsg = ex.Message;
        }
        context.Response.ContentType = "application/json";
        context.Response.Write(new JavaScriptSerializer().Serialize(json));
    }

    public bool IsReusable
    {
        get
        {
            // ASP.NET makes a new handler instance for each request.
            return false;
        }
    }
}
