-- 替身（stand-in）：SQL Server 上 ERP 数据库（及链接服务器 [BQDY].ZENLEREN_BQDY 的标签打印库）的 SQLite 版本，
-- 只含 src/App_Code 里的 SQL 读写的表、视图和 EXEC 的存储过程，以及试用各项功能的少量示例数据。
-- 每条语句各起一行，不用分号；存储过程放在最后，每个以 CREATE PROCEDURE name @a, @b AS 开头。

-- 用户与权限
CREATE TABLE B_SysUser (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_Code TEXT, c_Name TEXT, c_Pwd TEXT, c_Status TEXT, c_DepCode TEXT, c_DepName TEXT
)
CREATE TABLE B_SysRight (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_UserCode TEXT, c_Right TEXT
)

-- 单据号流水
CREATE TABLE T_Bill_No (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_BillType TEXT,
    CreateDate DATETIME DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'))
)

-- 固定资产（U8）：部门、资产状态、资产卡片
CREATE TABLE V_UF_Department (
    cDepCode TEXT, cDepName TEXT
)
CREATE TABLE V_UF_fa_Status (
    sStatusNum TEXT, sStatusName TEXT
)
CREATE TABLE V_UF_fa_cards (
    sCardNum TEXT, sAssetNum TEXT, sAssetName TEXT, sDeptNum TEXT, sDeptNames TEXT, sStatusNum TEXT, sSite TEXT
)

-- 固定资产盘点单
CREATE TABLE T_PD_Main (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_Code TEXT, c_CreateMan TEXT,
    CreateDate DATETIME DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')),
    BillStatus TEXT DEFAULT '新建'
)
CREATE TABLE T_PD_Detail (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_PCode TEXT, c_barcode TEXT, c_zccode TEXT, c_zcname TEXT, c_kpcode TEXT, c_depcode TEXT, c_depname TEXT,
    c_statuscode TEXT, c_statusname TEXT, c_cfdd TEXT, c_memo TEXT
)

-- 标签打印库：商品条码、包装
CREATE TABLE T_BarCode_Goods_Main (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_Code TEXT, c_GoodsCode TEXT, c_GoodsName TEXT
)
CREATE TABLE T_BarCode_Goods_Detail (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_PCode TEXT, c_BarCode_Goods TEXT
)
CREATE TABLE T_Package_Main (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_BarCode_Package TEXT, BillStatus TEXT
)

-- 存货与调拨单（U8）
CREATE TABLE V_MIUF_Inventory (
    cInvCode TEXT, cInvName TEXT
)
CREATE TABLE V_MIUF_TransVouchs (
    cTVCode TEXT, cInvCode TEXT, iTVQuantity NUMERIC
)

-- 扫描单据：进货单、返修单、调拨单、返货单、商品盘点单
CREATE TABLE T_APP_JHD_Main (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_Code TEXT, c_CreateMan TEXT, c_JHDCode TEXT,
    CreateDate DATETIME DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')),
    BillStatus TEXT DEFAULT '新建'
)
CREATE TABLE T_APP_JHD_Detail (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_PCode TEXT, c_BarCode TEXT
)
CREATE TABLE T_APP_FYD_Main (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_Code TEXT, c_CreateMan TEXT, c_FYDCode TEXT,
    CreateDate DATETIME DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')),
    BillStatus TEXT DEFAULT '新建'
)
CREATE TABLE T_APP_FYD_Detail (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_PCode TEXT, c_BarCode TEXT
)
CREATE TABLE T_APP_DB_Main (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_Code TEXT, c_CreateMan TEXT, c_DBCode TEXT,
    CreateDate DATETIME DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')),
    BillStatus TEXT DEFAULT '新建'
)
CREATE TABLE T_APP_DB_Detail (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_PCode TEXT, c_BarCode TEXT
)
CREATE TABLE T_APP_FH_Main (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_Code TEXT, c_CreateMan TEXT, c_FHCode TEXT,
    CreateDate DATETIME DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')),
    BillStatus TEXT DEFAULT '新建'
)
CREATE TABLE T_APP_FH_Detail (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_PCode TEXT, c_BarCode TEXT
)
CREATE TABLE T_APP_PD_Main (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_Code TEXT, c_JXS TEXT
)
CREATE TABLE T_APP_PD_Detail (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    c_PCode TEXT, c_BarCode TEXT
)

-- 调拨单明细及其商品编码（按条码找到）
CREATE VIEW T_APP_DB_Details AS SELECT A.ID, A.c_PCode, A.c_BarCode, C.c_GoodsCode
FROM T_APP_DB_Detail AS A
INNER JOIN T_BarCode_Goods_Detail AS B ON A.c_BarCode = B.c_BarCode_Goods
INNER JOIN T_BarCode_Goods_Main AS C ON B.c_PCode = C.c_Code

