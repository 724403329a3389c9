/*
 * Runs the first step of password recovery and always renders the Yx_FindPass template. When
 * Action=Select, FindPass looks up a user whose name, question and answer all match the posted
 * vipuser, question and Daan values. On a match it saves the name in Session["tempuser"] and
 * redirects to FindPass2.aspx, which ends the response before the template is written. Otherwise
 * it shows a message and the template follows. Button1_Click rejects a blank question using
 * ClearInputString.
 */
using System;
using System.Data;
using System.Linq;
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
using DrabeTra;
public partial class VipUser_Yx_FindPass : System.Web.UI.Page
{
    DrabeTra.YX_sql Exsql = new DrabeTra.YX_sql();

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request["Action"] == "Select")
        {
            this.FindPass();
        }
        string s="";
        StringBuilder sb = new StringBuilder();

            DrabeTra.DrabeTra_CMS YXC = new DrabeTra.DrabeTra_CMS();
            s = YXC.GetMob("Yx_FindPass", YXC.TemplateID());
            s = YXC.GetUserTag(s);
            s = YXC.ReplaceHtmlTag(s);
            s = YXC.GetStaticTag(s);
            sb.Append(s);
            sb.Replace("{$Hope_Skin$}", YXC.SitSkinName());
            Response.Write(sb.ToString());
            
    }

    protected void Button1_Click(object sender, EventArgs e)
    {

        // The max length equals the input length, so nothing is cut off. The result is empty when
        // the question is null, empty, or made only of characters the cleaner removes, so "  '<>"
        // gives "".
        if (ClearInputString(Request["question"], (Request["question"] ?? "").Length) == "")
        {
            Response.Write("<script>alert('请输入找回密码的提示问题！');history.back(-1);</script>");
            Response.End();
        }
    }

    /// <summary>
    /// Trims the input, cuts it to maxlength, drops double quotes, spaces, '&lt;' and '&gt;', keeps
    /// '!' and '=', and then removes apostrophes. For example, ' a "b"=c ' becomes "ab=c". Null or
    /// empty input gives "".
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
    /// <summary>
    /// 判断用户是否存在
    /// </summary>
    private void FindPass()
    {
        try
        {
            // If opening fails, the error is written but the method goes on. The query then fails,
            // and its catch ends the response.
            this.Exsql.Open();
        }
        catch (Exception ce)
        {
            Response.Write("数据库连接失败!<br>" + ce.Message);
        }
        string sqltxt = "SELECT * FROM YX_UserInfo WHERE YX_User=@YX_User and YX_UserPwdQuestion=@YX_UserPwdQuestion and YX_UserAnswer=@YX_UserAnswer";
        SqlDataReader objSqlDataReader = null;
        SqlCommand cmd = new SqlCommand(sqltxt, Exsql.con);
        cmd.Parameters.Add(new SqlParameter("@YX_User", SqlDbType.VarChar, 50));
        cmd.Parameters.Add(new SqlParameter("@YX_UserPwdQuestion", SqlDbType.VarChar, 100));
        cmd.Parameters.Add(new SqlParameter("@YX_UserAnswer", SqlDbType.VarChar, 100));
        cmd.Parameters[0].Value = Request["vipuser"];//用户名
        cmd.Parameters[1].Value = Request["question"];//问题
        cmd.Parameters[2].Value = Request["Daan"];//答案
        try
        {
            // CloseConnection makes closing the reader also close Exsql.con.
            objSqlDataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }
        catch (Exception ce)
        {
            Response.Write("查询用户信息时出错！<br>" + ce.Message);
            Response.End();
        }

        // Reached only when ExecuteReader succeeded, because its catch calls Response.End.
        if (objSqlDataReader.Read())
        {
            // Saves the first matching row's YX_User value for the next recovery step. The reader
            // is closed before Redirect ends the response.
            Session["tempuser"] = objSqlDataReader["YX_User"].ToString();
            objSqlDataReader.Close();
            Response.Redirect("FindPass2.aspx");
        }
        else
        {
            DrabeTra.DrabeTra_fc.Show_Msg("帐号错误或提示问题不对，请仔细填写");
        }
        objSqlDataReader.Close();
    }

}
