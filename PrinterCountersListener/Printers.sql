CREATE TABLE Printers (IpAddress TEXT, MacAddress TEXT);
