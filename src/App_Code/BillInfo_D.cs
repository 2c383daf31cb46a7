/*
 * Plain row of six public string fields; the constructor assigns nothing.
 */
using System.Web;


public class BillInfo_D
{
    public BillInfo_D()
    {
    }

    public string code;
    public string id;
    public string barcode;
    public string goodsname;
    public string qty1;
    public string qty2;
}
