/*
 * Dispatches each incoming HTTP request, by its "cmd" parameter, to a handler that reads request
 * values through GetRequest, runs SQL or a stored procedure through WebService_Sql (or a BizCommon
 * helper), and maps the resulting rows into small result objects for the caller to serialize.
 * Handlers fall into a few families per bill type: barcode lookups, Save (build a header table and
 * a detail table and hand both to DataSave), List (a page of four bills still in status '新建' for
 * one creator), Open (header plus detail rows of one bill), and Incept (a procedure whose reply
 * must be "Y"). GetDataList and the returnJson helpers are the shared row-to-object mappers these
 * handlers end with. No state is kept between calls; every handler creates its own WebService_Sql
 * instance.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;

public class JsonData
{

    #region 获取Json数据

    /// <summary>
    /// Single entry point: the value of "cmd" selects exactly one handler, and whatever that
    /// handler returns, a list of result objects, is passed back unchanged as an object.
    /// </summary>
    public static object GetData(System.Web.HttpRequest req)
    {
        try
        {
            // A missing "cmd" comes back as an empty string from GetRequest, so it falls to the
            // default branch.
            string cmd = GetRequest(req, "cmd");
            // Matching is an exact, case-sensitive string comparison; "app_userlogin" would not
            // match any case.
            switch (cmd)
            {
                case "APP_UserLogin": return UserLogin(req);
                case "APP_Bill_No": return APP_Bill_No(req);
                case "APP_BarCode_Info_PD": return APP_BarCode_Info_PD(req);
                case "APP_BaseInfo_Dep": return APP_BaseInfo_Dep(req);
                case "APP_BaseInfo_Status": return APP_BaseInfo_Status(req);
                case "APP_PD_Save": return APP_PD_Save(req);
                case "APP_Bill_Open_PD": return APP_Bill_Open_PD(req);
                case "APP_WPD": return APP_WPD(req);
                case "APP_Bill_Open_FH": return APP_Bill_Open_FH(req);
                case "APP_Bill_Open": return APP_Bill_Open(req);
                case "APP_BarCode_Info": return APP_BarCode_Info(req);
                case "APP_BarCode_Info_1": return APP_BarCode_Info_1(req);
                case "APP_JHD_Save": return APP_JHD_Save(req);
                case "APP_JHD_List": return APP_JHD_List(req);
                case "APP_JHD_Incept": return APP_JHD_Incept(req);
                case "APP_FYD_Save": return APP_FYD_Save(req);
                case "APP_FYD_List": return APP_FYD_List(req);
                case "APP_FYD_Incept": return APP_FYD_Incept(req);
                case "APP_BarCode_Info_DB": return APP_BarCode_Info_DB(req);
                case "APP_DB_Save": return APP_DB_Save(req);
                case "APP_DB_List": return APP_DB_List(req);
                case "APP_DB_Incept": return APP_DB_Incept(req);
                case "APP_FH_Save": return APP_FH_Save(req);
                case "APP_FH_List": return APP_FH_List(req);
                case "APP_FH_Incept": return APP_FH_Incept(req);
                case "APP_PD_List": return APP_PD_List(req);
                case "APP_PD_Incept": return APP_PD_Incept(req);

                // Unknown or empty commands raise an exception whose message is the literal text
                // below, so the caller sees a failure rather than an empty result.
                default:
                    throw new Exception("未知指令");
            }

        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    #endregion

    #region 获取HTTP请求公共参数

    /// <summary>
    /// Looks the name up in the posted form first and only then in the query string, so a form
    /// value wins when both are present; a name found in neither yields "" rather than null.
    /// </summary>
    private static string GetRequest(System.Web.HttpRequest req, string name)
    {
        string val = "";
        if (req.Form[name] != null)
        {
            val = req.Form[name];
            // Each single quote is doubled, the way T-SQL writes a quote inside a '...' literal;
            // for example O'Neil becomes O''Neil, which is why every handler wraps these values in
            // quotes when formatting its SQL.
            val = val.Replace("'", "''");
        }
        else if (req.QueryString[name] != null)
        {
            val = req.QueryString[name];
            val = val.Replace("'", "''");
        }
        return val;
    }

    #endregion

    #region 通用方法

    /// <summary>
    /// Turns each row into one DataList whose cols holds the names of the columns that begin with
    /// "Y_" (prefix removed) and whose data holds the values of every column, all joined by ";;".
    /// Example: columns code, Y_Name, Y_Qty, Memo and a row A1, Pen, 3, x give cols "Name;;Qty" and
    /// data "Pen;;3;;A1;;x", with code "A1".
    /// </summary>
    private static List<DataList> GetDataList(DataTable dtData)
    {
        List<DataList> result = new List<DataList>();

        foreach (DataRow row in dtData.Rows)
        {
            string cols = "";
            string data = "";

            // First pass collects only "Y_" columns, so their names and values line up position by
            // position at the front of data.
            foreach (DataColumn col in dtData.Columns)
            {
                bool isMatch = false;
                // Names shorter than two characters cannot carry the prefix and are treated as
                // ordinary columns, which avoids Substring failing on them.
                if (col.ColumnName.Length >= 2)
                {
                    if (col.ColumnName.Substring(0, 2) == "Y_")
                    {
                        isMatch = true;
                    }
                }
                if (isMatch)
                {
                    // Substring(2, Length - 2) strips the "Y_" prefix; a column named exactly "Y_"
                    // contributes an empty name.
                    cols = cols + col.ColumnName.Substring(2, col.ColumnName.Length - 2) + ";;";
                    data = data + row[col].ToString() + ";;";
                }
            }
            if (cols != "")
            {
                // The trailing ";;" is cut from cols here, but data keeps its trailing separator
                // until the second pass has appended its values.
                cols = cols.Substring(0, cols.Length - 2);
            }

            // Second pass appends every non-prefixed column, including "code" itself, after the
            // "Y_" values, so the values in data outnumber the names in cols whenever such columns
            // exist.
            foreach (DataColumn col in dtData.Columns)
            {
                bool isMatch = false;
                if (col.ColumnName.Length >= 2)
                {
                    if (col.ColumnName.Substring(0, 2) == "Y_")
                    {
                        isMatch = true;
                    }
                }
                if (!isMatch)
                {
                    data = data + row[col].ToString() + ";;";
                }
            }
            if (data != "")
            {
                // Removes the last ";;" only once both passes are done; a table with no columns
                // leaves data as "".
                data = data.Substring(0, data.Length - 2);
            }

            DataList dataList = new DataList();
            // code is filled only when the result carries a column literally named "code";
            // otherwise it is the empty string, never null.
            if (dtData.Columns.IndexOf("code") >= 0)
            {
                dataList.code = row["code"].ToString();
            }
            else
            {
                dataList.code = "";
            }
            dataList.cols = cols;
            dataList.data = data;

            result.Add(dataList);
        }

        return result;
    }
    /// <summary>
    /// Wraps a single status string as a one-item list with empty cols and data, so save and
    /// confirm replies share the same shape as row-based replies.
    /// </summary>
    private static List<DataList> GetDataList(string code)
    {
        List<DataList> result = new List<DataList>();
        DataList dataList = new DataList();
        dataList.code = code;
        dataList.cols = "";
        dataList.data = "";
        result.Add(dataList);
        return result;
    }
    
    #endregion

    #region 返回报文


    /// <summary>
    /// 返回锭包或者单品信息
    /// </summary>
    /// <param name="dt"></param>
    /// <returns></returns>
    private static List<BarInfo> returnJson(DataTable dt)
    {
        // Reads only IsOk and c_GoodsName from each row; any other columns the lookup returns are
        // ignored, and a missing one of these two throws.
        List<BarInfo> List = new List<BarInfo>();
        BarInfo BarInfo;
        foreach (DataRow row in dt.Rows)
        {
            BarInfo = new BarInfo();
            BarInfo.IsOk = row["IsOk"].ToString();
            BarInfo.c_GoodsName = row["c_GoodsName"].ToString();

            List.Add(BarInfo);
        }
        return List;
    }

    /// <summary>
    /// 获得单据单号
    /// </summary>
    /// <param name="dt"></param>
    /// <returns></returns>
    private static List<ListInfo> returnJson_List(DataTable dt)
    {
        // Expects columns c_Code, CreateDate, c_JHDCode and ID; list queries for other bill types
        // alias their own code column to c_JHDCode so they can reuse this mapper.
        List<ListInfo> List = new List<ListInfo>();
        ListInfo ListInfo;
        foreach (DataRow row in dt.Rows)
        {
            ListInfo = new ListInfo();
            ListInfo.BillCode = row["c_Code"].ToString();
            ListInfo.CreateDate = row["CreateDate"].ToString();
            // The FYD list query supplies c_FYDCode under this name.
            ListInfo.c_JHDCode = row["c_JHDCode"].ToString();
            ListInfo.id = row["ID"].ToString();

            List.Add(ListInfo);
        }
        return List;
    }
    /// <summary>
    /// 获得调拨的单据单号
    /// </summary>
    /// <param name="dt"></param>
    /// <returns></returns>
    private static List<ListInfo_DB> returnJson_List_DB(DataTable dt)
    {
        // Same mapping as returnJson_List except that the third field comes from c_DBCode.
        List<ListInfo_DB> List = new List<ListInfo_DB>();
        ListInfo_DB ListInfo;
        foreach (DataRow row in dt.Rows)
        {
            ListInfo = new ListInfo_DB();
            ListInfo.BillCode = row["c_Code"].ToString();
            ListInfo.CreateDate = row["CreateDate"].ToString();
            ListInfo.c_DBCode = row["c_DBCode"].ToString();
            ListInfo.id = row["ID"].ToString();

            List.Add(ListInfo);
        }
        return List;
    }

    /// <summary>
    /// 获得返货的单据单号
    /// </summary>
    /// <param name="dt"></param>
    /// <returns></returns>
    private static List<ListInfo_FH> returnJson_List_FH(DataTable dt)
    {
        // Same mapping as returnJson_List except that the third field comes from c_FHCode.
        List<ListInfo_FH> List = new List<ListInfo_FH>();
        ListInfo_FH ListInfo;
        foreach (DataRow row in dt.Rows)
        {
            ListInfo = new ListInfo_FH();
            ListInfo.BillCode = row["c_Code"].ToString();
            ListInfo.CreateDate = row["CreateDate"].ToString();
            ListInfo.c_FHCode = row["c_FHCode"].ToString();
            ListInfo.id = row["ID"].ToString();

            List.Add(ListInfo);
        }
        return List;
    }

    /// <summary>
    /// 获得盘点的单据单号
    /// </summary>
    /// <param name="dt"></param>
    /// <returns></returns>
    private static List<ListInfo_PD> returnJson_List_PD(DataTable dt)
    {
        // Bill-list mapper without any secondary code column, matching the columns APP_PD_List
        // selects.
        List<ListInfo_PD> List = new List<ListInfo_PD>();
        ListInfo_PD ListInfo;
        foreach (DataRow row in dt.Rows)
        {
            ListInfo = new ListInfo_PD();
            ListInfo.BillCode = row["c_Code"].ToString();
            ListInfo.CreateDate = row["CreateDate"].ToString();
            ListInfo.id = row["ID"].ToString();

            List.Add(ListInfo);
        }
        return List;
    }

    /// <summary>
    /// 获得单据信息
    /// </summary>
    /// <param name="ds"></param>
    /// <returns></returns>
    private static List<BillInfo_D> returnJson_Bill(DataSet ds)
    {
        // Expects two result tables: Tables[0] is the bill header, read only from its first row,
        // and Tables[1] holds the detail lines, one output item per line. Header values are copied
        // onto every item.
        List<BillInfo_D> List = new List<BillInfo_D>();
        BillInfo_D BillInfo;
        foreach (DataRow row in ds.Tables[1].Rows)
        {
            BillInfo = new BillInfo_D();

            // The header column checks run in order and each later match overwrites code, so a
            // header with both c_Code and c_JXS (the "pd" query) ends up with c_JXS.
            if (ds.Tables[0].Columns.Contains("c_JHDCode"))
            {
                // Rows[0] is read only inside the detail loop, so a bill with detail lines but no
                // header row throws here, while one with no detail lines returns an empty list.
                BillInfo.code = ds.Tables[0].Rows[0]["c_JHDCode"].ToString();
            }
            if (ds.Tables[0].Columns.Contains("c_FHCode"))
            {
                BillInfo.code = ds.Tables[0].Rows[0]["c_FHCode"].ToString();
            }
            if (ds.Tables[0].Columns.Contains("c_DBCode"))
            {
                BillInfo.code = ds.Tables[0].Rows[0]["c_DBCode"].ToString();
            }
            if (ds.Tables[0].Columns.Contains("c_JXS"))
            {
                BillInfo.code = ds.Tables[0].Rows[0]["c_JXS"].ToString();
            }
            // Optional detail columns are checked on the table, so shapes without ID or c_BarCode
            // (the audited transfer query) leave those fields unset instead of throwing.
            if (ds.Tables[1].Columns.Contains("ID"))
            {
                BillInfo.id = row["ID"].ToString();
            }
            if (ds.Tables[1].Columns.Contains("c_BarCode"))
            {
                BillInfo.barcode = row["c_BarCode"].ToString();
            }
            // c_GoodsName is the one detail column every shape must have; all the Open queries
            // select it, either from the goods join or as the literal '包装'.
            BillInfo.goodsname = row["c_GoodsName"].ToString();
            // Qty1 and Qty2 exist only in the aggregated transfer result; line-level results leave
            // both unset.
            if (ds.Tables[1].Columns.Contains("Qty1"))
            {
                BillInfo.qty1 = row["Qty1"].ToString();
            }
            if (ds.Tables[1].Columns.Contains("Qty2"))
            {
                BillInfo.qty2 = row["Qty2"].ToString();
            }
            List.Add(BillInfo);
        }
        return List;
    }

    /// <summary>
    /// 获得单据信息
    /// </summary>
    /// <param name="ds"></param>
    /// <returns></returns>
    private static List<BillInfo_D> returnJson_BillDB(DataSet ds)
    {
        // Variant of returnJson_Bill for the aggregated transfer shape: it reads columns
        // unconditionally, so the header must have c_DBCode and the detail table qty1 and qty2, or
        // it throws.
        List<BillInfo_D> List = new List<BillInfo_D>();
        BillInfo_D BillInfo;
        foreach (DataRow row in ds.Tables[1].Rows)
        {
            BillInfo = new BillInfo_D();
            BillInfo.code = ds.Tables[0].Rows[0]["c_DBCode"].ToString();
            // There is no per-line ID in an aggregated result, so every item gets the fixed "0".
            BillInfo.id = "0";
            BillInfo.goodsname = row["c_GoodsName"].ToString();
            BillInfo.qty1 = row["qty1"].ToString();
            BillInfo.qty2 = row["qty2"].ToString();
            List.Add(BillInfo);
        }
        return List;
    }

    #endregion

    #region APP_接口

    /// <summary>
    /// 获得用户登录信息
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object UserLogin(System.Web.HttpRequest req)
    {
        string UserName = GetRequest(req, "UserName");
        string PassWord = GetRequest(req, "PassWord");

        // The login reply goes through GetDataList, so the columns BizCommon returns with a "Y_"
        // prefix become the field names the caller reads back.
        return GetDataList(BizCommon.UserLogin(UserName, PassWord));
    }

    /// <summary>
    /// 获得单据号
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_Bill_No(System.Web.HttpRequest req)
    {
        // The bill type is passed straight to the procedure as its only argument; an absent
        // parameter sends ''.
        string BillType = GetRequest(req, "billtype");
        try
        {
            // The value sits inside quotes in the EXEC text, relying on GetRequest having doubled
            // any quote it contains.
            string sql = "EXEC APP_Bill_No '{0}'";
            sql = String.Format(sql, BillType);
            WebService_Sql ws = new WebService_Sql();
            return GetDataList(ws.getstring(sql));
        }
        catch
        {
            // Any failure, from the connection or the procedure, is replaced by this fixed
            // message, so the original error text does not reach the caller.
            throw new Exception("获取单据列表失败,请通知技术人员!");
        }

    }
    /// <summary>
    /// 获得盘点扫描条码信息
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_BarCode_Info_PD(System.Web.HttpRequest req)
    {
        // Looks up one scanned barcode for asset counting; every column listed below must be
        // present in the procedure's first result table or the mapping throws.
        string barcode = GetRequest(req, "barcode");

                string sql = "EXEC APP_BarCode_Info_PD '{0}'";
                sql = String.Format(sql, barcode);
                WebService_Sql ws = new WebService_Sql();
                DataSet ds = ws.getds(sql);
                List<BarInfo_PD> List = new List<BarInfo_PD>();
                BarInfo_PD BarInfo;
                // One object per returned row; an unknown barcode returns whatever the procedure
                // yields, possibly an empty list or a row whose IsOk signals failure.
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    BarInfo = new BarInfo_PD();
                    BarInfo.IsOk = row["IsOk"].ToString();
                    BarInfo.barcode = row["barcode"].ToString();
                    BarInfo.kpcode = row["kpcode"].ToString();
                    BarInfo.zccode = row["zccode"].ToString();
                    BarInfo.zcname = row["zcname"].ToString();
                    BarInfo.statuscode = row["statuscode"].ToString();
                    BarInfo.statusname = row["statusname"].ToString();
                    BarInfo.depcode = row["depcode"].ToString();
                    BarInfo.depname = row["depname"].ToString();
                    BarInfo.cfdd = row["cfdd"].ToString();
                    // memo is always sent back blank here; it is filled only later by the user and
                    // saved through APP_PD_Save.
                    BarInfo.memo = "";

                    List.Add(BarInfo);
                }

                return List;
    }

    /// <summary>
    /// 获得部门信息
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_BaseInfo_Dep(System.Web.HttpRequest req)
    {
        // The code filter is passed to the procedure as-is; an empty filter sends ''.
        string code = GetRequest(req, "code");

        string sql = "EXEC APP_BaseInfo_Dep '{0}'";
        sql = String.Format(sql, code);
        WebService_Sql ws = new WebService_Sql();
        DataSet ds = ws.getds(sql);
        List<BaseInfo_Dep> List = new List<BaseInfo_Dep>();
        BaseInfo_Dep DepInfo;
        foreach (DataRow row in ds.Tables[0].Rows)
        {
            DepInfo = new BaseInfo_Dep();
            // IsOk is copied from each row, so the caller can tell a real list from a
            // procedure-reported failure row.
            DepInfo.IsOk = row["IsOk"].ToString();
            DepInfo.depcode = row["depcode"].ToString();
            DepInfo.depname = row["depname"].ToString();

            List.Add(DepInfo);
        }

        return List;
    }

    /// <summary>
    /// 获得状态信息
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_BaseInfo_Status(System.Web.HttpRequest req)
    {
        // Same pattern as the department lookup, but with status code and name columns.
        string code = GetRequest(req, "code");

        string sql = "EXEC APP_BaseInfo_Status '{0}'";
        sql = String.Format(sql, code);
        WebService_Sql ws = new WebService_Sql();
        DataSet ds = ws.getds(sql);
        List<BaseInfo_Status> List = new List<BaseInfo_Status>();
        BaseInfo_Status StatusInfo;
        foreach (DataRow row in ds.Tables[0].Rows)
        {
            StatusInfo = new BaseInfo_Status();
            StatusInfo.IsOk = row["IsOk"].ToString();
            StatusInfo.statuscode = row["statuscode"].ToString();
            StatusInfo.statusname = row["statusname"].ToString();

            List.Add(StatusInfo);
        }

        return List;
    }
    /// <summary>
    /// 盘点单主子表添加修改(暂存)
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_PD_Save(System.Web.HttpRequest req)
    {
        // code is the bill number and becomes both the header's c_Code and every detail row's
        // c_PCode, tying the two tables together.
        string code = GetRequest(req, "code"); // 单据号
        string id = GetRequest(req, "id"); //表头ID
        string user = GetRequest(req, "user");
        string info = GetRequest(req, "info");

        #region 单据保存
        // info is a '*'-separated list of detail lines; for example "*0,BC1,...*0,BC2,...*" splits
        // into "", "0,BC1,...", "0,BC2,...", "" and only the two non-empty pieces become rows.
        string[] billinfo = info.Split('*');

        WebService_Sql ws;

        //创建新的dataset
        DataSet ds = new DataSet();

        //表头
        DataTable dt = new DataTable();
        //添加列
        dt.Columns.Add("ID", typeof(int));
        dt.Columns.Add("c_Code", typeof(string));
        dt.Columns.Add("c_CreateMan", typeof(string));
        //添加行

        DataRow dr = dt.NewRow();
        // The header ID column is typed int, so the string from the request is converted when
        // assigned and must be numeric.
        dr["ID"] = id;
        dr["c_Code"] = code;
        dr["c_CreateMan"] = user;
        dt.Rows.Add(dr);

        //表身
        ds.Tables.Add(dt);
        DataTable newdt = new DataTable();
        newdt.Columns.Add("ID", typeof(int));
        newdt.Columns.Add("c_PCode", typeof(string));

        newdt.Columns.Add("c_barcode", typeof(string));
        newdt.Columns.Add("c_zccode", typeof(string));
        newdt.Columns.Add("c_zcname", typeof(string));
        newdt.Columns.Add("c_kpcode", typeof(string));
        newdt.Columns.Add("c_depcode", typeof(string));
        newdt.Columns.Add("c_depname", typeof(string));
        newdt.Columns.Add("c_statuscode", typeof(string));
        newdt.Columns.Add("c_statusname", typeof(string));
        newdt.Columns.Add("c_cfdd", typeof(string));
        newdt.Columns.Add("c_memo", typeof(string));

        // Empty segments from leading, trailing or doubled '*' are skipped; the Replace call
        // cannot find any '*' left after Split, so the test is really on emptiness.
        foreach (string ss in billinfo)
        {
            if (ss.Replace("*", "").Length != 0)
            {
                DataRow newdr = newdt.NewRow();

                // Each line must carry eleven comma-separated fields in this fixed order: ID,
                // barcode, asset code, asset name, card code, department code and name, status
                // code and name, location, memo. Fewer fields throw IndexOutOfRangeException, and
                // a comma inside a field shifts every later one.
                string[] infoSplit = ss.Replace("*", "").Split(',');

                newdr["ID"] = infoSplit[0];
                newdr["c_PCode"] = code; // 单据号;
                newdr["c_barcode"] = infoSplit[1];
                newdr["c_zccode"] = infoSplit[2];
                newdr["c_zcname"] = infoSplit[3];
                newdr["c_kpcode"] = infoSplit[4];
                newdr["c_depcode"] = infoSplit[5];
                newdr["c_depname"] = infoSplit[6];
                newdr["c_statuscode"] = infoSplit[7];
                newdr["c_statusname"] = infoSplit[8];
                newdr["c_cfdd"] = infoSplit[9];
                newdr["c_memo"] = infoSplit[10];

                newdt.Rows.Add(newdr);
            }
        }

        ds.Tables.Add(newdt);

        // Names are assigned by position after both tables are added, so the header must be added
        // first and the detail second for the names to land on the right tables.
        ds.Tables[0].TableName = "T_PD_Main";
        ds.Tables[1].TableName = "T_PD_Detail";

        #endregion
        string res = "";
        ws = new WebService_Sql();
        // DataSave reports success through its return value and, on failure, leaves its message in
        // res through the ref parameter.
        bool ret = ws.DataSave(ds, ref res);
        // Success is normalised to "Y", so the caller sees code "Y" on success and DataSave's own
        // text otherwise, both wrapped by GetDataList.
        if (ret) { res = "Y"; }

        return GetDataList(res);
    }

    /// <summary>
    /// 盘点单确认
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_PD_Incept(System.Web.HttpRequest req)
    {
        // Confirms one inventory bill; both values go straight into the procedure call.
        string code = GetRequest(req, "code"); // 单据号
        string user = GetRequest(req, "user"); // 用户ID

        // The two quoted placeholders take the bill number and the user, in that order.
        string sql = "EXEC APP_PD_Incept '{0}','{1}'";
        sql = String.Format(sql, code, user);
        WebService_Sql ws = new WebService_Sql();
        string res = ws.getstring(sql);

        // The procedure's reply must be exactly "Y"; any other text, including an empty reply, is
        // thrown as the exception message so it reaches the caller through GetData.
        if (res != "Y")
        {
            throw new Exception(res);
        }

        return GetDataList(res);
    }
    /// <summary>
    /// 盘点单读取
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_PD_List(System.Web.HttpRequest req)
    {
        // Lists the given creator's bills still in status '新建', newest first, four per page.
        string user = GetRequest(req, "UserCode");
        string page = GetRequest(req, "Page");
        int pageNo;
        // TryParse leaves pageNo at 0 for a missing or non-numeric page, and that page selects
        // nothing: RowNo > -4 AND RowNo <= 0 matches no row, since ROW_NUMBER starts at 1.
        int.TryParse(page, out pageNo);

        // Paging is done by ROW_NUMBER over CreateDate descending; page 2, for instance, keeps
        // rows with RowNo > 4 and RowNo <= 8, that is the fifth to eighth newest.
        string sql = @"
SELECT *
FROM
(
	SELECT 
	ROW_NUMBER() OVER(ORDER BY CreateDate DESC) AS RowNo
    ,ID
	,c_Code
	,CreateDate
	FROM T_PD_Main
    WHERE BillStatus = '新建'
        AND c_CreateMan = '{0}'
) AS A
WHERE RowNo>({1}-1)*4 AND RowNo <= {1} * 4
";
         // pageNo is an int, so it is formatted unquoted into both {1} slots, while the user value
         // is quoted.
         sql = String.Format(sql, user, pageNo);
        WebService_Sql ws = new WebService_Sql();
        DataTable dt = ws.getds(sql).Tables[0];

        return returnJson_List_PD(dt);
    }

    /// <summary>
    /// 获得盘点单据信息
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_Bill_Open_PD(System.Web.HttpRequest req)
    {
        // Opens one asset-inventory bill from T_PD_Main/T_PD_Detail; these are separate tables
        // from the T_APP_PD_* ones that APP_Bill_Open reads for billtype "pd".
        string billno = GetRequest(req, "billno");
        string billtype = GetRequest(req, "billtype");

        string sql = "";
        // Only billtype "pd" sets a query; any other value leaves sql as "" and nothing is
        // selected.
        if (billtype == "pd")
        {
            sql = @"
 
SELECT c_Code FROM T_PD_Main WHERE c_Code = '{0}'
SELECT *
FROM T_PD_Detail AS A WITH(NOLOCK)
WHERE A.c_PCode = '{0}'
";
        }
        // The same bill number fills every {0}; the batch returns two result sets, the header
        // first and the detail lines second.
        sql = String.Format(sql, billno);
        WebService_Sql ws = new WebService_Sql();
        DataSet ds = ws.getds(sql);
        List<BillInfo_PD> List = new List<BillInfo_PD>();
        BillInfo_PD BillInfo;
        // One object per detail line of the second result set.
        foreach (DataRow row in ds.Tables[1].Rows)
        {
            BillInfo = new BillInfo_PD();
            // The bill code comes from the header's first row; a bill with detail lines but no
            // header row throws here.
            BillInfo.code = ds.Tables[0].Rows[0]["c_Code"].ToString();
            BillInfo.id = row["ID"].ToString();
            BillInfo.barcode = row["c_barcode"].ToString();
            BillInfo.zccode = row["c_zccode"].ToString();
            BillInfo.zcname = row["c_zcname"].ToString();
            BillInfo.kpcode = row["c_kpcode"].ToString();
            BillInfo.depcode = row["c_depcode"].ToString();
            BillInfo.depname = row["c_depname"].ToString();
            BillInfo.statuscode = row["c_statuscode"].ToString();
            BillInfo.statusname = row["c_statusname"].ToString();
            BillInfo.cfdd = row["c_cfdd"].ToString();
            BillInfo.memo = row["c_memo"].ToString();

            List.Add(BillInfo);
        }

        return List;
    }


    #region 【未盘点资产】
    /// <summary>
    /// Pages through assets that no inventory bill has counted yet, filtered by department, four
    /// per page, sorted by asset name.
    /// </summary>
    private static object APP_WPD(System.Web.HttpRequest req)
    {
        string user = GetRequest(req, "UserCode");
        string page = GetRequest(req, "Page");
        // Filter is matched as a substring of either the department number or the department
        // names, so an empty filter matches every row with non-null values there.
        string filter = GetRequest(req, "Filter");
        int pageNo;
        int.TryParse(page, out pageNo);

        // An asset counts as already inventoried if any detail line in any inventory bill,
        // whatever its status, carries its asset number in c_zccode; barcode is rebuilt as asset
        // number, '-', card number.
        string sql = @"
SELECT *
FROM
(
		SELECT 
ROW_NUMBER() OVER(ORDER BY sAssetName ASC) AS RowNo
,sAssetNum+'-'+sCardNum AS barcode
,sAssetName AS zcname
,sDeptNames AS depname
,sSite AS cfdd
FROM V_UF_fa_cards AS A
WHERE (A.sDeptNum LIKE '%{0}%'
OR A.sDeptNames LIKE '%{0}%')
AND NOT EXISTS(SELECT * FROM T_PD_Main AS C INNER JOIN T_PD_Detail AS D ON C.c_Code = D.c_PCode WHERE D.c_zccode = A.sAssetNum)
) AS A
WHERE RowNo>({1}-1)*4 AND RowNo <= {1} * 4
";
        // Paging works as in the bill lists: page n returns rows 4n-3 to 4n, and a missing or
        // non-numeric page returns nothing.
        sql = String.Format(sql, filter, pageNo);
        WebService_Sql ws = new WebService_Sql();
        DataTable dt = ws.getds(sql).Tables[0];

        List<ListInfo_WPD> List = new List<ListInfo_WPD>();
        ListInfo_WPD ListInfo;
        foreach (DataRow row in dt.Rows)
        {
            ListInfo = new ListInfo_WPD();
            ListInfo.barcode = row["barcode"].ToString();
            ListInfo.zcname = row["zcname"].ToString();
            ListInfo.depname = row["depname"].ToString();
            ListInfo.cfdd = row["cfdd"].ToString();

            List.Add(ListInfo);
        }
        return List;
    }
    #endregion



    /// <summary>
    /// 获得单据信息
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_Bill_Open(System.Web.HttpRequest req)
    {
        // Opens one scanned bill of type jhd, fyd, pd or db and returns its header code with its
        // lines through returnJson_Bill; any other billtype leaves sql empty.
        string billno = GetRequest(req, "billno");
        string billtype = GetRequest(req, "billtype");

        string sql = "";
        if (billtype == "jhd")
        {
            // Detail barcodes are resolved twice: goods barcodes through the two goods tables on
            // the linked server, and package barcodes through the package table, skipping packages
            // in status '作废'. A barcode that matches neither join is left out of the result
            // entirely.
            sql = @"
SELECT c_JHDCode FROM T_APP_JHD_Main WITH(NOLOCK) WHERE c_Code = '{0}'
SELECT A.ID
		    ,A.c_BarCode
		    ,C.c_GoodsName
FROM T_APP_JHD_Detail AS A WITH(NOLOCK)
INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_BarCode_Goods_Detail AS B WITH(NOLOCK) ON A.c_BarCode = B.c_BarCode_Goods
INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_BarCode_Goods_Main AS C WITH(NOLOCK) ON B.c_PCode = C.c_Code
WHERE A.c_PCode = '{0}'
UNION ALL
SELECT A.ID
		    ,A.c_BarCode
		    ,'包装' AS c_GoodsName
FROM T_APP_JHD_Detail AS A WITH(NOLOCK)
INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_Package_Main AS B WITH(NOLOCK) ON (A.c_BarCode = B.c_BarCode_Package AND B.BillStatus <> '作废')
WHERE A.c_PCode = '{0}' 
";
        }
        else if (billtype == "fyd")
        {
            // Same shape as jhd, but the repair bill's c_FYDCode is aliased to c_JHDCode so
            // returnJson_Bill picks it up as the bill code.
            sql = @"
SELECT c_FYDCode AS c_JHDCode FROM T_APP_FYD_Main WITH(NOLOCK) WHERE c_Code = '{0}'
SELECT A.ID
		,A.c_BarCode
		,C.c_GoodsName
FROM T_APP_FYD_Detail AS A WITH(NOLOCK)
INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_BarCode_Goods_Detail AS B WITH(NOLOCK) ON A.c_BarCode = B.c_BarCode_Goods
INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_BarCode_Goods_Main AS C WITH(NOLOCK) ON B.c_PCode = C.c_Code
WHERE A.c_PCode = '{0}'
UNION ALL
SELECT A.ID
		    ,A.c_BarCode
		    ,'包装' AS c_GoodsName
FROM T_APP_FYD_Detail AS A WITH(NOLOCK)
INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_Package_Main AS B WITH(NOLOCK) ON (A.c_BarCode = B.c_BarCode_Package AND B.BillStatus <> '作废')
WHERE A.c_PCode = '{0}' 
";
        }

        else if (billtype == "pd")
        {
            // The header here selects c_Code and c_JXS; because returnJson_Bill checks c_JXS last,
            // c_JXS becomes the code for these bills.
            sql = @"
SELECT c_Code,c_JXS FROM T_APP_PD_Main WHERE c_Code = '{0}'
SELECT A.ID
		,A.c_BarCode
		,C.c_GoodsName
FROM T_APP_PD_Detail AS A WITH(NOLOCK)
INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_BarCode_Goods_Detail AS B WITH(NOLOCK) ON A.c_BarCode = B.c_BarCode_Goods
INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_BarCode_Goods_Main AS C WITH(NOLOCK) ON B.c_PCode = C.c_Code
WHERE A.c_PCode = '{0}'
UNION ALL
SELECT A.ID
		,A.c_BarCode
		,'包装' AS c_GoodsName
FROM T_APP_PD_Detail AS A WITH(NOLOCK)
INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_Package_Main AS B WITH(NOLOCK) ON (A.c_BarCode = B.c_BarCode_Package AND B.BillStatus <> '作废')
WHERE A.c_PCode = '{0}' 
";
        }

         else if (billtype == "db")
        {
            // The second result set depends on the bill's status: a '新建' bill returns its scanned
            // lines, a '审核' bill returns per-item planned and scanned totals, and any other status
            // returns only the header.
            sql = @"

DECLARE @DB VARCHAR(50)
SELECT c_DBCode AS c_DBCode FROM T_APP_DB_Main WITH(NOLOCK) WHERE c_Code = '{0}'

IF EXISTS(SELECT * FROM T_APP_DB_Main WITH(NOLOCK) WHERE c_Code = '{0}' AND BillStatus = '新建')
BEGIN
    SELECT A.ID
		    ,A.c_BarCode
		    ,C.c_GoodsName
    FROM T_APP_DB_Detail AS A WITH(NOLOCK)
    INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_BarCode_Goods_Detail AS B WITH(NOLOCK) ON A.c_BarCode = B.c_BarCode_Goods
    INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_BarCode_Goods_Main AS C WITH(NOLOCK) ON B.c_PCode = C.c_Code
    WHERE A.c_PCode = '{0}'
    UNION ALL
    SELECT A.ID
		    ,A.c_BarCode
		    ,'包装' AS c_GoodsName
    FROM T_APP_DB_Detail AS A WITH(NOLOCK)
    INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_Package_Main AS B WITH(NOLOCK) ON (A.c_BarCode = B.c_BarCode_Package AND B.BillStatus <> '作废')
    WHERE A.c_PCode = '{0}' 
END
IF EXISTS(SELECT * FROM T_APP_DB_Main WITH(NOLOCK) WHERE c_Code = '{0}' AND BillStatus = '审核')
BEGIN
    
    SELECT @DB = c_DBCode FROM T_APP_DB_Main WHERE c_Code = '{0}'

    SELECT 
    A.cInvCode AS c_GoodsCode
    ,A.cInvName AS c_GoodsName
    ,CAST(A.Qty AS DECIMAL(18,2)) AS Qty1
    ,B.i_Qty AS Qty2

    FROM    
    (
        SELECT C.cInvCode
                ,C1.cInvName
			    ,SUM(C.iTVQuantity) AS Qty
	    FROM V_MIUF_TransVouchs AS C
        INNER JOIN V_MIUF_Inventory AS C1 ON C.cInvCode = C1.cInvCode
	    WHERE @DB LIKE '%*'+C.cTVCode +'*%'
	    GROUP BY C.cInvCode,C1.cInvName
        ) AS A
	LEFT JOIN
	(
	SELECT B1.c_GoodsCode
			,SUM(1) AS i_Qty
	FROM T_APP_DB_Main AS A1
	INNER JOIN T_APP_DB_Details AS B1 ON A1.c_Code = B1.c_PCode
	WHERE A1.c_Code = '{0}'
	GROUP BY B1.c_GoodsCode

	) AS B ON A.cInvCode = B.c_GoodsCode
	
    ORDER BY A.Qty - isnull(B.i_Qty,0) DESC
END


";
        }
        // Every {0} in the chosen batch receives the same quote-doubled bill number.
        sql = String.Format(sql, billno);
        WebService_Sql ws = new WebService_Sql();
        DataSet ds = ws.getds(sql);
        // All four shapes share returnJson_Bill, which tolerates the missing ID, c_BarCode or Qty
        // columns of each shape.
        return returnJson_Bill(ds);
    }




    /// <summary>
    /// 获得返货单据信息
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_Bill_Open_FH(System.Web.HttpRequest req)
    {
        // Opens one return bill; unlike APP_Bill_Open it needs no billtype because the query is
        // fixed.
        string billno = GetRequest(req, "billno");

        // The header yields c_FHCode, which returnJson_Bill uses as the code; lines are resolved
        // through goods or non-void packages exactly as in APP_Bill_Open.
        string sql = @"
SELECT c_FHCode FROM T_APP_FH_Main WITH(NOLOCK) WHERE c_Code = '{0}'
SELECT A.ID
		    ,A.c_BarCode
		    ,C.c_GoodsName
FROM T_APP_FH_Detail AS A WITH(NOLOCK)
INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_BarCode_Goods_Detail AS B WITH(NOLOCK) ON A.c_BarCode = B.c_BarCode_Goods
INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_BarCode_Goods_Main AS C WITH(NOLOCK) ON B.c_PCode = C.c_Code
WHERE A.c_PCode = '{0}'
UNION ALL
SELECT A.ID
		    ,A.c_BarCode
		    ,'包装' AS c_GoodsName
FROM T_APP_FH_Detail AS A WITH(NOLOCK)
INNER JOIN [BQDY].ZENLEREN_BQDY.dbo.T_Package_Main AS B WITH(NOLOCK) ON (A.c_BarCode = B.c_BarCode_Package AND B.BillStatus <> '作废')
WHERE A.c_PCode = '{0}' 
";
        sql = String.Format(sql, billno);
        WebService_Sql ws = new WebService_Sql();
        DataSet ds = ws.getds(sql);
        return returnJson_Bill(ds);
    }
    #endregion


    #region 出入库通用处理

    /// <summary>
    /// 扫描条码，获得面板信息、条码信息（单品信息、锭包信息）
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_BarCode_Info(System.Web.HttpRequest req)
    {
        // code identifies the bill being scanned into and barcode the scanned label; both are
        // handed to BizCommon unchanged apart from quote doubling.
        string code = GetRequest(req, "code");
        string barcode = GetRequest(req, "barcode");
        DataTable dt = BizCommon.APP_BarCode_Info(code, barcode);
        // Only IsOk and c_GoodsName of each returned row reach the caller.
        return returnJson(dt);
    }
    #endregion

    #region 进货单处理

    /// <summary>
    /// 进货单主子表添加修改(暂存)
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_JHD_Save(System.Web.HttpRequest req)
    {
        // jhd carries the purchase order reference stored in the header's c_JHDCode, next to this
        // scan bill's own code.
        string code = GetRequest(req, "code"); // 单据号
        string id = GetRequest(req, "id"); //表头ID
        string user = GetRequest(req, "user");
        string JHD = GetRequest(req, "jhd");
        string info = GetRequest(req, "info");


        #region 单据保存
        // Each '*'-separated segment is one scanned line of the form "ID,barcode"; with
        // "*0,BC1*0,BC2*" two detail rows are built.
        string[] billinfo = info.Split('*');

        WebService_Sql ws;

        //创建新的dataset
        DataSet ds = new DataSet();

        //表头
        DataTable dt = new DataTable();
        //添加列
        dt.Columns.Add("ID", typeof(int));
        dt.Columns.Add("c_Code", typeof(string));
        dt.Columns.Add("c_CreateMan", typeof(string));
        dt.Columns.Add("c_JHDCode", typeof(string));
        //添加行

        DataRow dr = dt.NewRow();
        // The header ID is written into an int column, so the request value must parse as an
        // integer.
        dr["ID"] = id;
        dr["c_Code"] = code;
        dr["c_CreateMan"] = user;
        dr["c_JHDCode"] = JHD;

        dt.Rows.Add(dr);



        //表身
        ds.Tables.Add(dt);
        DataTable newdt = new DataTable();
        newdt.Columns.Add("ID", typeof(int));
        newdt.Columns.Add("c_PCode", typeof(string));
        newdt.Columns.Add("c_BarCode", typeof(string));

        // Empty segments are skipped; the Replace("*", "") calls have nothing left to remove after
        // Split.
        foreach (string ss in billinfo)
        {
            if (ss.Replace("*", "").Length != 0)
            {
                DataRow newdr = newdt.NewRow();

                // The segment is split separately for the ID and the barcode; a segment without a
                // comma throws when index 1 is read, and anything after a second comma is ignored.
                newdr["ID"] = ss.Replace("*", "").Split(',')[0];
                newdr["c_PCode"] = code; // 单据号
                newdr["c_BarCode"] = ss.Replace("*", "").Split(',')[1];



                newdt.Rows.Add(newdr);
            }
        }

        ds.Tables.Add(newdt);

        // Names are set by position, so the header table must stay at index 0 and the detail table
        // at index 1.
        ds.Tables[0].TableName = "T_APP_JHD_Main";
        ds.Tables[1].TableName = "T_APP_JHD_Detail";

        #endregion
        string res = "";
        ws = new WebService_Sql();
        bool ret = ws.DataSave(ds, ref res);
        // On success the reply code is "Y"; on failure it is whatever message DataSave put into
        // res.
        if (ret) { res = "Y"; }
        return GetDataList(res);
    }

    /// <summary>
    /// 进货单确认
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_JHD_Incept(System.Web.HttpRequest req)
    {
        string code = GetRequest(req, "code"); // 单据号
        string user = GetRequest(req, "user"); // 用户ID

        // Confirms a purchase scan bill for the given user; the procedure's single string reply
        // decides success.
        string sql = "EXEC APP_JHD_Incept '{0}','{1}'";
        sql = String.Format(sql, code, user);
        WebService_Sql ws = new WebService_Sql();
        string res = ws.getstring(sql);

        // Anything but exactly "Y" becomes an exception carrying the procedure's text as its
        // message.
        if (res != "Y")
        {
            throw new Exception(res);
        }

        return GetDataList(res);
    }

    /// <summary>
    /// 进货单（全部扫描未确认）
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_JHD_List(System.Web.HttpRequest req)
    {
        // Same draft listing as the other bill types: status '新建', this creator only, newest
        // first, four per page.
        string user = GetRequest(req, "UserCode");
        string page = GetRequest(req, "Page");
        int pageNo;
        // A missing or non-numeric page becomes 0 and returns no rows.
        int.TryParse(page, out pageNo);

        string sql = @"
SELECT *
FROM
(
	SELECT 
	ROW_NUMBER() OVER(ORDER BY CreateDate DESC) AS RowNo
    ,ID
	,c_Code
	,CreateDate
	,c_JHDCode
	FROM T_APP_JHD_Main
    WHERE BillStatus = '新建'
        AND c_CreateMan = '{0}'
) AS A
WHERE RowNo>({1}-1)*4 AND RowNo <= {1} * 4
";
        sql = String.Format(sql, user, pageNo);
        WebService_Sql ws = new WebService_Sql();
        DataTable dt = ws.getds(sql).Tables[0];

        return returnJson_List(dt);
    }
    #endregion

    #region 进货单[条码版]

    /// <summary>
    /// 扫描条码，获得面板信息、条码信息（单品信息、锭包信息）
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_BarCode_Info_1(System.Web.HttpRequest req)
    {
        // Barcode lookup that differs from APP_BarCode_Info only in which BizCommon helper it
        // calls; the reply uses the same two-field shape.
        string code = GetRequest(req, "code");
        string barcode = GetRequest(req, "barcode");
        DataTable dt = BizCommon.APP_BarCode_Info_1(code, barcode);
        return returnJson(dt);
    }
    #endregion

    #region 返修单[通用版]

    /// <summary>
    /// 返修单主子表添加修改(暂存)
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_FYD_Save(System.Web.HttpRequest req)
    {
        // fyd carries the reference stored in the header's c_FYDCode; otherwise the save mirrors
        // APP_JHD_Save.
        string code = GetRequest(req, "code"); // 单据号
        string id = GetRequest(req, "id"); //表头ID
        string user = GetRequest(req, "user");
        string FYD = GetRequest(req, "fyd");
        string info = GetRequest(req, "info");


        #region 单据保存
        // info uses the same "ID,barcode" segments separated by '*'.
        string[] billinfo = info.Split('*');

        WebService_Sql ws;

        //创建新的dataset
        DataSet ds = new DataSet();

        //表头
        DataTable dt = new DataTable();
        //添加列
        dt.Columns.Add("ID", typeof(int));
        dt.Columns.Add("c_Code", typeof(string));
        dt.Columns.Add("c_CreateMan", typeof(string));
        dt.Columns.Add("c_FYDCode", typeof(string));
        //添加行

        DataRow dr = dt.NewRow();
        dr["ID"] = id;
        dr["c_Code"] = code;
        dr["c_CreateMan"] = user;
        dr["c_FYDCode"] = FYD;

        dt.Rows.Add(dr);



        //表身
        ds.Tables.Add(dt);
        DataTable newdt = new DataTable();
        newdt.Columns.Add("ID", typeof(int));
        newdt.Columns.Add("c_PCode", typeof(string));
        newdt.Columns.Add("c_BarCode", typeof(string));

        foreach (string ss in billinfo)
        {
            if (ss.Replace("*", "").Length != 0)
            {
                DataRow newdr = newdt.NewRow();

                // The ID part is converted into the int column when assigned and must be numeric.
                newdr["ID"] = ss.Replace("*", "").Split(',')[0];
                newdr["c_PCode"] = code; // 单据号
                newdr["c_BarCode"] = ss.Replace("*", "").Split(',')[1];



                newdt.Rows.Add(newdr);
            }
        }

        ds.Tables.Add(newdt);

        // These names must match the repair bill tables that APP_Bill_Open and APP_FYD_List query.
        ds.Tables[0].TableName = "T_APP_FYD_Main";
        ds.Tables[1].TableName = "T_APP_FYD_Detail";

        #endregion
        string res = "";
        ws = new WebService_Sql();
        bool ret = ws.DataSave(ds, ref res);
        // Success collapses to "Y"; otherwise the DataSave message is returned as the code.
        if (ret) { res = "Y"; }
        return GetDataList(res);
    }

    /// <summary>
    /// 返修单确认
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_FYD_Incept(System.Web.HttpRequest req)
    {
        string code = GetRequest(req, "code"); // 单据号
        string user = GetRequest(req, "user"); // 用户ID

        // The bill number and user fill the two quoted arguments, in that order.
        string sql = "EXEC APP_FYD_Incept '{0}','{1}'";
        sql = String.Format(sql, code, user);
        WebService_Sql ws = new WebService_Sql();
        string res = ws.getstring(sql);

        // Only an exact "Y" counts as success; any other reply is thrown with its text.
        if (res != "Y")
        {
            throw new Exception(res);
        }

        return GetDataList(res);
    }

    /// <summary>
    /// 返修单（全部扫描未确认）
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_FYD_List(System.Web.HttpRequest req)
    {
        string user = GetRequest(req, "UserCode");
        string page = GetRequest(req, "Page");
        int pageNo;
        int.TryParse(page, out pageNo);

        // c_FYDCode is aliased to c_JHDCode so returnJson_List, which reads that column, can be
        // reused for repair bills.
        string sql = @"
SELECT *
FROM
(
	SELECT 
	ROW_NUMBER() OVER(ORDER BY CreateDate DESC) AS RowNo
    ,ID
	,c_Code
	,CreateDate
	,c_FYDCode AS c_JHDCode
	FROM T_APP_FYD_Main
    WHERE BillStatus = '新建'
        AND c_CreateMan = '{0}'
) AS A
WHERE RowNo>({1}-1)*4 AND RowNo <= {1} * 4
";
        // Page n covers rows 4n-3 to 4n; page 0 or an unparsable page returns nothing.
        sql = String.Format(sql, user, pageNo);
        WebService_Sql ws = new WebService_Sql();
        DataTable dt = ws.getds(sql).Tables[0];

        return returnJson_List(dt);
    }
    #endregion

    #region 调拨出入库

    /// <summary>
    /// 扫描条码，出入库面板信息、条码信息（单品信息、锭包信息）
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_BarCode_Info_DB(System.Web.HttpRequest req)
    {
        // Transfer scans look barcodes up directly through a procedure rather than through
        // BizCommon.
        string code = GetRequest(req, "code");
        string barcode = GetRequest(req, "barcode");


        // code and barcode fill the two quoted arguments in that order.
        string sql = "EXEC APP_BarCode_Info_DB '{0}','{1}'";
        sql = String.Format(sql, code, barcode);
        WebService_Sql ws = new WebService_Sql();
        DataSet ds = ws.getds(sql);

        // Only the first result table is mapped, and only its IsOk and c_GoodsName columns.
        return returnJson(ds.Tables[0]);
    }

    /// <summary>
    /// 调拨单主子表添加修改(暂存)
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_DB_Save(System.Web.HttpRequest req)
    {
        // dbd is stored in the header's c_DBCode; APP_Bill_Open later matches voucher codes
        // written between '*' marks inside this value.
        string code = GetRequest(req, "code"); // 单据号
        string id = GetRequest(req, "id"); //表头ID
        string user = GetRequest(req, "user");
        string DBD = GetRequest(req, "dbd");
        string info = GetRequest(req, "info");


        #region 单据保存
        // info is split on '*', the same character c_DBCode uses as a separator, but only info is
        // split here; the dbd value is stored whole.
        string[] billinfo = info.Split('*');

        WebService_Sql ws;

        //创建新的dataset
        DataSet ds = new DataSet();

        //表头
        DataTable dt = new DataTable();
        //添加列
        dt.Columns.Add("ID", typeof(int));
        dt.Columns.Add("c_Code", typeof(string));
        dt.Columns.Add("c_CreateMan", typeof(string));
        dt.Columns.Add("c_DBCode", typeof(string));
        //添加行

        DataRow dr = dt.NewRow();
        dr["ID"] = id;
        dr["c_Code"] = code;
        dr["c_CreateMan"] = user;
        dr["c_DBCode"] = DBD;

        dt.Rows.Add(dr);



        //表身
        ds.Tables.Add(dt);
        DataTable newdt = new DataTable();
        newdt.Columns.Add("ID", typeof(int));
        newdt.Columns.Add("c_PCode", typeof(string));
        newdt.Columns.Add("c_BarCode", typeof(string));

        foreach (string ss in billinfo)
        {
            if (ss.Replace("*", "").Length != 0)
            {
                DataRow newdr = newdt.NewRow();

                // Each segment supplies the line ID (numeric, for the int column) and the barcode;
                // a segment without a comma throws.
                newdr["ID"] = ss.Replace("*", "").Split(',')[0];
                newdr["c_PCode"] = code; // 单据号
                newdr["c_BarCode"] = ss.Replace("*", "").Split(',')[1];



                newdt.Rows.Add(newdr);
            }
        }

        ds.Tables.Add(newdt);

        // Position 0 becomes the transfer header table and position 1 its detail table.
        ds.Tables[0].TableName = "T_APP_DB_Main";
        ds.Tables[1].TableName = "T_APP_DB_Detail";

        #endregion
        string res = "";
        ws = new WebService_Sql();
        bool ret = ws.DataSave(ds, ref res);
        // The caller receives "Y" on success or the DataSave message otherwise.
        if (ret) { res = "Y"; }
        return GetDataList(res);
    }

    /// <summary>
    /// 调拨单确认
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_DB_Incept(System.Web.HttpRequest req)
    {
        string code = GetRequest(req, "code"); // 单据号
        string user = GetRequest(req, "user"); // 用户ID

        // Confirms a transfer bill; a reply other than "Y" is surfaced as an exception below.
        string sql = "EXEC APP_DB_Incept '{0}','{1}'";
        sql = String.Format(sql, code, user);
        WebService_Sql ws = new WebService_Sql();
        string res = ws.getstring(sql);

        // The exception message is the procedure's own text, so any reason it gives reaches the
        // caller.
        if (res != "Y")
        {
            throw new Exception(res);
        }

        return GetDataList(res);
    }

    /// <summary>
    /// 调拨单（全部扫描未确认）
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_DB_List(System.Web.HttpRequest req)
    {
        string user = GetRequest(req, "UserCode");
        string page = GetRequest(req, "Page");
        int pageNo;
        int.TryParse(page, out pageNo);

        // Same paging as the other lists, returning c_DBCode, which returnJson_List_DB maps.
        string sql = @"
SELECT *
FROM
(
	SELECT 
	ROW_NUMBER() OVER(ORDER BY CreateDate DESC) AS RowNo
    ,ID
	,c_Code
	,CreateDate
	,c_DBCode
	FROM T_APP_DB_Main
    WHERE BillStatus = '新建'
        AND c_CreateMan = '{0}'
) AS A
WHERE RowNo>({1}-1)*4 AND RowNo <= {1} * 4
";
        // pageNo is formatted unquoted; a value of 0 from a failed parse selects no rows.
        sql = String.Format(sql, user, pageNo);
        WebService_Sql ws = new WebService_Sql();
        DataTable dt = ws.getds(sql).Tables[0];

        return returnJson_List_DB(dt);
    }
    #endregion

    #region 返货单处理

    /// <summary>
    /// 返货单主子表添加修改(暂存)
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_FH_Save(System.Web.HttpRequest req)
    {
        // fhd is stored in the header's c_FHCode, the value APP_Bill_Open_FH later returns as the
        // bill code.
        string code = GetRequest(req, "code"); // 单据号
        string id = GetRequest(req, "id"); //表头ID
        string user = GetRequest(req, "user");
        string FHD = GetRequest(req, "fhd");
        string info = GetRequest(req, "info");


        #region 单据保存
        // Same "ID,barcode" segments separated by '*' as the other scan bills.
        string[] billinfo = info.Split('*');

        WebService_Sql ws;

        //创建新的dataset
        DataSet ds = new DataSet();

        //表头
        DataTable dt = new DataTable();
        //添加列
        dt.Columns.Add("ID", typeof(int));
        dt.Columns.Add("c_Code", typeof(string));
        dt.Columns.Add("c_CreateMan", typeof(string));
        dt.Columns.Add("c_FHCode", typeof(string));
        //添加行

        DataRow dr = dt.NewRow();
        dr["ID"] = id;
        dr["c_Code"] = code;
        dr["c_CreateMan"] = user;
        dr["c_FHCode"] = FHD;

        dt.Rows.Add(dr);

        //表身
        ds.Tables.Add(dt);
        DataTable newdt = new DataTable();
        newdt.Columns.Add("ID", typeof(int));
        newdt.Columns.Add("c_PCode", typeof(string));
        newdt.Columns.Add("c_BarCode", typeof(string));

        foreach (string ss in billinfo)
        {
            if (ss.Replace("*", "").Length != 0)
            {
                DataRow newdr = newdt.NewRow();

                // The ID is converted into the int column and the barcode is the second comma
                // field; extra fields are ignored.
                newdr["ID"] = ss.Replace("*", "").Split(',')[0];
                newdr["c_PCode"] = code; // 单据号
                newdr["c_BarCode"] = ss.Replace("*", "").Split(',')[1];

                newdt.Rows.Add(newdr);
            }
        }

        ds.Tables.Add(newdt);

        // These names must match the return bill tables read by APP_Bill_Open_FH and APP_FH_List.
        ds.Tables[0].TableName = "T_APP_FH_Main";
        ds.Tables[1].TableName = "T_APP_FH_Detail";

        #endregion
        string res = "";
        ws = new WebService_Sql();
        bool ret = ws.DataSave(ds, ref res);
        // Success is reported as "Y"; failure passes DataSave's message through.
        if (ret) { res = "Y"; }
        return GetDataList(res);
    }

    /// <summary>
    /// 返货单确认
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_FH_Incept(System.Web.HttpRequest req)
    {
        string code = GetRequest(req, "code"); // 单据号
        string user = GetRequest(req, "user"); // 用户ID

        // Confirms a return bill for the given user; the procedure must answer exactly "Y".
        string sql = "EXEC APP_FH_Incept '{0}','{1}'";
        sql = String.Format(sql, code, user);
        WebService_Sql ws = new WebService_Sql();
        string res = ws.getstring(sql);

        // A non-"Y" reply, including an empty string, is thrown with that text as the message.
        if (res != "Y")
        {
            throw new Exception(res);
        }

        return GetDataList(res);
    }

    /// <summary>
    /// 返货单（全部扫描未确认）
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_FH_List(System.Web.HttpRequest req)
    {
        string user = GetRequest(req, "UserCode");
        string page = GetRequest(req, "Page");
        int pageNo;
        int.TryParse(page, out pageNo);

        // Lists the user's return bills in status '新建', four per page, newest first, including
        // c_FHCode for returnJson_List_FH.
        string sql = @"
SELECT *
FROM
(
	SELECT 
	ROW_NUMBER() OVER(ORDER BY CreateDate DESC) AS RowNo
    ,ID
	,c_Code
	,CreateDate
	,c_FHCode
	FROM T_APP_FH_Main
    WHERE BillStatus = '新建'
        AND c_CreateMan = '{0}'
) AS A
WHERE RowNo>({1}-1)*4 AND RowNo <= {1} * 4
";
        // Page n covers rows 4n-3 to 4n; a failed parse gives 0 and an empty page.
        sql = String.Format(sql, user, pageNo);
        WebService_Sql ws = new WebService_Sql();
        DataTable dt = ws.getds(sql).Tables[0];

        return returnJson_List_FH(dt);
    }

    #endregion


    #region 测试

    /// <summary>
    /// 未确认的单据列表
    /// </summary>
    /// <param name="req"></param>
    /// <returns></returns>
    private static object APP_Bill_Test_List(System.Web.HttpRequest req)
    {
        // Reads the same UserCode, Page and Filter parameters as the paged lists, but leaves the
        // query to BizCommon.
        string user = GetRequest(req, "UserCode");
        // Unlike the other lists this uses Convert.ToInt32, so a missing page ("" from GetRequest)
        // or a non-numeric one throws FormatException instead of becoming 0.
        int page = Convert.ToInt32(GetRequest(req, "Page"));
        string filter = GetRequest(req, "Filter");

        DataTable dt = BizCommon.Bill_Test_List(user, page, filter);

        // The table goes through GetDataList, so the "Y_" columns set the names in cols and the
        // "code" column, if present, fills code.
        return GetDataList(dt);
    }
    #endregion

}
