CREATE TABLE Settings (Setting TEXT, Value TEXT);
INSERT INTO Settings (Setting, Value) VALUES ('DisplayLanguage', '0');
INSERT INTO Settings (Setting, Value) VALUES ('Currency', 'EUR');
