#!/usr/bin/env bash
# Starts what the program and its tests need here: MariaDB (Debian's mariadb-server) with the schema
# src/Program/asct_tr_db.sql, and the SQL Server stand-in of stubs/SqlServer on 127.0.0.1:1433.
set -e
cd "$(dirname "$0")/.."
if [ ! -x /usr/sbin/mariadbd ]
then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
mariadb-admin ping > /dev/null 2>&1 || service mariadb start
mariadb < src/Program/asct_tr_db.sql
listens()
{
    (echo > /dev/tcp/127.0.0.1/1433) 2> /dev/null
}
if ! listens
then
    dotnet build stubs/SqlServer
    setsid nohup dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll > stubs/SqlServer/bin/server.log 2>&1 < /dev/null &
    for i in $(seq 60)
    do
        listens && break
        sleep 1
    done
    listens || { cat stubs/SqlServer/bin/server.log; exit 1; }
fi
