/*
 * Shows the status page for one order, picked by the YX_ID request value, to a logged-in buyer or
 * seller. Page_Load first moves the order from status 0 to 1 and requires the login cookie. It may
 * close the order, then loads the row through the ShowSql procedure. From that row it builds an
 * HTML details table and a status and actions block. The helpers jyfs, zxzf/zxzf2 and userinfo add
 * the trade-mode label, the payment links and the other party's contact details. At the end the
 * HTML is placed into the CMS template. All queries share the one Exsql connection.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using RALTAFEN;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using DrabeTra;
using System.Web.Profile;
using System.Web.SessionState;
using RALTAFEN.ProductPages;


public partial class Vipuser_Pay_state_info : System.Web.UI.Page
{
    /// <summary>
    /// Shared by Page_Load and every helper, so a reader left open by one helper affects the next
    /// query on the same connection.
    /// </summary>
    DrabeTra.YX_sql Exsql = new DrabeTra.YX_sql();
    public int userid = 0;
    /// <summary>
    /// Parsed while the page object is built, before Page_Load. A missing YX_ID gives 0 because
    /// Convert.ToInt32(null) returns 0. A non-numeric value throws FormatException at construction.
    /// </summary>
    private int order_id = Convert.ToInt32(HttpContext.Current.Request["YX_ID"]);
	/// <summary>
	/// Comes from the request, not from the order row. It drives jyfs and the payment and close
	/// links, while zxzf/zxzf2 use the row's yx_proid.
	/// </summary>
	private int product_id = Convert.ToInt32(HttpContext.Current.Request["YX_proID"]);
    /// <summary>
    /// 0 selects the buyer view and 1 the seller view (see the comment where it is set).
    /// </summary>
    public int usertype = 0;
    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs before the login check, so any request with a YX_ID whose order has yx_orderstart
        // "0" moves that order to status 1.
        SqlDataAdapter da1 = new SqlDataAdapter("select yx_orderstart from yx_orderForm where yx_id="+order_id+"",Exsql.con);
        DataSet ds1 = new DataSet();
        da1.Fill(ds1);
        if (ds1.Tables[0].Rows.Count > 0 && ds1.Tables[0].Rows[0]["yx_orderstart"].ToString()=="0"){Exsql.Executesql("update yx_orderForm set yx_orderstart=1 where yx_id="+order_id+"");}
        // With no login cookie, Show_Msg shows a message and Response.End stops the page, so
        // userid is never read.
        if (Request.Cookies[ProductCMS.GetCookieName()] == null)
        {
            DrabeTra.DrabeTra_fc.Show_Msg("请先登录", "../index.html");
            Response.End();
        }
        else
        {
            // A cookie without CH_userid gives 0.
            userid = Convert.ToInt32(Request.Cookies[ProductCMS.GetCookieName()].Values["CH_userid"]);
        }

        // Any non-empty usertype value turns on the seller view. The value itself is never
        // checked.
        if (Request["usertype"] != null && Request["usertype"] != "")
        {
            usertype = 1;//卖家
        }
        else
        {
            usertype = 0;
        }
        string action="";
        if(Request["action"]!=null&&Request["action"]!="")
        {
            action = Request["action"];
            // The close sets status 6 only when the current user is one of the order's two
            // parties. It runs before the row is loaded, so the same response already shows the
            // closed state.
            if(action=="close")
            {
                Exsql.YX_ExecSql("update yx_orderForm set yx_orderstart=6 where yx_id="+order_id+" and (yx_userid="+userid+" or yx_reuserid="+userid+")");
            }
        }
        string jyfsValue = jyfs();
        string YX_zt = "";
        // The select text is not run directly. It is passed as the 500-character @str input to the
        // ShowSql procedure, and the first returned table holds the order row.
        string sqltxt = "select * from YX_OrderForm where yx_id=" + order_id + "";


        YX_sql.YX_ProceducreParameter[] parmnb = new YX_sql.YX_ProceducreParameter[1];
        parmnb[0].L_dbtPType = SqlDbType.VarChar;
        parmnb[0].L_iPSize = 500;
        parmnb[0].L_obPValue = sqltxt;
        parmnb[0].L_pdDirection = ParameterDirection.Input;
        parmnb[0].L_strPName = "@str";

        DataSet Yx_ds = Exsql.YX_PROCEDURE_DataSet("ShowSql", parmnb);        
        DataTable ds = Yx_ds.Tables[0];



        StringBuilder sb = new StringBuilder();
        string CZTS = "";
        string YX_ztv = "";
        string YX_yjfs = "";
        if (ds.Rows.Count > 0)
        {
            DataRow row = ds.Rows[0];
            // The unit price is yx_sumprice / yx_sumcount, so 30 / 3 gives 10. A count of 0 gives
            // Infinity, or NaN when the price is also 0, because the division is done in double.
            sb.Append("<TABLE width='100%' height=269 border=0 cellPadding=0 cellSpacing=0>"
 + "<TBODY>"
+ "<TR>"
 + "<TD align=right width=100 class=tdhead>商品名称：</TD>"
+ "<TD width=400 class=tdhead><A href=../../ShowProduct.aspx?YX_MID=" + row["yx_proid"] + ">" + row["yx_proname"] + "</A></TD></TR>"
+ "<TR>"
 + "<TD align=right class=tdhead>订单编号：</TD>"
+ "<TD class=tdhead>" + row["yx_orderformid"] + "</TD></TR>"
+ "<TR>"
+ "<TD align=right class=tdhead>交易类型：</TD>"
+ "<TD class=tdhead>" + jyfsValue + "</TD></TR>"

+ "<TR>"
+ "<TD align=right class=tdhead>商品总价：</TD>"
+ "<TD class=tdhead>" + row["yx_sumprice"] + " 元(商品单价" + Convert.ToDouble(row["yx_sumprice"]) / Convert.ToDouble(row["yx_sumcount"]) + "元,商品数量 " + row["yx_sumcount"] + " 个)</TD></TR>"
+ "<TR id=trAdj1 style=DISPLAY: none>" 
+ "<TD align=right class=tdhead>调整金额：</TD>"
+ "<TD class=tdhead>0.00 元 </TD></TR>");
            // Type 2 is labelled express (快递). Any other value is labelled ordinary post (平邮).
            if (Convert.ToInt32(row["yx_dgoodsType"]) == 2)
            {
                YX_yjfs = "快递";
            }
            else
            {
                YX_yjfs = "平邮";
            }
            // The amount due is the goods total plus postage, so 30 + 8 gives 38.
            sb.Append("<TR id=trMailFee style=DISPLAY: block>" 
+ "<TD align=right class=tdhead>邮寄费用：</TD>"
           + "<TD class=tdhead>"+YX_yjfs+"&nbsp;"+row["yx_dgoodsprice"]+" 元 </TD></TR>"
+ "<TR>"
+ "<TD align=right class=tdhead>应付金额：</TD>" 
+ "<TD class=tdhead>" + (Convert.ToDouble(row["yx_sumprice"]) + Convert.ToDouble(row["yx_dgoodsprice"])) + "　元  </TD></TR>");
            // The buyer view shows the seller's details, taken from yx_userid. The seller view
            // shows the buyer's details, taken from yx_reuserid.
            if (usertype == 0)
            {
                    sb.Append("<TR>"
                     + "<TD align=right class=tdhead>卖家信息：</TD>"
                     + "<TD lass=tdhead class=tdhead>" + userinfo(Convert.ToInt32(row["yx_userid"])) + "<A href=# target=_blank>联系对方</A></TD></TR>");
            }
            else
            {
                    sb.Append("<TR>"
                    + "<TD align=right class=tdhead>买家信息：</TD>"
                    + "<TD lass=tdhead class=tdhead>" + userinfo(Convert.ToInt32(row["yx_reuserid"])) + "<A href=# target=_blank>联系对方</A></TD></TR>");
            }
	
            // Resets the shared connection after the userinfo reader and before zxzf/zxzf2 open
            // their own readers on it.
            Exsql.Close();
            Exsql.Open();
              // Each delivery field the buyer filled in is HTML-encoded before it is added to the
              // page.
              sb.Append("<TR id=trRecvAddr style=DISPLAY: block>" 
                + "<TD align=right class=tdhead>收货信息：</TD>"
                                            + "<TD class=tdhead><SPAN class=fontOrange \r\n            style=FONT-SIZE: 12px>" 
                                              + "【提醒：收货信息为买家自己填写】<BR></SPAN>" + HttpUtility.HtmlEncode(row["yx_rgoodsuser"]) + "&nbsp;&nbsp;" 
                                                         + HttpUtility.HtmlEncode(row["yx_rgoodsaddr"]) + "(" + HttpUtility.HtmlEncode(row["yx_rgoodscode"]) + ")<BR>"
                                                        + HttpUtility.HtmlEncode(row["yx_userpromoble"]) + "&nbsp;&nbsp;"
                                                         + HttpUtility.HtmlEncode(row["yx_userpromoble"]) + "&nbsp;&nbsp;</TD></TR>" );
                    sb.Append(" </TBODY></TABLE>");
          // Both views start with the order date. The buyer view then gets zxzf's payment actions
          // and the seller view gets zxzf2's seller actions, both keyed by the product's trade
          // mode and the current status.
          if (usertype == 0)
            {
                CZTS = "<tr><td bgcolor='#FFFFFF'>&nbsp;您已经在 " + row["yx_orderdate"] + " 下单.</td></tr>";
                CZTS += zxzf(Convert.ToInt32(row["yx_proid"]), Convert.ToInt32(row["yx_orderstart"]), row["yx_zfborderid"].ToString());
            }
            else
            {
                CZTS = "<tr><td bgcolor='#FFFFFF'>&nbsp;下单日期 " + row["yx_orderdate"] + " .</td></tr>";
                CZTS += zxzf2(Convert.ToInt32(row["yx_proid"]), Convert.ToInt32(row["yx_orderstart"]), row["yx_zfborderid"].ToString());
            }
            CZTS += "<tr><td bgcolor='#FFFFFF'  align=left class=tdhead>订单流程(红色表示已执行的流程):<br>";
            // Status 1 means awaiting payment, 2 paid, 3 shipped, and 4 or 5 complete. Any other
            // value, including 6 from a close, is shown as closed. Steps already done are listed
            // in red, and both views get the same text.
            if (Convert.ToInt32(row["yx_orderstart"]) == 1)
            {
                YX_ztv = "";
                if (usertype == 1)
                {
                    YX_ztv += "×等待买家付款<br>";
                }
                else
                {
                    YX_ztv += "×等待买家付款<br>";
                }
                YX_ztv += "×等待卖家发货<br>×等待买家确认<br>×交易完成<br>";
                YX_zt = "等待买家付款";
            }
            else if (Convert.ToInt32(row["yx_orderstart"]) == 2)
            {
                YX_ztv = "<div style='color:#ff0000;font-size:14px'>√买家已付款</div>";
                if (usertype == 1)
                {
                    YX_ztv += "×等待卖家发货<br>";
                }
                else
                {
                    YX_ztv += "×等待卖家发货<br>";
                }
                YX_ztv += "×等待买家确认<br>×交易完成<br>";

                YX_zt = "等待卖家发货";
            }
            else if (Convert.ToInt32(row["yx_orderstart"]) == 3)
            {
                YX_ztv = "<div style='color:#ff0000;font-size:14px'>√买家已付款<br>√卖家已发货</div>";
                if (usertype == 1)
                {
                    YX_ztv += "×等待买家确认<br>";
                }
                else
                {
                    YX_ztv += "×等待买家确认<br>";
                }
                YX_zt = "等待买家确认";
                YX_ztv += "×交易完成<br>";
            }
            else if (Convert.ToInt32(row["yx_orderstart"]) == 4)
            {
                YX_ztv = "<div style='color:#ff0000;font-size:14px'>√买家已付款<br>√卖家已发货<br>√买家已确认收货<br>√交易完成</div>";
                YX_zt = "交易完成";
            }
            else if(Convert.ToInt32(row["yx_orderstart"]) == 5)
            {
                // Status 5 ticks every step and marks only completion in red.
                YX_ztv += "√等待买家付款<br>√等待卖家发货<br>√等待买家确认<br>";
                YX_ztv += "<div style='color:#ff0000;font-size:14px'>√交易完成</div><br>";
                YX_zt = "交易完成";
            }else
            {
               YX_ztv += "<div align=center style='color:#ff6600;font-size:14px'>√交易已关闭</a><br>";
               YX_zt = "交易已关闭";
            }
            CZTS += YX_ztv + "</td></tr>";

            // The close link is offered only while payment is pending. It points back to this page
            // with action=close, which the handler above acts on.
            if (Convert.ToInt32(row["yx_orderstart"]) == 1)
            {
                CZTS += "<tr><td><a href=Pay_state_info.aspx?YX_ID=" + order_id + "&YX_proID=" + product_id + "&action=close>关闭交易</a></td></tr>";
            }
        }
        else
        {
            // An unknown order id shows an error message and ends the response before the template
            // is built.
            DrabeTra.DrabeTra_fc.Show_Msg("参数错误");
            Response.End();
        }

        string s = "";
        StringBuilder sbnew = new StringBuilder();

        // Loads the Pay_state_info template for the current template id and runs the article and
        // product CMS tag passes. The three order placeholders are filled only after those passes,
        // so the built HTML never goes through them. The skin placeholder is replaced last.
        DrabeTra_CMS YXC = new DrabeTra_CMS();
       RALTAFEN.Pages.ArticleCMS web = new RALTAFEN.Pages.ArticleCMS();
        s = YXC.GetMob("Pay_state_info", YXC.TemplateID());
        s = web.GetUserTag(s);
        s = web.ReplaceHtmlTag(s);
        s = YXC.GetUserTag(s);
        s = YXC.ReplaceHtmlTag(s);
        s = YXC.GetStaticTag(s);
        s = s.Replace("{$YX_OrderInfo$}", sb.ToString());
        s = s.Replace("{$YX_czts$}", CZTS);
        s = s.Replace("{$Hope_Jyzt$}", YX_zt);
        sbnew.Append(s);
        sbnew.Replace("{$Hope_Skin$}", YXC.SitSkinName());
        Response.Write(sbnew.ToString());
    }
    /// <summary>
    /// Reads yx_jyfs for the request's product id. Modes 1–3 get their own labels, and every other
    /// value, including 4, gets the online-payment label.
    /// </summary>
    public string jyfs()
    {
        int jyfsnum = Exsql.YX_Execint("select yx_jyfs from yx_product where yx_id=" + product_id + "");
        string jyfs_str = "";
        if (jyfsnum == 1) { jyfs_str += "款到发货"; }
        else if (jyfsnum == 2) { jyfs_str += "货到付款"; }
        else if (jyfsnum == 3) { jyfs_str += "见商品详情描述"; }
        else { jyfs_str += "支付宝支付"; }
        return jyfs_str;
    }
    /// <summary>
    /// Builds the buyer's action row. If the product row is missing, the mode stays 0 and only the
    /// payment-service reminder is shown. Mode 4 gives a button by status: 1 links to the local
    /// StandardPay page with the order and product ids, 2 to the trade detail page, 3 to confirm
    /// receipt, and anything else to a completed-trade link, all keyed by yx_zfborderid.
    /// </summary>
    public string zxzf(int proid,int start,string zfborderid)
    {
        string jyfs_sql = "select yx_jyfs from yx_product where yx_id=" + proid + "";
        int jyfs_num = 0;
        SqlDataReader dr = Exsql.Re_dr(jyfs_sql);
        if (dr.Read())
        {
            jyfs_num = Convert.ToInt32(dr[0]);
        }
        dr.Close();
        dr.Dispose();
        string str = "";
        if (jyfs_num == 4)
        {
            if (start == 1)
            {

                str += "<tr><td bgcolor=#FFFFFF><div class='font14 b' style='BACKGROUND: url(../images/pay_btn_show.gif) no-repeat center 50%; COLOR: #fff; PADDING-TOP: 20px; HEIGHT: 25px; TEXT-ALIGN: center'><a href=../Alipay/StandardPay.aspx?yx_id=" + order_id + "&YX_proID=" + product_id + " target=_blank>现在去支付</a></div></td></tr>";
            }
            else if (start == 2)
            {
                str += "<tr><td bgcolor=#FFFFFF><div class='font14 b' style='BACKGROUND: url(../images/pay_btn_show.gif) no-repeat center 50%; COLOR: #fff; PADDING-TOP: 20px; HEIGHT: 25px; TEXT-ALIGN: center'><a href=https://www.alipay.com/trade/query_trade_detail.htm?trade_no=" + zfborderid + " target=_blank>查看</a></div></td></tr>";
            }
            else if (start == 3)
            {
                str += "<tr><td bgcolor=#FFFFFF><div class='font14 b' style='BACKGROUND: url(../images/pay_btn_show.gif) no-repeat center 50%; COLOR: #fff; PADDING-TOP: 20px; HEIGHT: 25px; TEXT-ALIGN: center'><a href=https://www.alipay.com/trade/dealing_got_products.htm?trade_no=" + zfborderid + " target=_blank>确认收货</a></div></td></tr>";
            }
            else
            {
                str += "<tr><td bgcolor=#FFFFFF><div class='font14 b' style='BACKGROUND: url(../images/pay_btn_show.gif) no-repeat center 50%; COLOR: #fff; PADDING-TOP: 20px; HEIGHT: 25px; TEXT-ALIGN: center'><a href=https://www.alipay.com/trade/query_trade_detail.htm?trade_no=" + zfborderid + " target=_blank>交易完成</a></div></td></tr>";
            }
        }
        else
        {
            str += "<tr><td bgcolor=#FFFFFF><img src=../images/warning_mini.jpg>提醒：网络交易有风险，推荐您使用支付宝进行交易！</td></tr>";
        }
        return str;
    }
    /// <summary>
    /// Builds the seller's action row with the same mode lookup as zxzf. For mode 4, status 1 shows
    /// a waiting-for-payment label, 2 the ship-goods link, 3 a view link and 4 the completed link.
    /// Statuses 5 and 6 return an empty string.
    /// </summary>
    public string zxzf2(int proid, int start, string zfborderid)
    {
        string jyfs_sql = "select yx_jyfs from yx_product where yx_id=" + proid + "";
        int jyfs_num = 0;
        SqlDataReader dr = Exsql.Re_dr(jyfs_sql);
        if (dr.Read())
        {
            jyfs_num = Convert.ToInt32(dr[0]);
        }
        dr.Close();
        dr.Dispose();
        string str = "";
        if (jyfs_num == 4)
        {
             if (start == 1)
             {
             str += "<tr><td bgcolor=#FFFFFF><div class='font14 b' style='BACKGROUND: url(../images/pay_btn_show.gif) no-repeat center 50%; COLOR: #fff; PADDING-TOP: 20px; HEIGHT: 25px; TEXT-ALIGN: center'><a href=#  target=_blank>等待买家付款</a></div></td></tr>";
             }
             else if (start == 2)
            {
                str += "<tr><td bgcolor=#FFFFFF><div class='font14 b' style='BACKGROUND: url(../images/pay_btn_show.gif) no-repeat center 50%; COLOR: #fff; PADDING-TOP: 20px; HEIGHT: 25px; TEXT-ALIGN: center'><a href=https://www.alipay.com/trade/seller_send_goods.htm?trade_no=" + zfborderid + " target=_blank>点击发货</a></div></td></tr>";
            }
            else if (start == 3)
            {
                str += "<tr><td bgcolor=#FFFFFF><div class='font14 b' style='BACKGROUND: url(../images/pay_btn_show.gif) no-repeat center 50%; COLOR: #fff; PADDING-TOP: 20px; HEIGHT: 25px; TEXT-ALIGN: center'><a href=https://www.alipay.com/trade/query_trade_detail.htm?trade_no=" + zfborderid + " target=_blank>查看</a></div></td></tr>";
            }
            else if (start == 4)
            {
                str += "<tr><td bgcolor=#FFFFFF><div class='font14 b' style='BACKGROUND: url(../images/pay_btn_show.gif) no-repeat center 50%; COLOR: #fff; PADDING-TOP: 20px; HEIGHT: 25px; TEXT-ALIGN: center'><a href=https://www.alipay.com/trade/query_trade_detail.htm?trade_no=" + zfborderid + " target=_blank>交易完成</a></div></td></tr>";
            }
        }
        else
        {
            str += "<tr><td bgcolor=#FFFFFF><img src=../images/warning_mini.jpg>提醒：网络交易有风险，推荐您使用支付宝进行交易！</td></tr>";
        }
        return str;
    }
    /// <summary>
    /// Returns "name(yx_userqq)" plus the markup from dis_userQQ when yx_userqq is non-empty. That
    /// value is parsed as Int64, so non-numeric text throws FormatException. An unknown user id
    /// gives an empty string.
    /// </summary>
    public string userinfo(int yx_userid)
    {
        DrabeTra_CMS YXC = new DrabeTra_CMS();
        string info_sql = "select yx_user,yx_userqq from yx_userinfo where yx_userid=" + yx_userid + "";
        SqlDataReader dr = Exsql.Re_dr(info_sql);
        string userinfo = "";
        if (dr.Read())
        {
            userinfo += dr["yx_user"].ToString();
            userinfo += "(" + dr["yx_userqq"].ToString() + ")";
            if (dr["yx_userqq"].ToString() != null && dr["yx_userqq"].ToString() != "")
            {
                userinfo += YXC.dis_userQQ(Convert.ToInt64(dr["yx_userqq"]));
            }
        }
        dr.Close();
        return userinfo;
    }
}
