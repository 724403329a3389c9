/*
 * Builds pages from HTML template files under ~/Template/<template id>/ by replacing {$...$} tags
 * with fragments, database rows and appSettings values. A page loads its template with GetMob,
 * then passes the text through GetUserTag, ReplaceHtmlTag and GetStaticTag in turn. Each step only
 * sees the text it is given, so tags brought in by the Head or Foot fragments are filled only by
 * the steps after ReplaceHtmlTag.
 */
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Web;

namespace DrabeTra
{
    /// <summary>
    /// 模板: src/Template/模板ID/名称.html and their tags {$...$}
    /// </summary>
    public class DrabeTra_CMS
    {
        public string TemplateID()
        {
            return ConfigurationManager.AppSettings["TemplateID"];
        }

        public string SitSkinName()
        {
            return ConfigurationManager.AppSettings["SkinName"];
        }

        public string GetMob(string name, string templateId)
        {
            // The path is built from the template id and name; for example, name Head with
            // template id t1 reads ~/Template/t1/Head.html. A missing file makes ReadAllText
            // throw.
            return File.ReadAllText(HttpContext.Current.Server.MapPath("~/Template/" + templateId + "/" + name + ".html"));
        }

        /// <summary>
        /// 自定义标签 {$名称$}, from YX_UserTag
        /// </summary>
        public string GetUserTag(string s)
        {
            YX_sql Exsql = new YX_sql();
            SqlDataReader dr = Exsql.Re_dr("select YX_TagName,YX_TagContent from YX_UserTag");
            while (dr.Read())
            {
                // Each row replaces every occurrence of its own tag. If a row's content holds
                // another tag, that tag is filled only when a later row names it.
                s = s.Replace("{$" + dr["YX_TagName"] + "$}", dr["YX_TagContent"].ToString());
            }
            dr.Close();
            Exsql.Close();
            return s;
        }

        public string ReplaceHtmlTag(string s)
        {
            s = s.Replace("{$Hope_Head$}", GetMob("Head", TemplateID()));
            return s.Replace("{$Hope_Foot$}", GetMob("Foot", TemplateID()));
        }

        public string GetStaticTag(string s)
        {
            s = s.Replace("{$Hope_SiteName$}", ConfigurationManager.AppSettings["SiteName"]);
            return s.Replace("{$Hope_SiteUrl$}", ConfigurationManager.AppSettings["SiteUrl"]);
        }

        public string dis_userQQ(long qq)
        {
            return "<a href='tencent://message/?uin=" + qq + "&Menu=yes' target=_blank>QQ交谈</a>";
        }
    }
}
