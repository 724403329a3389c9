using DrabeTra;

namespace RALTAFEN.Pages
{
    /// <summary>
    /// 文章模块的模板
    /// </summary>
    public class ArticleCMS : DrabeTra_CMS
    {
    }
}