-- 示例数据：admin 密码 123；guest 无密码（以空密码登录）；zhangsan 密码 123，已停用
INSERT INTO B_SysUser (c_Code, c_Name, c_Pwd, c_Status, c_DepCode, c_DepName) VALUES
('admin', '管理员', '5fa285e1bebea6623e33afc4a1fbd5', '正常', '01', '办公室'),
('guest', '仓库临时工', NULL, '正常', '03', '仓储部'),
('zhangsan', '张三', '5fa285e1bebea6623e33afc4a1fbd5', '停用', '02', '财务部')
INSERT INTO B_SysRight (c_UserCode, c_Right) VALUES ('admin', 'APP'), ('guest', 'APP')
INSERT INTO V_UF_Department (cDepCode, cDepName) VALUES ('01', '办公室'), ('02', '财务部'), ('03', '仓储部')
INSERT INTO V_UF_fa_Status (sStatusNum, sStatusName) VALUES ('1', '在用'), ('2', '闲置'), ('3', '报废')
INSERT INTO V_UF_fa_cards (sCardNum, sAssetNum, sAssetName, sDeptNum, sDeptNames, sStatusNum, sSite) VALUES
('00001', 'ZC001', '笔记本电脑', '01', '办公室', '1', '二楼办公室'),
('00002', 'ZC002', '打印机', '01', '办公室', '1', '二楼办公室'),
('00003', 'ZC003', '保险柜', '02', '财务部', '1', '财务室'),
('00004', 'ZC004', '叉车', '03', '仓储部', '1', '一号仓库'),
('00005', 'ZC005', '货架', '03', '仓储部', '2', '二号仓库')
INSERT INTO T_BarCode_Goods_Main (c_Code, c_GoodsCode, c_GoodsName) VALUES ('G001', 'INV001', '羊毛衫'), ('G002', 'INV002', '羽绒服')
INSERT INTO T_BarCode_Goods_Detail (c_PCode, c_BarCode_Goods) VALUES ('G001', '6900000000011'), ('G001', '6900000000012'), ('G002', '6900000000021')
INSERT INTO T_Package_Main (c_BarCode_Package, BillStatus) VALUES ('BZ0001', '审核'), ('BZ0002', '作废')
INSERT INTO V_MIUF_Inventory (cInvCode, cInvName) VALUES ('INV001', '羊毛衫'), ('INV002', '羽绒服')
INSERT INTO V_MIUF_TransVouchs (cTVCode, cInvCode, iTVQuantity) VALUES ('TV001', 'INV001', 2), ('TV001', 'INV002', 1), ('TV002', 'INV001', 1)
INSERT INTO T_APP_PD_Main (c_Code, c_JXS) VALUES ('SPPD0001', 'JXS001')
INSERT INTO T_APP_PD_Detail (c_PCode, c_BarCode) VALUES ('SPPD0001', '6900000000011'), ('SPPD0001', '6900000000021'), ('SPPD0001', 'BZ0001')

-- 存储过程
CREATE PROCEDURE APP_Bill_No @billtype AS
INSERT INTO T_Bill_No (c_BillType) VALUES (@billtype)
SELECT UPPER(@billtype) || strftime('%Y%m%d', 'now', 'localtime') || substr('0000' || last_insert_rowid(), -5)

CREATE PROCEDURE APP_BarCode_Info @code, @barcode AS
IF EXISTS(SELECT * FROM T_BarCode_Goods_Detail WHERE c_BarCode_Goods = @barcode)
    SELECT 'Y' AS IsOk, C.c_GoodsName FROM T_BarCode_Goods_Detail AS B INNER JOIN T_BarCode_Goods_Main AS C ON B.c_PCode = C.c_Code WHERE B.c_BarCode_Goods = @barcode
ELSE IF EXISTS(SELECT * FROM T_Package_Main WHERE c_BarCode_Package = @barcode AND BillStatus <> '作废')
    SELECT 'Y' AS IsOk, '包装' AS c_GoodsName
ELSE
    SELECT '条码[' + @barcode + ']不存在!' AS IsOk, '' AS c_GoodsName

CREATE PROCEDURE APP_BarCode_Info_1 @code, @barcode AS
EXEC APP_BarCode_Info @code, @barcode

CREATE PROCEDURE APP_BarCode_Info_DB @code, @barcode AS
EXEC APP_BarCode_Info @code, @barcode

