-- The tables that DataBase reads and writes.
CREATE TABLE Log (Type INTEGER, Code INTEGER, Event TEXT, Logged DATETIME, Info TEXT);
CREATE TABLE SearchPrinters (TaskName TEXT);
CREATE TABLE StatusToday (ID INTEGER PRIMARY KEY, Day INTEGER, Hour INTEGER, TotalPages INTEGER, TotalPrintedJobs INTEGER, Print INTEGER);
