/*
 * Writes an alert script into the current response, then either goes back in browser history or
 * loads the given url. Callers end the response when nothing else should follow.
 */
using System.Web;

namespace DrabeTra
{
    public class DrabeTra_fc
    {
        /// <summary>
        /// 提示信息后返回上一页
        /// </summary>
        public static void Show_Msg(string msg)
        {
            HttpContext.Current.Response.Write("<script>alert('" + msg + "');history.back();</script>");
        }

        /// <summary>
        /// 提示信息后转到url
        /// </summary>
        public static void Show_Msg(string msg, string url)
        {
            HttpContext.Current.Response.Write("<script>alert('" + msg + "');location.href='" + url + "';</script>");
        }
    }
}
