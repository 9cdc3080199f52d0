-- The database and table that the Temperature plug-in reads and writes.
CREATE DATABASE IF NOT EXISTS SWE_Temperature;
USE SWE_Temperature;

CREATE TABLE IF NOT EXISTS TemperatureData (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CaptureDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    Temperature FLOAT NOT NULL
);