CREATE PROCEDURE APP_BarCode_Info_PD @barcode AS
IF EXISTS(SELECT * FROM V_UF_fa_cards WHERE sAssetNum + '-' + sCardNum = @barcode)
    SELECT 'Y' AS IsOk, @barcode AS barcode, A.sCardNum AS kpcode, A.sAssetNum AS zccode, A.sAssetName AS zcname,
        A.sStatusNum AS statuscode, B.sStatusName AS statusname, A.sDeptNum AS depcode, A.sDeptNames AS depname, A.sSite AS cfdd
    FROM V_UF_fa_cards AS A LEFT JOIN V_UF_fa_Status AS B ON A.sStatusNum = B.sStatusNum
    WHERE A.sAssetNum + '-' + A.sCardNum = @barcode
ELSE
    SELECT '资产[' + @barcode + ']不存在!' AS IsOk, @barcode AS barcode, '' AS kpcode, '' AS zccode, '' AS zcname,
        '' AS statuscode, '' AS statusname, '' AS depcode, '' AS depname, '' AS cfdd

CREATE PROCEDURE APP_BaseInfo_Dep @code AS
SELECT 'Y' AS IsOk, cDepCode AS depcode, cDepName AS depname FROM V_UF_Department WHERE cDepCode LIKE @code + '%' ORDER BY cDepCode

CREATE PROCEDURE APP_BaseInfo_Status @code AS
SELECT 'Y' AS IsOk, sStatusNum AS statuscode, sStatusName AS statusname FROM V_UF_fa_Status WHERE sStatusNum LIKE @code + '%' ORDER BY sStatusNum

CREATE PROCEDURE APP_PD_Incept @code, @user AS
IF NOT EXISTS(SELECT * FROM T_PD_Main WHERE c_Code = @code)
    SELECT '单据[' + @code + ']不存在!'
ELSE IF NOT EXISTS(SELECT * FROM T_PD_Main WHERE c_Code = @code AND BillStatus = '新建')
    SELECT '单据[' + @code + ']已审核!'
ELSE
BEGIN
    UPDATE T_PD_Main SET BillStatus = '审核' WHERE c_Code = @code
    SELECT 'Y'
END

CREATE PROCEDURE APP_JHD_Incept @code, @user AS
IF NOT EXISTS(SELECT * FROM T_APP_JHD_Main WHERE c_Code = @code)
    SELECT '单据[' + @code + ']不存在!'
ELSE IF NOT EXISTS(SELECT * FROM T_APP_JHD_Main WHERE c_Code = @code AND BillStatus = '新建')
    SELECT '单据[' + @code + ']已审核!'
ELSE
BEGIN
    UPDATE T_APP_JHD_Main SET BillStatus = '审核' WHERE c_Code = @code
    SELECT 'Y'
END

CREATE PROCEDURE APP_FYD_Incept @code, @user AS
IF NOT EXISTS(SELECT * FROM T_APP_FYD_Main WHERE c_Code = @code)
    SELECT '单据[' + @code + ']不存在!'
ELSE IF NOT EXISTS(SELECT * FROM T_APP_FYD_Main WHERE c_Code = @code AND BillStatus = '新建')
    SELECT '单据[' + @code + ']已审核!'
ELSE
BEGIN
    UPDATE T_APP_FYD_Main SET BillStatus = '审核' WHERE c_Code = @code
    SELECT 'Y'
END

CREATE PROCEDURE APP_DB_Incept @code, @user AS
IF NOT EXISTS(SELECT * FROM T_APP_DB_Main WHERE c_Code = @code)
    SELECT '单据[' + @code + ']不存在!'
ELSE IF NOT EXISTS(SELECT * FROM T_APP_DB_Main WHERE c_Code = @code AND BillStatus = '新建')
    SELECT '单据[' + @code + ']已审核!'
ELSE
BEGIN
    UPDATE T_APP_DB_Main SET BillStatus = '审核' WHERE c_Code = @code
    SELECT 'Y'
END

CREATE PROCEDURE APP_FH_Incept @code, @user AS
IF NOT EXISTS(SELECT * FROM T_APP_FH_Main WHERE c_Code = @code)
    SELECT '单据[' + @code + ']不存在!'
ELSE IF NOT EXISTS(SELECT * FROM T_APP_FH_Main WHERE c_Code = @code AND BillStatus = '新建')
    SELECT '单据[' + @code + ']已审核!'
ELSE
BEGIN
    UPDATE T_APP_FH_Main SET BillStatus = '审核' WHERE c_Code = @code
    SELECT 'Y'
END
