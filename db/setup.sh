#!/usr/bin/env bash
# 安装并启动 MariaDB，建立 src/LocalCnasDB.xml 中的数据库与用户，载入表结构；可重复运行
set -euo pipefail
cd "$(dirname "$0")/.."
if [ ! -x /usr/sbin/mariadbd ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  service mariadb start
fi
val() { sed -n "s:.*<$1>\(.*\)</$1>.*:\1:p" src/LocalCnasDB.xml; }
db=$(val DataBaseName)
user=$(val UserName)
pass=$(val Password)
mariadb <<SQL
CREATE DATABASE IF NOT EXISTS \`$db\` DEFAULT CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$pass';
CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$pass';
GRANT ALL ON \`$db\`.* TO '$user'@'localhost', '$user'@'127.0.0.1';
SQL
mariadb "$db" < db/schema.sql
