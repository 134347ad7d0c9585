-- Stand-in for the customer's SQL Anywhere database, on MariaDB: the owners DBA and idba are databases of those names.
-- Holds what FrameworkCom's jobs read and write, small data for the licence and meter queries, and the users ims, idba and dba.
-- The tables that FrameworkCom creates itself (idba.ims_master, idba.ims_meter_master) are not here. Loaded by start.sh.
DROP DATABASE IF EXISTS DBA;
DROP DATABASE IF EXISTS idba;
CREATE DATABASE DBA;
CREATE DATABASE idba;

-- System parameters: 44 the client id (BranezaID), 23 the idba password as the vendor's service hands it out (encrypted)
CREATE TABLE DBA.system_parameter (param_id VARCHAR(20) PRIMARY KEY, param_value VARCHAR(255));
INSERT INTO DBA.system_parameter VALUES ('44', 'CLIENT1'), ('23', 'Pj+qsfA/Jn0UwyfmNiD8u7Rr+0Ql4FftplPfvStwvGY=');
CREATE VIEW DBA.v_get_client_id AS SELECT param_value AS client_id FROM DBA.system_parameter WHERE param_id = '44';

CREATE TABLE DBA.database_information (is_live CHAR(1), build_date DATE);
INSERT INTO DBA.database_information VALUES ('Y', '2026-06-01');

-- History of the database changes applied
CREATE TABLE DBA.db_change_header (exec_date DATE, from_build_date DATE, to_build_date DATE, module_name VARCHAR(50),
  query_id VARCHAR(50), status VARCHAR(5), error_code VARCHAR(5), is_rollback CHAR(1), error_desc VARCHAR(255),
  remarks VARCHAR(255), exec_count VARCHAR(5), app_version VARCHAR(20));

CREATE TABLE DBA.utility_version (utility_name VARCHAR(100) PRIMARY KEY, version VARCHAR(20));
INSERT INTO DBA.utility_version VALUES ('IMSBackup', '3.2.1'), ('IMSScheduler', '1.0.7');
CREATE TABLE DBA.utility_installation (utility_name VARCHAR(100), utility_version VARCHAR(20), ip_address VARCHAR(255),
  machine_name VARCHAR(100), db_service_name VARCHAR(100), db_name VARCHAR(100), is_active CHAR(1), install_date DATETIME);

CREATE TABLE idba.provider_licenses (empid VARCHAR(20), lic_type VARCHAR(20), lic_key VARCHAR(100), active VARCHAR(5));

-- Data of the licence and meter queries
CREATE TABLE DBA.provider (provider_id INT PRIMARY KEY, provider_name VARCHAR(50), is_active CHAR(1));
INSERT INTO DBA.provider VALUES (1, 'Dr. Adams', 'Y'), (2, 'Dr. Baker', 'Y'), (3, 'Dr. Clark', 'N');
CREATE TABLE DBA.claim (claim_id INT PRIMARY KEY, provider_id INT, claim_date DATETIME, amount DECIMAL(10,2));
INSERT INTO DBA.claim VALUES (1, 1, NOW(), 120.00), (2, 2, NOW(), 80.50), (3, 1, NOW(), 45.25);

DROP USER IF EXISTS 'ims'@'%', 'idba'@'%', 'dba'@'%';
CREATE USER 'ims'@'%' IDENTIFIED BY '<IMS_PASSWORD>';
CREATE USER 'idba'@'%' IDENTIFIED BY 'idba_IdbaSecret1';
CREATE USER 'dba'@'%' IDENTIFIED BY 'DbaSecret1';
GRANT ALL ON DBA.* TO 'ims'@'%';
GRANT SELECT ON idba.* TO 'ims'@'%';
GRANT ALL ON idba.* TO 'idba'@'%';
GRANT SELECT, UPDATE, ALTER ON DBA.database_information TO 'idba'@'%';
GRANT ALL ON *.* TO 'dba'@'%';
