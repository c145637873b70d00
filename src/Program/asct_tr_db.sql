CREATE DATABASE IF NOT EXISTS asct_tr_db;

CREATE TABLE IF NOT EXISTS asct_tr_db.fuel_tankesdata
(
    ID INT,
    Created VARCHAR(8),
    Tanker_Id BIGINT,
    Fuel_V1 FLOAT,
    Fuel_V2 FLOAT,
    Fuel_T FLOAT,
    Fuel_OutSum FLOAT
);

CREATE USER IF NOT EXISTS 'asct_user'@'127.0.0.1' IDENTIFIED BY 'asct_pass';
CREATE USER IF NOT EXISTS 'asct_user'@'localhost' IDENTIFIED BY 'asct_pass';
GRANT ALL PRIVILEGES ON asct_tr_db.* TO 'asct_user'@'127.0.0.1';
GRANT ALL PRIVILEGES ON asct_tr_db.* TO 'asct_user'@'localhost';
