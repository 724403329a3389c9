/*
 * Checks the posted name and password against YX_UserInfo. On a match it stores the user name in
 * the session and the member id in the login cookie, then redirects to the orders page. Otherwise
 * it writes an alert that goes back.
 */
using System;
using System.Data;
using System.Web;
using System.Data.SqlClient;
using RALTAFEN.ProductPages;
public partial class VipUser_Yx_Login : System.Web.UI.Page
{
    DrabeTra.YX_sql Exsql = new DrabeTra.YX_sql();

    protected void Page_Load(object sender, EventArgs e)
    {
        this.Exsql.Open();
        string sqltxt = "SELECT * FROM YX_UserInfo WHERE YX_User=@YX_User and YX_UserPwd=@YX_UserPwd";
        SqlCommand cmd = new SqlCommand(sqltxt, Exsql.con);
        cmd.Parameters.Add(new SqlParameter("@YX_User", SqlDbType.VarChar, 50));
        cmd.Parameters.Add(new SqlParameter("@YX_UserPwd", SqlDbType.VarChar, 50));
        cmd.Parameters[0].Value = Request["vipuser"];//用户名
        cmd.Parameters[1].Value = Request["password"];//密码
        // CloseConnection makes closing the reader also close the connection. The reader is closed
        // before Redirect because Redirect ends the request.
        SqlDataReader objSqlDataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
        if (objSqlDataReader.Read())
        {
            Session["username"] = objSqlDataReader["YX_User"].ToString();
            Response.Cookies[ProductCMS.GetCookieName()]["CH_userid"] = objSqlDataReader["YX_UserID"].ToString();
            objSqlDataReader.Close();
            Response.Redirect("Yx_VipOder.aspx");
        }
        objSqlDataReader.Close();
        DrabeTra.DrabeTra_fc.Show_Msg("用户名或密码错误");
    }
}
