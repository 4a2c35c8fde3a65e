-- The database that Module information reads: the date each module was made.
CREATE DATABASE IF NOT EXISTS er_programmer;
USE er_programmer;
CREATE TABLE IF NOT EXISTS module (
    ModuleID INT UNSIGNED NOT NULL PRIMARY KEY,
    DateManufactured DATE NOT NULL
);
