/*
 * Builds SQL text from caller values, runs it through WebService_Sql, and turns the returned
 * DataSet or string into a result or an exception. Each string argument goes through SqlText
 * before it is placed inside a quoted literal. Login compares MD5 password hashes built by GetMD5.
 * The other methods each call one stored procedure and wrap any failure in a fixed Chinese
 * message.
 */
using System;
using System.Web;
using System.Security.Cryptography;
using System.Data;

/// <summary>
/// BizCommon 的摘要说明
/// </summary>
public class BizCommon
{
    public BizCommon()
    {
    }

    /// <summary>
    /// Doubles every single quote so a value can sit inside a '...' SQL literal, for example O'Neil
    /// becomes O''Neil; null stays null.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    #region 登录验证
    public static string GetMD5(string myString)
    {
        MD5 md5 = new MD5CryptoServiceProvider();
        // Hashes the UTF-16 (Unicode) bytes of the string, so the result differs from an MD5 of
        // the UTF-8 or ASCII bytes.
        byte[] fromData = System.Text.Encoding.Unicode.GetBytes(myString);
        byte[] targetData = md5.ComputeHash(fromData);
        string byte2String = null;
        for (int i = 0; i < targetData.Length; i++)
        {
            // Each byte is written as lowercase hex with no zero padding, so byte 0x0A adds "a"
            // and 0xFF adds "ff"; the hash string can be shorter than 32 characters.
            byte2String += targetData[i].ToString("x");
        }
        return byte2String;
    }
    /// <summary>
    /// 用户登录验证
    /// </summary>
    /// <returns></returns>
    public static DataTable UserLogin(string user, string pwd)
    {
        string resultstr = string.Empty;

        // The batch's first result set always holds one status value. Only "Y" adds a second set
        // with the user row and a third with B_SysRight.
        string strsql = @"
IF NOT EXISTS(SELECT * FROM B_SysUser WHERE c_Code = '{0}')
BEGIN
    SELECT '用户名不存在!'
END
ELSE IF NOT EXISTS(SELECT * FROM B_SysUser WHERE c_Code = '{0}' AND ISNULL(c_Pwd, '{2}') = '{1}')
BEGIN
    SELECT '用户名与密码不匹配!'
END
ELSE IF EXISTS(SELECT * FROM B_SysUser WHERE c_Code = '{0}' AND c_Status <> '正常')
BEGIN
    SELECT '此用户已停用!'
END
ELSE IF EXISTS(SELECT * FROM B_SysUser WHERE c_Code = '{0}' AND ISNULL(c_Pwd, '{2}') = '{1}')
BEGIN
    SELECT 'Y'
    SELECT * FROM B_SysUser WHERE c_Code = '{0}' AND ISNULL(c_Pwd, '{2}') = '{1}'
    SELECT * FROM B_SysRight
END
ELSE 
BEGIN
    SELECT '错误!'
END
";
        // {2} is the hash of the empty string, so through ISNULL a user whose c_Pwd is NULL
        // matches a login with an empty password.
        strsql = String.Format(strsql, SqlText(user), BizCommon.GetMD5(pwd), BizCommon.GetMD5(""));
        WebService_Sql WS_SQ = new WebService_Sql();
        DataSet ds = WS_SQ.getds(strsql);
        if (ds == null || ds.Tables.Count == 0)
        {
            return null;
        }
        // Any status other than "Y" is thrown as an exception whose message is the database text,
        // such as the user-not-found message.
        resultstr = ds.Tables[0].Rows[0][0].ToString();
        if (resultstr != "Y")
        {
            throw new Exception(resultstr);
        }
        DataTable dt = new DataTable("User");
        dt.Columns.Add("Code");
        dt.Columns.Add("编号");
        dt.Columns.Add("名称");
        dt.Columns.Add("部门编号");
        dt.Columns.Add("部门名称");
        DataRowCollection drc = dt.Rows;
        // The row fills five columns in order; Code and 编号 both take c_Code.
        drc.Add(ds.Tables[1].Rows[0]["c_Code"].ToString(), ds.Tables[1].Rows[0]["c_Code"].ToString(),
            ds.Tables[1].Rows[0]["c_Name"].ToString(), ds.Tables[1].Rows[0]["c_DepCode"].ToString(),
            ds.Tables[1].Rows[0]["c_DepName"].ToString());
        return dt;
    }
    #endregion

