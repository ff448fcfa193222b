-- FenteVia 本地数据库 FenteVia.db 的建库脚本，库文件不存在时由 DBManage 执行一次。
-- tb_settlement(交接班) 与 tb_user_new(操作员) 由启动时的 LogoWin 建立和升级。

-- 参数：model 为参数名
CREATE TABLE tb_param (
    model TEXT PRIMARY KEY,
    val   TEXT NOT NULL DEFAULT ''
);

-- 参数描述：交易状态(status)、付款方式(paymenttype) 的代码与名称
CREATE TABLE tb_paramdes (
    model TEXT NOT NULL,
    val   TEXT NOT NULL,
    des   TEXT NOT NULL DEFAULT '',
    PRIMARY KEY (model, val)
);

-- 商户：qdbs '0' 通用商户，'1' 单品商户；下载密钥时填写
CREATE TABLE tb_merchant (
    qdbs     TEXT PRIMARY KEY,
    bankflag TEXT NOT NULL DEFAULT '',
    merno    TEXT NOT NULL DEFAULT '',
    merna    TEXT NOT NULL DEFAULT '',
    termno   TEXT NOT NULL DEFAULT '',
    termkey  TEXT NOT NULL DEFAULT ''
);

-- 单品营销商品，price 单位分，status '1' 有效
CREATE TABLE tb_goods (
    goods_id       TEXT PRIMARY KEY,
    goods_category TEXT NOT NULL DEFAULT '',
    goods_name     TEXT NOT NULL DEFAULT '',
    price          INTEGER NOT NULL DEFAULT 0,
    barcode        TEXT NOT NULL DEFAULT '',
    body           TEXT NOT NULL DEFAULT '',
    status         TEXT NOT NULL DEFAULT '1'
);

-- 交易流水：sysno 为本地流水号(yyyyMMddHHmmssfff)；transid 1 收款 2 退款 3 撤销 4 查询；
-- transidchild 为 POS 交易类型(扫码交易为空)；金额单位分；updatetime 为 yyyy-MM-dd HH:mm:ss
CREATE TABLE tb_maintrans (
    sysno        TEXT PRIMARY KEY,
    origsysno    TEXT NOT NULL DEFAULT '',
    transid      TEXT NOT NULL DEFAULT '',
    transidchild TEXT NOT NULL DEFAULT '',
    appnameid    TEXT NOT NULL DEFAULT '',
    merno        TEXT NOT NULL DEFAULT '',
    termno       TEXT NOT NULL DEFAULT '',
    bankflag     TEXT NOT NULL DEFAULT '',
    termsn       TEXT NOT NULL DEFAULT '',
    senddate     TEXT NOT NULL DEFAULT '',
    accountno    TEXT NOT NULL DEFAULT '',
    orderamount  TEXT NOT NULL DEFAULT '0',
    refundamount TEXT NOT NULL DEFAULT '0',
    paymenttype  TEXT NOT NULL DEFAULT '',
    orderno      TEXT NOT NULL DEFAULT '',
    backorderno  TEXT NOT NULL DEFAULT '',
    backcode     TEXT NOT NULL DEFAULT '',
    backmsg      TEXT NOT NULL DEFAULT '',
    backdate     TEXT NOT NULL DEFAULT '',
    payamount    TEXT NOT NULL DEFAULT '0',
    feeamt       TEXT NOT NULL DEFAULT '0',
    printtimes   TEXT NOT NULL DEFAULT '0',
    userid       TEXT NOT NULL DEFAULT '',
    updatetime   TEXT NOT NULL DEFAULT '',
    posjson      TEXT NOT NULL DEFAULT ''
);

-- 单品营销订单，金额单位分
CREATE TABLE tb_orderinfo (
    sysno        TEXT PRIMARY KEY,
    senddate     TEXT NOT NULL DEFAULT '',
    activityname TEXT NOT NULL DEFAULT '',
    amount       TEXT NOT NULL DEFAULT '0',
    payamount    TEXT NOT NULL DEFAULT '0',
    dctamount    TEXT NOT NULL DEFAULT '0',
    merdctamount TEXT NOT NULL DEFAULT '0'
);

-- 单品营销订单商品明细，respinfo 为平台返回的该商品信息(json)
CREATE TABLE tb_orderdetail (
    sysno    TEXT NOT NULL,
    goods_id TEXT NOT NULL,
    price    INTEGER NOT NULL DEFAULT 0,
    sum      INTEGER NOT NULL DEFAULT 0,
    respinfo TEXT NOT NULL DEFAULT ''
);

-- 初始参数；systemsn(机器绑定) 不预置，首次启动时写入本机编号
INSERT INTO tb_param (model, val) VALUES ('initflag', '1');
INSERT INTO tb_param (model, val) VALUES ('servercfg', '{"svrip":"127.0.0.1","svrport":"8800","svrkeyport":"8801"}');
INSERT INTO tb_param (model, val) VALUES ('mainwin_leftpoint', '0,0');
INSERT INTO tb_param (model, val) VALUES ('adminpwd', '123456');
INSERT INTO tb_param (model, val) VALUES ('syglpwd', '123456');
-- 配置的数据库副本，保存配置时更新
INSERT INTO tb_param (model, val) VALUES ('appcfg', '');

INSERT INTO tb_paramdes (model, val, des) VALUES ('status', '00', '成功');
INSERT INTO tb_paramdes (model, val, des) VALUES ('status', '02', '已退款');
INSERT INTO tb_paramdes (model, val, des) VALUES ('status', '55', '等待用户支付');

INSERT INTO tb_merchant (qdbs) VALUES ('0');
INSERT INTO tb_merchant (qdbs) VALUES ('1');
