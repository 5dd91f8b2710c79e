CREATE TABLE employees (code INTEGER PRIMARY KEY, name TEXT, city TEXT);
CREATE TABLE users (name TEXT PRIMARY KEY, password TEXT);
CREATE TABLE programs (code TEXT PRIMARY KEY, path TEXT);
CREATE TABLE exits (user TEXT, program TEXT, at TEXT);
CREATE TABLE rmt (id INTEGER PRIMARY KEY, company TEXT, data TEXT);
INSERT INTO employees VALUES (1, 'Ana', 'Bogota'), (2, 'Luis', 'Cali'), (3, 'Marta', 'Medellin');
INSERT INTO users VALUES ('admin', 'secret');
INSERT INTO programs VALUES ('NOM01', 'C:\Programas\Nomina.exe'), ('RH02', 'C:\Programas\Personal.exe');
