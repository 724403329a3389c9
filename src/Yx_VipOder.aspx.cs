/*
 * Lists the logged-in member's orders, but only when Session["username"] is set. Otherwise the
 * response body stays empty. Page_Load fills the Yx_VipOder template and replaces
 * {$Hope_UserOrder$} with table rows from OderBind. OderBind runs a parameterized query for that
 * member's orders with YX_Ok=1, newest first. Each row gets a status label from IsR and a link to
 * Yx_OderSearch. IsPay and ClearInputString are available helpers that Page_Load does not call.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
public partial class VipUser_Yx_VipOder : System.Web.UI.Page
{
    DrabeTra.YX_sql Exsql = new DrabeTra.YX_sql();

      protected void Page_Load(object sender, EventArgs e)
    {
        if (Session["username"] != null)
        {
            string s = "";
            StringBuilder sb = new StringBuilder();

            DrabeTra.DrabeTra_CMS YXC = new DrabeTra.DrabeTra_CMS();
            s = YXC.GetMob("Yx_VipOder", YXC.TemplateID());
            s = YXC.GetUserTag(s);
            s = YXC.ReplaceHtmlTag(s);
            s = YXC.GetStaticTag(s);
            sb.Append(s);
            sb.Replace("{$Hope_UserOrder$}", this.OderBind(Session["username"].ToString()));
            sb.Replace("{$Hope_Skin$}", YXC.SitSkinName());
            Response.Write(sb.ToString());
        }

    }
    protected string OderBind(string userName)
    {
        string strvalue = "";
        try
        {
            // A failed open is written out and the query is still tried. Fill opens a closed
            // connection by itself, and any error there is caught below.
            Exsql.Open();
        }
        catch (Exception e)
        {
            Response.Write("数据库连接失败!" + e.Message);
        }
        string strsql = "SELECT * FROM YX_OrderForm WHERE YX_OrderUser=@YX_OrderUser and YX_Ok=1 ORDER BY YX_OrderDate DESC";
        try
        {
            SqlDataAdapter CSqlDataAdapter = new SqlDataAdapter(strsql, Exsql.con);
            CSqlDataAdapter.SelectCommand.Parameters.AddWithValue("@YX_OrderUser", userName);
            DataSet CDataSet = new DataSet();
            CSqlDataAdapter.Fill(CDataSet, "TempHtml");
            DataTable CDataTable = CDataSet.Tables["TempHtml"];
            for (int ici = 0; ici < CDataTable.Rows.Count; ici++)
            {
                DataRow CDataRow = CDataTable.Rows[ici];

                // Each order becomes one row: order number, date, IsR status, total, and a view
                // link using type=1 and the order form number. The HTML is appended in order, so
                // the newest order comes first.
                strvalue = strvalue + "<tr height=\"25px\"> "
                    + "<td align='Center'>"
                    + CDataRow["YX_OrderFormID"]
                    + "</td>"
                    + " <td align='center'>"
                    + CDataRow["YX_OrderDate"]
                    + "</td>"
                    + "<td align='center'>"
                    + IsR(Convert.ToInt32(CDataRow["YX_OrderStart"]))
                    + "</td> "
                    + " <td align='center'>"
                    + CDataRow["YX_SumPrice"]
                    + "</td>"
                    + "<td align='center'><a href='Yx_OderSearch.aspx?type=1&id=" + CDataRow["YX_OrderFormID"] + "'>查看</a>&nbsp;"
                    + "</td>"
                    + " </tr>";
            }
        }
        catch (Exception e)
        {
            Response.Write("数据绑定定单信息时出错！" + e.Message);
        }
        finally
        {
            // Closes the shared connection whether or not binding threw.
            Exsql.Close();
        }
        return strvalue;
    }
    /// <summary>
    /// Only status 1 counts as handled and is shown in red. Every other value, including 0 and the
    /// later status values, is shown as unhandled.
    /// </summary>
    public string IsR(int num)
    {
        string strvalue = "";
        if (num == 1)
        {
            strvalue = ("<font color=red>已处理</font>");
        }
        else
        {
            strvalue = "未处理";
        }
        return strvalue;
    }
    /// <summary>
    /// Maps the post code 1, 2 or 3 to EMS, POST or EXPRESS, and any other code to an empty label.
    /// Reads YX_HankOk from the first YX_Onlinepayment row. A pay link is returned only when that
    /// flag is 1 and num is not 1, and it carries the name, price and post label. A missing row
    /// leaves the flag at 0.
    /// </summary>
    public string IsPay(int num, string pname, string pprice, string pfee, int Post)
    {
        string Post_str = "";
        switch (Post.ToString())
        {
            case "1":
                Post_str = "EMS";
                break;
            case "2":
                Post_str = "POST";
                break;
            case "3":
                Post_str = "EXPRESS";
                break;
        }
        string outvalue = "";

        Exsql.Open();
        string sqltxt = "select YX_HankOk from YX_Onlinepayment";
        SqlDataReader objsqlre = Exsql.Re_dr(sqltxt);
        int Hank_ok = 0;
        try
        {
            if (objsqlre.Read())
            {
                Hank_ok = Convert.ToInt16(objsqlre[0]);
            }
        }
        finally
        {
            // Closes the reader and the connection even if reading the flag throws.
            objsqlre.Close();
            Exsql.Close();
        }
        if (Hank_ok == 1)
        {
            if (num == 1)
            {
                outvalue = ("");
            }
            else
            {
                outvalue = ("<a href='../StandardPay.aspx?proName=" + pname + "&proPrice=" + pprice + "&proPost=" + Post_str + "' target='_blank'>在线支付</a>");
            }
        }

        else
        {
            outvalue = "";
        }
        return outvalue;
    }

    /// <summary>
    /// Same cleaning as the find-password page: trim, cut to maxlength, drop double quotes, spaces
    /// and angle brackets, then remove apostrophes. For example, ' x&lt;y&gt; ' becomes "xy".
    /// </summary>
    private string ClearInputString(string inputstring, int maxlength)
    {
        StringBuilder retStr = new StringBuilder();
        if ((inputstring != null) && (inputstring != string.Empty))
        {
            inputstring = inputstring.Trim();
            if (inputstring.Length > maxlength)
            {
                inputstring = inputstring.Substring(0, maxlength);
            }
            for (int icount = 0; icount < inputstring.Length; icount++)
            {
                switch (inputstring[icount])
                {
                    case '"':
                        retStr.Append("");
                        continue;
                    case ' ':
                        retStr.Append("");
                        continue;
                    case '>':
                        retStr.Append("");
                        continue;
                    case '<':
                        retStr.Append("");
                        continue;
                    case '!':
                        break;
                    case '=':
                        break;
                }
                retStr.Append(inputstring[icount]);
            }
            retStr.Replace("'", "");
        }

        return retStr.ToString();
    }
   
}
