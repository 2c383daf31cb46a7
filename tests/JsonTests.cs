/*
 * Exercises the Json.ashx handler by building an HttpContext from a query string, calling
 * ProcessRequest and parsing the JSON written to the response. Call, Rows and Error wrap that
 * round trip: Rows requires an empty ErrorMsg and returns ResponseData as a list of row
 * dictionaries, while Error requires a null ResponseData and returns the message. BillFlow chains
 * the save, list, open and confirm steps shared by several bill types. All tests share one
 * database within a run, so each test that writes uses its own user name or fresh bill numbers to
 * keep its lists apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using Xunit;

/// <summary>
/// 经 Json.ashx 的处理类（如 ASP.NET 调用它那样）测试扫描枪的各项工作
/// </summary>
public class JsonTests
{
    /// <summary>
    /// Runs once, before the first test in the class. WebService_Sql.Open rebuilds the file from
    /// the schema whenever it is missing, so deleting it here gives every run the same seed data.
    /// </summary>
    static JsonTests()
    {
        // 每次运行都从 stubs/schema.sql 新建替身数据库
        string db = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "WebService_Sql.db");
        if (File.Exists(db))
        {
            File.Delete(db);
        }
    }

    #region 调用接口

    private static Dictionary<string, object> Call(string query)
    {
        StringWriter writer = new StringWriter();
        // The query string is the handler's only input; the StringWriter captures the response
        // body so it can be parsed after ProcessRequest returns.
        HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/Json.ashx", query), new HttpResponse(writer));
        new Json().ProcessRequest(context);
        Assert.Equal("application/json", context.Response.ContentType);
        // JavaScriptSerializer.DeserializeObject gives JSON objects as Dictionary<string, object>
        // and arrays as object[], which is what the casts here and in Rows rely on.
        return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(writer.ToString());
    }

    private static List<Dictionary<string, object>> Rows(string query)
    {
        Dictionary<string, object> json = Call(query);
        Assert.Equal("", json["ErrorMsg"]);
        // A success is expected to carry ErrorMsg as an empty string, not as a missing key, and
        // ResponseData as an array of row objects.
        return ((object[])json["ResponseData"]).Cast<Dictionary<string, object>>().ToList();
    }

    private static string Error(string query)
    {
        Dictionary<string, object> json = Call(query);
        // A refusal is expected to leave ResponseData null rather than an empty array.
        Assert.Null(json["ResponseData"]);
        return (string)json["ErrorMsg"];
    }

    private static string BillNo(string billtype)
    {
        return (string)Rows("cmd=APP_Bill_No&billtype=" + billtype).Single()["code"];
    }

    private static IEnumerable<object> Column(string query, string name)
    {
        return Rows(query).Select(row => row[name]);
    }

    /// <summary>
    /// 扫描单据的流程：保存、列表、打开（商品名，包装）、确认后离开列表；返回单据号
    /// </summary>
    private static string BillFlow(string type, string field, string header, string listField, string open)
    {
        // For example, type jhd gives the prefix cmd=APP_JHD and the list user flow_jhd. field
        // names the request parameter that carries header, and listField names the list column
        // expected to echo it back.
        string cmd = "cmd=APP_" + type.ToUpper();
        string user = "flow_" + type;
        string code = BillNo(type);
        // info holds lines wrapped and separated by *, each as id,barcode with id 0 for a new
        // line. Two goods barcodes and one packaging barcode are sent, so the opened bill must
        // list 羊毛衫 twice, then 包装.
        Assert.Equal("Y", Rows(cmd + "_Save&id=0&user=" + user + "&code=" + code + "&" + field + "=" + header
            + "&info=*0,6900000000011*0,6900000000012*0,BZ0001*").Single()["code"]);
        Dictionary<string, object> bill = Rows(cmd + "_List&Page=1&UserCode=" + user).Single();
        Assert.Equal(code, bill["BillCode"]);
        Assert.Equal(header, bill[listField]);
        List<Dictionary<string, object>> lines = Rows(open + code);
        Assert.Equal(new[] { "羊毛衫", "羊毛衫", "包装" }, lines.Select(line => line["goodsname"]));
        Assert.All(lines, line => Assert.Equal(header, line["code"]));
        // After confirmation the bill must leave the user's list, so the list shows only bills
        // that are still unconfirmed.
        Assert.Equal("Y", Rows(cmd + "_Incept&user=" + user + "&code=" + code).Single()["code"]);
        Assert.Empty(Rows(cmd + "_List&Page=1&UserCode=" + user));
        return code;
    }

    #endregion

    #region 各项工作

    [Fact]
    public void Login_GivesUserAndDepartment()
    {
        Dictionary<string, object> user = Rows("cmd=APP_UserLogin&UserName=admin&PassWord=123").Single();
        Assert.Equal("admin", user["code"]);
        // The data field is expected as five ;;-separated values ending with department code 01
        // and department name 办公室.
        Assert.Equal("admin;;admin;;管理员;;01;;办公室", user["data"]);
    }

    [Fact]
    public void BillNo_IsNewAtEveryCall()
    {
        string first = BillNo("jhd");
        Assert.StartsWith("JHD", first);
        // Two calls in a row must give different numbers, so a number is issued at each call, not
        // just shown.
        Assert.NotEqual(first, BillNo("jhd"));
    }

    [Fact]
    public void AssetCount_ScanSaveListOpenConfirm()
    {
        Dictionary<string, object> card = Rows("cmd=APP_BarCode_Info_PD&barcode=ZC003-00003").Single();
        Assert.Equal("Y", card["IsOk"]);
        Assert.Equal("保险柜", card["zcname"]);
        Assert.Contains("财务部", Column("cmd=APP_BaseInfo_Dep&code=", "depname"));
        Assert.Contains("在用", Column("cmd=APP_BaseInfo_Status&code=", "statusname"));

        string code = BillNo("pd");
        // The asset line has eleven comma-separated fields starting with id 0. The barcode, name,
        // department and last field are later read back, the last one as memo.
        string line = string.Join(",", new[] { "0", "ZC003-00003", "ZC003", "保险柜", "00003", "02", "财务部", "1", "在用", "财务室", "已盘" });
        Assert.Equal("Y", Rows("cmd=APP_PD_Save&id=0&user=pd_user&code=" + code + "&info=*" + line + "*").Single()["code"]);
        Assert.Equal(code, Rows("cmd=APP_PD_List&UserCode=pd_user&Page=1").Single()["BillCode"]);
        Dictionary<string, object> saved = Rows("cmd=APP_Bill_Open_PD&billtype=pd&billno=" + code).Single();
        Assert.Equal(new object[] { code, "ZC003-00003", "保险柜", "财务部", "已盘" },
            new[] { saved["code"], saved["barcode"], saved["zcname"], saved["depname"], saved["memo"] });
        Assert.Equal("Y", Rows("cmd=APP_PD_Incept&user=pd_user&code=" + code).Single()["code"]);
        Assert.Empty(Rows("cmd=APP_PD_List&UserCode=pd_user&Page=1"));
    }

    [Fact]
    public void AssetsNotCounted_FilteredByDepartment()
    {
        List<Dictionary<string, object>> cards = Rows("cmd=APP_WPD&Page=1&Filter=办公");
        Assert.Equal(new[] { "ZC001-00001", "ZC002-00002" }, cards.Select(card => card["barcode"]).OrderBy(b => b));
        Assert.All(cards, card => Assert.Equal("办公室", card["depname"]));
        // Only two cards match the filter, fewer than a page, so page 2 must be empty.
        Assert.Empty(Rows("cmd=APP_WPD&Page=2&Filter=办公"));
    }

    [Fact]
    public void PurchaseReceipt_ScanSaveListOpenConfirm()
    {
        Assert.Equal("羊毛衫", Rows("cmd=APP_BarCode_Info&code=&barcode=6900000000011").Single()["c_GoodsName"]);
        Assert.Equal("包装", Rows("cmd=APP_BarCode_Info_1&code=&barcode=BZ0001").Single()["c_GoodsName"]);
        BillFlow("jhd", "jhd", "JH001", "c_JHDCode", "cmd=APP_Bill_Open&billtype=jhd&billno=");
    }

    [Fact]
    public void RepairBill_SaveListOpenConfirm()
    {
        BillFlow("fyd", "fyd", "FY001", "c_JHDCode", "cmd=APP_Bill_Open&billtype=fyd&billno=");
    }

    [Fact]
    public void Transfer_OpenedOnceConfirmed_SetsVouchersAgainstScanned()
    {
        Assert.Equal("羽绒服", Rows("cmd=APP_BarCode_Info_DB&code=&barcode=6900000000021").Single()["c_GoodsName"]);
        // The header here is a *-wrapped list of two vouchers. In the reopened bill, qty1 carries
        // 3 and 1, and qty2 carries what BillFlow scanned: 羊毛衫 twice gives 2, and 羽绒服 was never
        // scanned, so it is empty.
        string code = BillFlow("db", "dbd", "*TV001*TV002*", "c_DBCode", "cmd=APP_Bill_Open&billtype=db&billno=");
        List<Dictionary<string, object>> goods = Rows("cmd=APP_Bill_Open&billtype=db&billno=" + code);
        Assert.Equal(new[] { "羊毛衫", "羽绒服" }, goods.Select(row => row["goodsname"]));
        Assert.Equal(new[] { "3", "1" }, goods.Select(row => row["qty1"]));
        Assert.Equal(new[] { "2", "" }, goods.Select(row => row["qty2"]));
    }

    [Fact]
    public void ReturnOfGoods_SaveListOpenConfirm()
    {
        BillFlow("fh", "fhd", "FH001", "c_FHCode", "cmd=APP_Bill_Open_FH&billno=");
    }

    [Fact]
    public void GoodsCountBill_Opens()
    {
        // SPPD0001 must already exist in the seed data, since this test saves nothing.
        List<Dictionary<string, object>> lines = Rows("cmd=APP_Bill_Open&billtype=pd&billno=SPPD0001");
        Assert.Equal(new[] { "羊毛衫", "羽绒服", "包装" }, lines.Select(line => line["goodsname"]));
        Assert.All(lines, line => Assert.Equal("JXS001", line["code"]));
    }

    #endregion

    #region 规则与错误

    [Fact]
    public void Login_RefusesInOrder_AndNullPasswordIsEmpty()
    {
        Assert.Equal("用户名不存在!", Error("cmd=APP_UserLogin&UserName=nobody&PassWord=123"));
        Assert.Equal("用户名与密码不匹配!", Error("cmd=APP_UserLogin&UserName=admin&PassWord=321"));
        Assert.Equal("用户名与密码不匹配!", Error("cmd=APP_UserLogin&UserName=zhangsan&PassWord=321"));
        Assert.Equal("此用户已停用!", Error("cmd=APP_UserLogin&UserName=zhangsan&PassWord=123"));
        // guest's stored password is expected to be null: any typed password is refused, while an
        // empty one logs in.
        Assert.Equal("用户名与密码不匹配!", Error("cmd=APP_UserLogin&UserName=guest&PassWord=anything"));
        Assert.Equal("guest", Rows("cmd=APP_UserLogin&UserName=guest&PassWord=").Single()["code"]);
    }

    [Fact]
    public void UnknownCommand_IsRefused()
    {
        Assert.Equal("未知指令", Error("cmd=APP_Nothing"));
    }

    [Fact]
    public void UnknownBarcode_GivesRowSayingSo()
    {
        Assert.NotEqual("Y", Rows("cmd=APP_BarCode_Info&code=&barcode=BZ0002").Single()["IsOk"]);
        Assert.NotEqual("Y", Rows("cmd=APP_BarCode_Info_1&code=&barcode=000").Single()["IsOk"]);
        Assert.NotEqual("Y", Rows("cmd=APP_BarCode_Info_PD&barcode=ZC003-00004").Single()["IsOk"]);
    }

    [Fact]
    public void Confirm_OfConfirmedOrMissingBill_GivesDatabaseMessage()
    {
        string code = BillNo("fyd");
        Rows("cmd=APP_FYD_Save&id=0&user=confirm&fyd=FY&code=" + code + "&info=*0,6900000000011*");
        Assert.Equal("Y", Rows("cmd=APP_FYD_Incept&user=confirm&code=" + code).Single()["code"]);
        // A second confirmation must fail, with a message naming the bill number; the same applies
        // to a bill that was never saved.
        Assert.Contains(code, Error("cmd=APP_FYD_Incept&user=confirm&code=" + code));
        Assert.Contains("NOBILL", Error("cmd=APP_FYD_Incept&user=confirm&code=NOBILL"));
    }

    [Fact]
    public void Save_WithIdsAgain_AddsNoLineTwice()
    {
        string code = BillNo("fh");
        Rows("cmd=APP_FH_Save&id=0&user=resave&fhd=FH&code=" + code + "&info=*0,6900000000011*0,BZ0001*");
        // Resaving with the header id and each line's own id must update rather than insert. The
        // two old lines therefore stay two, and only the new id-0 line for 羽绒服 is added, giving
        // three goods.
        string id = (string)Rows("cmd=APP_FH_List&Page=1&UserCode=resave").Single()["id"];
        string info = string.Concat(Rows("cmd=APP_Bill_Open_FH&billno=" + code).Select(line => "*" + line["id"] + "," + line["barcode"]));
        Rows("cmd=APP_FH_Save&id=" + id + "&user=resave&fhd=FH2&code=" + code + "&info=" + info + "*0,6900000000021*");
        Assert.Equal("FH2", Rows("cmd=APP_FH_List&Page=1&UserCode=resave").Single()["c_FHCode"]);
        Assert.Equal(new[] { "羊毛衫", "羽绒服", "包装" }, Column("cmd=APP_Bill_Open_FH&billno=" + code, "goodsname"));
    }

    [Fact]
    public void List_PagesFourNewestFirst_OnlyTheUsersNewBills()
    {
        List<string> codes = new List<string>();
        // Six bills are saved for pager and one for other. Confirming codes[5] removes the newest,
        // so page 1 holds codes[4] to codes[1] and page 2 holds codes[0], which shows a page size
        // of four and newest-first order.
        for (int i = 0; i < 6; i++)
        {
            codes.Add(BillNo("jhd"));
            Rows("cmd=APP_JHD_Save&id=0&user=pager&jhd=JH&info=&code=" + codes[i]);
        }
        Rows("cmd=APP_JHD_Save&id=0&user=other&jhd=JH&info=&code=" + BillNo("jhd"));
        Rows("cmd=APP_JHD_Incept&user=pager&code=" + codes[5]);
        Assert.Equal(new[] { codes[4], codes[3], codes[2], codes[1] }, Column("cmd=APP_JHD_List&Page=1&UserCode=pager", "BillCode"));
        Assert.Equal(new[] { codes[0] }, Column("cmd=APP_JHD_List&Page=2&UserCode=pager", "BillCode"));
    }

    [Fact]
    public void AssetsNotCounted_LeaveOutACountedAsset()
    {
        Assert.Contains("叉车", Column("cmd=APP_WPD&Page=1&Filter=仓储", "zcname"));
        // Saving a count line for ZC004-00004 must take 叉车 off the not-counted list, even though
        // this bill is never confirmed.
        Rows("cmd=APP_PD_Save&id=0&user=wpd&code=" + BillNo("pd") + "&info=*0,ZC004-00004,ZC004,叉车,00004,03,仓储部,1,在用,一号仓库,*");
        Assert.Equal(new[] { "货架" }, Column("cmd=APP_WPD&Page=1&Filter=仓储", "zcname"));
    }

    #endregion
}
