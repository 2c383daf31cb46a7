/*
 * Plain record of one barcode's asset details; every field is a string left null by the empty
 * constructor.
 */
using System.Web;


public class BillInfo_PD
{
    public BillInfo_PD()
    {
    }

    public string code;
    public string id;

    #region 条码基本信息
    //条码
    public string barcode;
    //卡片编号
    public string kpcode;
    //资产编号
    public string zccode;
    //资产名称
    public string zcname;
    //状态
    public string statuscode;
    /// <summary>
    /// Kept alongside statuscode; nothing here keeps the two consistent.
    /// </summary>
    public string statusname;
    //部门
    public string depcode;
    public string depname;
    //存放地点
    public string cfdd;
    //备注
    public string memo;
    #endregion
}
