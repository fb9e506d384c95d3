-- CNAS 数据库中机器授权所用的表
CREATE TABLE IF NOT EXISTS macaddress (
  MAC_ADDRESS varchar(255) NOT NULL,
  PLANTCODE varchar(255),
  CREATETIME datetime,
  FACILITY_STYLE varchar(50)
) DEFAULT CHARSET=utf8mb4;
