#!/usr/bin/env bash
# Builds and tests everything: a local MariaDB with the schema and the test account, then dotnet test.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v mariadbd >/dev/null; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server
fi
if ! mariadb-admin ping --silent 2>/dev/null; then
    service mariadb start
fi

mariadb < src/WelvoRo/schema.sql
mariadb -e "CREATE USER IF NOT EXISTS 'welvoro_test'@'127.0.0.1' IDENTIFIED BY 'welvoro_test';
            GRANT ALL ON tmd.* TO 'welvoro_test'@'127.0.0.1';
            GRANT ALL ON erp.* TO 'welvoro_test'@'127.0.0.1';"

dotnet test WelvoRo.slnx
