-- The local database of the program. SQLiteConn.initDB runs this file at every start.
-- Declared types decide what System.Data.SQLite hands back: INT->Int32, BIGINT->Int64, DECIMAL->Decimal, BOOLEAN->Boolean.
-- NOT NULL ON CONFLICT REPLACE DEFAULT turns a NULL written by the code or the cloud into the default.
CREATE TABLE IF NOT EXISTS ProductType (_id VARCHAR(64) PRIMARY KEY, name TEXT, sortNo INT);
CREATE TABLE IF NOT EXISTS ProductInfo (
  _id VARCHAR(64) PRIMARY KEY, name TEXT, productNo TEXT, namePinyin TEXT, "desc" TEXT, typeId VARCHAR(64),
  sellPrice DECIMAL,
  isDiscount BOOLEAN NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  isWeighing BOOLEAN NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  isNeedMake BOOLEAN NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  isDeploy BOOLEAN,
  weighingCode TEXT,
  saleCount INT NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  lastSaleTime TEXT,
  createTime BIGINT);
CREATE TABLE IF NOT EXISTS Member (_id VARCHAR(64) PRIMARY KEY, name TEXT, memberNo TEXT, loginName TEXT, nickName TEXT, namePinyin TEXT, levelId VARCHAR(64), canUse BOOLEAN);
CREATE TABLE IF NOT EXISTS MemberLevel (_id VARCHAR(64) PRIMARY KEY, name TEXT, discount DECIMAL);
CREATE TABLE IF NOT EXISTS User (_id VARCHAR(64) PRIMARY KEY, name TEXT, mobile TEXT, loginName TEXT, userNo TEXT, namePinyin TEXT, password TEXT, canUse BOOLEAN, lastLogin BIGINT, __storeList TEXT);
CREATE TABLE IF NOT EXISTS OrderInfo (
  _id VARCHAR(64) PRIMARY KEY, createTime BIGINT, creator VARCHAR(64), memberId VARCHAR(64), saleUserId VARCHAR(64),
  payType INT, status INT, cancelStatus INT, seqNo INT,
  payMoney DECIMAL, totalPrice DECIMAL, productPrice DECIMAL, totalCount DECIMAL, discount DECIMAL,
  discountMoney DECIMAL, deductMoney DECIMAL, scoreMoney DECIMAL, useScoreMoney DECIMAL, useScore INT, scoreRule TEXT,
  storeReviceMoney DECIMAL, memberBalance DECIMAL,
  returnPrice DECIMAL NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  isTableOrder BOOLEAN NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  isPaying BOOLEAN NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  uploadStatus INT NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  retryCount INT NOT NULL ON CONFLICT REPLACE DEFAULT 0);
CREATE TABLE IF NOT EXISTS OrderItem (
  _id VARCHAR(64) PRIMARY KEY, orderId VARCHAR(64), productId VARCHAR(64), name TEXT, productNo TEXT,
  count DECIMAL, returnCount DECIMAL NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  sellPrice DECIMAL, price DECIMAL, itemPrice DECIMAL, discount DECIMAL, tagInfo TEXT);
CREATE TABLE IF NOT EXISTS OfflineSession (
  _id VARCHAR(64) PRIMARY KEY, creator VARCHAR(64), createTime BIGINT, endTime BIGINT, status TEXT,
  seqNo INT NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  uploadStatus INT NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  retryCount INT NOT NULL ON CONFLICT REPLACE DEFAULT 0);
CREATE TABLE IF NOT EXISTS OfflineSessionOrder (
  _id VARCHAR(64) PRIMARY KEY, orderId VARCHAR(64), sessionId VARCHAR(64), createTime BIGINT,
  uploadStatus INT NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  retryCount INT NOT NULL ON CONFLICT REPLACE DEFAULT 0);
CREATE TABLE IF NOT EXISTS MessageBoard (_id VARCHAR(64) PRIMARY KEY, creator VARCHAR(64), content TEXT, createTime BIGINT, storeId VARCHAR(64));
CREATE TABLE IF NOT EXISTS MemberCashLog (
  _id VARCHAR(64) PRIMARY KEY, memberId VARCHAR(64), offlineSessionId VARCHAR(64), creator VARCHAR(64),
  count DECIMAL, beforeBalance DECIMAL, afterBalance DECIMAL, payType INT, createTime BIGINT);
CREATE TABLE IF NOT EXISTS AreaInfo (_id VARCHAR(64) PRIMARY KEY, name TEXT, sortNo INT);
CREATE TABLE IF NOT EXISTS TableInfo (_id VARCHAR(64) PRIMARY KEY, name TEXT, areaInfoId VARCHAR(64), sortNo INT);
CREATE TABLE IF NOT EXISTS TableOrder (_id VARCHAR(64) PRIMARY KEY, tableInfoId VARCHAR(64), orderId VARCHAR(64));
CREATE TABLE IF NOT EXISTS TableOrderItem (
  _id VARCHAR(64) PRIMARY KEY, tableOrderId VARCHAR(64), itemId VARCHAR(64), count INT,
  makeStatus INT NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  uploadStatus INT NOT NULL ON CONFLICT REPLACE DEFAULT 0,
  retryCount INT NOT NULL ON CONFLICT REPLACE DEFAULT 0);
CREATE TABLE IF NOT EXISTS register_info (
  _id VARCHAR(64) PRIMARY KEY, deviceId VARCHAR(64), posId VARCHAR(64), posName TEXT, storeId VARCHAR(64), storeName TEXT,
  sellerId VARCHAR(64), sellerName TEXT, isSyncDone BOOLEAN NOT NULL ON CONFLICT REPLACE DEFAULT 0);
CREATE TABLE IF NOT EXISTS data_table_version (_id VARCHAR(64) PRIMARY KEY, moduleName TEXT, tableName TEXT, v BIGINT NOT NULL ON CONFLICT REPLACE DEFAULT 0);
CREATE TABLE IF NOT EXISTS product_seller_info (_id VARCHAR(64) PRIMARY KEY);
CREATE TABLE IF NOT EXISTS TagInfo (_id VARCHAR(64) PRIMARY KEY, name TEXT);
CREATE TABLE IF NOT EXISTS TagInfoLink (_id VARCHAR(64) PRIMARY KEY, tagId VARCHAR(64), entityId VARCHAR(64));
CREATE TABLE IF NOT EXISTS OrderSession (_id VARCHAR(64) PRIMARY KEY, data BLOB);
INSERT OR IGNORE INTO OrderSession(_id, data) VALUES ('1', NULL);
CREATE INDEX IF NOT EXISTS ix_OrderItem_orderId ON OrderItem(orderId);
CREATE INDEX IF NOT EXISTS ix_OSO_sessionId ON OfflineSessionOrder(sessionId);
CREATE INDEX IF NOT EXISTS ix_OSO_orderId ON OfflineSessionOrder(orderId);
CREATE INDEX IF NOT EXISTS ix_TableOrder_orderId ON TableOrder(orderId);
CREATE INDEX IF NOT EXISTS ix_TableOrder_tableInfoId ON TableOrder(tableInfoId);
CREATE INDEX IF NOT EXISTS ix_TOI_tableOrderId ON TableOrderItem(tableOrderId);
CREATE INDEX IF NOT EXISTS ix_TagInfoLink_entityId ON TagInfoLink(entityId);
CREATE INDEX IF NOT EXISTS ix_MemberCashLog_session ON MemberCashLog(offlineSessionId);
CREATE UNIQUE INDEX IF NOT EXISTS ux_dtv ON data_table_version(moduleName, tableName);
