/*
 * Drives the site's pages end to end, posting forms as its own forms do and checking the returned
 * HTML. Tests first log in or pass the password question, because pages read the session carried
 * by the kept cookies. xUnit makes a new instance, and so a new cookie jar, for each test.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

// The site that ./run.sh test started, used over HTTP as a browser does (cookies kept), with db/sample.sql's rows.
// Rows that a test changes: order 7 and 8 (王五's), 王五's password; no other test reads them.
public class SiteTests
{
    readonly HttpClient browser = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
    {
        BaseAddress = new Uri("http://127.0.0.1:8080/")
    };

    /// <summary>
    /// Blocks on each task. HttpClient follows redirects by default, so a login returns the page it
    /// redirects to.
    /// </summary>
    string Get(string url) => browser.GetAsync(url).Result.Content.ReadAsStringAsync().Result;

    string Post(string url, params string[] form)
    {
        // Form arguments come in name, value pairs. An odd count leaves a last chunk of one item,
        // and f[1] throws.
        var fields = form.Chunk(2).Select(f => new KeyValuePair<string, string>(f[0], f[1]));
        return browser.PostAsync(url, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
    }

    string LogIn(string user, string password) => Post("Yx_Login.aspx", "vipuser", user, "password", password);

    string FindPass(string user, string question, string answer) =>
        Post("Yx_FindPass.aspx?Action=Select", "vipuser", user, "question", question, "Daan", answer);

    [Fact]
    public void LogIn_LeadsToTheMembersOrders()
    {
        string page = LogIn("张三", "123456");
        Assert.Contains("<th>单号</th>", page);
        Assert.Contains("D20261201001", page);
    }

    [Fact]
    public void MyOrders_ListsConfirmedOrdersNewestFirstWithTheirState()
    {
        LogIn("张三", "123456");
        string page = Get("Yx_VipOder.aspx");
        string[] newestFirst = { "D20261206001", "D20261205001", "D20261204001", "D20261203001", "D20261202001", "D20261201001" };
        // Order numbers are taken from cells whose markup ends in 'Center'>, and they must appear
        // in exactly this order.
        Assert.Equal(newestFirst, Regex.Matches(page, @"'Center'>(D\d+)<").Select(m => m.Groups[1].Value));
        // Each state is searched for in the rest of that order's row up to its </tr>. The row must
        // sit on one line, because . does not cross line breaks here.
        Assert.Contains("已处理", Regex.Match(page, "D20261201001</td>.*?</tr>").Value);
        Assert.Contains("未处理", Regex.Match(page, "D20261203001</td>.*?</tr>").Value);
        Assert.DoesNotContain("{$", page);
    }

    [Fact]
    public void OrderStatus_BuyerSeesTheOrderSellerAndPaymentLink()
    {
        LogIn("张三", "123456");
        string page = Get("Pay_state_info.aspx?YX_ID=2&YX_proID=1");
        Assert.Contains("陶瓷茶杯", page);
        Assert.Contains("D20261202001", page);
        Assert.Contains("交易类型：</TD><TD class=tdhead>支付宝支付", page);
        Assert.Contains("卖家信息：</TD><TD lass=tdhead class=tdhead>李四()", page);
        Assert.Contains("北京市海淀区一路1号(100080)", page);
        Assert.Contains("StandardPay.aspx?yx_id=2&YX_proID=1 target=_blank>现在去支付", page);
        Assert.Contains("href=Pay_state_info.aspx?YX_ID=2&YX_proID=1&action=close>关闭交易", page);
        Assert.DoesNotContain("{$", page);
    }

    [Fact]
    public void OrderStatus_SellerSeesTheBuyerAndTheSellersHint()
    {
        LogIn("李四", "654321");
        string page = Get("Pay_state_info.aspx?YX_ID=2&YX_proID=1&usertype=1");
        Assert.Contains("买家信息：</TD><TD lass=tdhead class=tdhead>张三(2345678901)<a href='tencent://message/?uin=2345678901", page);
        Assert.Contains("【提醒：收货信息为买家自己填写】<BR></SPAN>张三&lt;前台代收&gt;&nbsp;", page);
        Assert.Contains("target=_blank>等待买家付款</a>", page);
        Assert.DoesNotContain("现在去支付", page);
    }

    [Fact]
    public void CloseTrade_ClosesTheOrderAndKeepsItsTradeType()
    {
        LogIn("张三", "123456");
        // This member is not the order's buyer, so the close request must leave the order awaiting
        // payment.
        Assert.Contains("交易状态：等待买家付款", Get("Pay_state_info.aspx?YX_ID=8&YX_proID=2&action=close"));
        LogIn("李四", "654321");
        string page = Get("Pay_state_info.aspx?YX_ID=8&YX_proID=2");
        // The close link is read from the second member's page rather than built, so the test
        // follows whatever query that page carries.
        page = Get(Regex.Match(page, @"href=(\S+action=close)>关闭交易").Groups[1].Value);
        Assert.Contains("交易状态：交易已关闭", page);
        Assert.Contains("交易类型：</TD><TD class=tdhead>款到发货", page);
        Assert.DoesNotContain("关闭交易", page);
    }

    [Fact]
    public void FindPassword_RightAnswerLeadsToTheNewPasswordForm()
    {
        string page = FindPass("张三", "我的生日", "0101");
        Assert.Contains("action=\"FindPass2.aspx?Action=Save\"", page);
        Assert.DoesNotContain("{$", page);
    }

    [Fact]
    public void FindPassword_NewPasswordIsTheOneToLogInWith()
    {
        FindPass("王五", "我的宠物", "小白");
        // The question step has put the user into the session, so the save needs only the new
        // password.
        Assert.Contains("密码已修改", Post("FindPass2.aspx?Action=Save", "newpass", "xinmima"));
        Assert.Contains("用户名或密码错误", LogIn("王五", "wangwu"));
        Assert.Contains("<th>单号</th>", LogIn("王五", "xinmima"));
    }

    [Theory]
    [InlineData(1, 2, "等待买家付款", "×等待买家付款")]
    [InlineData(3, 1, "等待卖家发货", "√买家已付款</div>×等待卖家发货")]
    [InlineData(4, 1, "等待买家确认", "√卖家已发货</div>×等待买家确认")]
    [InlineData(5, 3, "交易完成", "√买家已确认收货<br>√交易完成</div>")]
    [InlineData(6, 3, "交易已关闭", "√交易已关闭")]
    public void OrderStatus_ShowsTheFlowOfTheOrdersState(int order, int product, string state, string flow)
    {
        LogIn("张三", "123456");
        string page = Get($"Pay_state_info.aspx?YX_ID={order}&YX_proID={product}");
        Assert.Contains("交易状态：" + state + "</h3>", page);
        Assert.Contains(flow, page);
        // The close link must appear exactly when the order awaits payment.
        Assert.Equal(state == "等待买家付款", page.Contains("关闭交易"));
    }

    [Fact]
    public void OrderStatus_NewOrderAwaitsPaymentWhenFirstSeen()
    {
        LogIn("张三", "123456");
        // Order 7 is not opened by any other test, so this is its first view.
        Assert.Contains("交易状态：等待买家付款", Get("Pay_state_info.aspx?YX_ID=7&YX_proID=2"));
    }

    [Fact]
    public void OrderStatus_OtherTradeTypeShowsItAndTheRiskHint()
    {
        LogIn("张三", "123456");
        string page = Get("Pay_state_info.aspx?YX_ID=1&YX_proID=2");
        Assert.Contains("交易类型：</TD><TD class=tdhead>款到发货", page);
        Assert.Contains("提醒：网络交易有风险", page);
        Assert.DoesNotContain("现在去支付", page);
    }

    [Fact]
    public void ErrorPaths_SayWhatWentWrong()
    {
        // This test's browser has not logged in yet, so the status page must ask for a login.
        Assert.Contains("alert('请先登录');location.href='../index.html'", Get("Pay_state_info.aspx?YX_ID=2&YX_proID=1"));
        Assert.Contains("用户名或密码错误", LogIn("张三", "wrong"));
        Assert.Contains("帐号错误或提示问题不对", FindPass("张三", "我的生日", "1231"));
        LogIn("张三", "123456");
        // An order id with no row gives the parameter error.
        Assert.Contains("alert('参数错误')", Get("Pay_state_info.aspx?YX_ID=99&YX_proID=1"));
        FindPass("张三", "我的生日", "0101");
        // After a right answer the session holds the user, so the empty password reaches
        // SavePass's check rather than the redirect.
        Assert.Contains("请输入新密码", Post("FindPass2.aspx?Action=Save", "newpass", ""));
    }
}
