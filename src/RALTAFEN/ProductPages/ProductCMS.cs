/*
 * Gives the login cookie's name from appSettings. The login page stores the member id under it.
 */
using System.Configuration;

namespace RALTAFEN.ProductPages
{
    public class ProductCMS
    {
        /// <summary>
        /// 登录Cookie的名称
        /// </summary>
        public static string GetCookieName()
        {
            return ConfigurationManager.AppSettings["CookieName"];
        }
    }
}