    #region 获取单据号
    /// <summary>
    /// 获取单据号
    /// </summary>
    /// <returns></returns>
    public static string Bill_No(string billtype)
    {
        try
        {
            string strsql = @"EXEC APP_Bill_No '{0}'";
            strsql = String.Format(strsql, SqlText(billtype));
            WebService_Sql WS_SQ = new WebService_Sql();
            return WS_SQ.getstring(strsql);
        }
        catch
        {
            // Any failure, including one from the web service, becomes this fixed message and the
            // original exception is dropped.
            throw new Exception("获取单据列表失败,请通知技术人员!");
        }
    }
    #endregion

    #region 获取条码信息
    /// <summary>
    /// 获取条码信息
    /// </summary>
    /// <returns></returns>
    public static DataTable APP_BarCode_Info(string code, string barcode)
    {
        try
        {
            string strsql = @"EXEC APP_BarCode_Info '{0}','{1}'";
            strsql = String.Format(strsql, SqlText(code), SqlText(barcode));
            WebService_Sql WS_SQ = new WebService_Sql();
            DataSet ds = WS_SQ.getds(strsql);
            // Only the first result set of the procedure is returned; a null DataSet ends up in
            // the catch below.
            return ds.Tables[0];
        }
        catch
        {
            throw new Exception("获取应条码信息失败,请通知技术人员!");
        }
    }
    public static DataTable APP_BarCode_Info_1(string code, string barcode)
    {
        try
        {
            string strsql = @"EXEC APP_BarCode_Info_1 '{0}','{1}'";
            strsql = String.Format(strsql, SqlText(code), SqlText(barcode));
            WebService_Sql WS_SQ = new WebService_Sql();
            DataSet ds = WS_SQ.getds(strsql);
            return ds.Tables[0];
        }
        catch
        {
            throw new Exception("获取应条码信息失败,请通知技术人员!");
        }
    }
    #endregion

    #region test

    #region 保存Test单据
    /// <summary>
    /// 保存Test单据
    /// </summary>
    /// <returns></returns>
    public static string Bill_Test_Save(decimal moneySQ, decimal moneyJK, string memo)
    {
        string txs_Code = "";

        if (txs_Code.Trim() == string.Empty)
        {
            throw new Exception("单据号获取失败，请重试!");
        }
        string strsql = @"EXEC [APP_Bill_Test_Save] '{0}','{1}',{2},{3},'{4}'";
        // The date is sent as yyyy-MM-dd. The two decimals are placed without quotes, so they
        // reach SQL as numeric literals.
        strsql = string.Format(strsql, txs_Code, DateTime.Now.ToString("yyyy-MM-dd"), moneySQ, moneyJK, SqlText(memo));
        string result = new WebService_Sql().getstring(strsql);
        // The procedure returns "Y" on success; any other text is thrown as the error message.
        if (result == "Y")
        {
            return txs_Code;
        }
        else
        {
            throw new Exception(result);
        }
    }
    #endregion

    #region 获取Test单据列表
    /// <summary>
    /// 获取Test单据列表
    /// </summary>
    /// <returns></returns>
    public static DataTable Bill_Test_List(string user, int page, string filter)
    {

        try
        {
            string strsql = @"EXEC [APP_Bill_Test_List] '{0}',{1},'{2}'";
            // page is placed without quotes as an integer, while user and filter are escaped
            // string literals.
            strsql = string.Format(strsql, SqlText(user), page, SqlText(filter));
            return new WebService_Sql().getds(strsql).Tables[0];
        }
        catch
        {
            throw new Exception("获取单据列表失败,请通知技术人员!");
        }
    }
    #endregion

    #region 作废Test单据
    /// <summary>
    /// 作废Test单据
    /// </summary>
    /// <returns></returns>
    public static string Bill_Test_Del(string user, string code)
    {
        try
        {
            string strsql = @"EXEC [APP_Bill_Test_Del] '{0}','{1}'";
            strsql = string.Format(strsql, SqlText(user), SqlText(code));
            // The procedure's text result is returned as-is, with no check for "Y".
            return new WebService_Sql().getstring(strsql);
        }
        catch
        {
            throw new Exception("作废单据列表失败,请通知技术人员!");
        }
    }
    #endregion

    #endregion
}
