-- The member centre's database (SQL Server, collation Chinese_PRC_CI_AS)
CREATE TABLE YX_UserInfo (
    YX_UserID int PRIMARY KEY,
    YX_User varchar(50) NOT NULL,
    YX_UserPwd varchar(50),
    YX_UserPwdQuestion varchar(100),
    YX_UserAnswer varchar(100),
    YX_UserQQ varchar(20)
);
CREATE TABLE YX_Product (
    YX_ID int PRIMARY KEY,
    YX_Jyfs int -- 交易类型: 1 款到发货, 2 货到付款, 3 见商品详情描述, 4 支付宝支付
);
-- YX_OrderStart: 0 新订单, 1 等待买家付款, 2 已付款, 3 已发货, 4/5 交易完成, 6 已关闭
CREATE TABLE YX_OrderForm (
    YX_ID int PRIMARY KEY,
    YX_OrderFormID varchar(50),
    YX_ProID int,
    YX_ProName varchar(100),
    YX_SumPrice decimal(18, 2),
    YX_SumCount int,
    YX_DGoodsType int, -- 2 快递, else 平邮
    YX_DGoodsPrice decimal(18, 2),
    YX_UserID int, -- the seller
    YX_ReUserID int, -- the buyer
    YX_OrderUser varchar(50), -- the buyer's member name
    YX_RGoodsUser varchar(50),
    YX_RGoodsAddr varchar(200),
    YX_RGoodsCode varchar(20),
    YX_UserProMoble varchar(50),
    YX_OrderDate datetime,
    YX_OrderStart int,
    YX_ZfbOrderID varchar(50),
    YX_Ok int
);
CREATE TABLE YX_UserTag (
    YX_TagName varchar(50),
    YX_TagContent varchar(2000)
);
GO
CREATE PROCEDURE ShowSql @str varchar(500) AS EXEC(@str)
GO
