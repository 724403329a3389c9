/*
 * Lets a member who has passed the password-question step, which left the user name in
 * Session["tempuser"], set a new password with Action=Save. Otherwise it shows the FindPass2
 * template. The skin tag is replaced last, so it is filled inside every fragment.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Data.SqlClient;
public partial class VipUser_FindPass2 : System.Web.UI.Page
{
    DrabeTra.YX_sql Exsql = new DrabeTra.YX_sql();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session["tempuser"] == null)
        {
            // Redirect ends the request here, so a visitor without that session value reaches
            // neither the save nor the page.
            Response.Redirect("Yx_FindPass.aspx");
        }
        if (Request["Action"] == "Save")
        {
            this.SavePass();
        }
        string s = "";
        StringBuilder sb = new StringBuilder();

        DrabeTra.DrabeTra_CMS YXC = new DrabeTra.DrabeTra_CMS();
        s = YXC.GetMob("FindPass2", YXC.TemplateID());
        s = YXC.GetUserTag(s);
        s = YXC.ReplaceHtmlTag(s);
        s = YXC.GetStaticTag(s);
        sb.Append(s);
        sb.Replace("{$Hope_Skin$}", YXC.SitSkinName());
        Response.Write(sb.ToString());
    }
    /// <summary>
    /// 设置新密码
    /// </summary>
    private void SavePass()
    {
        if (Request["newpass"] == null || Request["newpass"] == "")
        {
            DrabeTra.DrabeTra_fc.Show_Msg("请输入新密码");
            // Ending the response keeps the template page from being written after the alert.
            Response.End();
        }
        this.Exsql.Open();
        string sqltxt = "UPDATE YX_UserInfo SET YX_UserPwd=@YX_UserPwd WHERE YX_User=@YX_User";
        SqlCommand cmd = new SqlCommand(sqltxt, Exsql.con);
        cmd.Parameters.Add(new SqlParameter("@YX_UserPwd", SqlDbType.VarChar, 50));
        cmd.Parameters.Add(new SqlParameter("@YX_User", SqlDbType.VarChar, 50));
        cmd.Parameters[0].Value = Request["newpass"];//新密码
        cmd.Parameters[1].Value = Session["tempuser"];//用户名
        cmd.ExecuteNonQuery();
        Exsql.Close();
        // Removing the value means the question step must be passed again before another change.
        Session.Remove("tempuser");
        DrabeTra.DrabeTra_fc.Show_Msg("密码已修改，请用新密码登录", "index.html");
        Response.End();
    }
}
