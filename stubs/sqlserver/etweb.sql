-- A small clinic database for the SQL Server stand-in (tds_sqlite.py --init): the tables and
-- columns that StudioEngine's and GlicemyExport's queries read, with a few rows. DATETIME values
-- are written as 'YYYY-MM-DD HH:MM:SS.mmm', the stand-in's one text form.
CREATE TABLE Centri (
    IdCentro INT NOT NULL PRIMARY KEY,
    Descrizione VARCHAR(100) NOT NULL,
    CodiceAMD VARCHAR(20) NULL
);

CREATE TABLE AnagDati (
    IdAna INT NOT NULL PRIMARY KEY,
    IdCentro INT NOT NULL,
    DDN DATETIME NULL,
    Sesso VARCHAR(1) NULL
);

-- IdAna 0 holds the default targets of patients without their own.
CREATE TABLE AutocontrolloTarget (
    IdAna INT NOT NULL PRIMARY KEY,
    Target1 INT NULL,
    Target2 INT NULL,
    Target3 INT NULL,
    Target4 INT NULL
);

-- One row per patient and date; each PastoN is the start of a meal slot in minutes.
CREATE TABLE AutoControlloOrariPasti (
    IdAna INT NOT NULL,
    Data DATETIME NOT NULL,
    Pasto0 INT NULL, Pasto1 INT NULL, Pasto2 INT NULL, Pasto3 INT NULL,
    Pasto4 INT NULL, Pasto5 INT NULL, Pasto6 INT NULL, Pasto7 INT NULL,
    Pasto8 INT NULL, Pasto9 INT NULL, Pasto10 INT NULL, Pasto11 INT NULL
);

CREATE TABLE AutocontrolloDati (
    IdAna INT NOT NULL,
    Data DATETIME NOT NULL,
    Valore INT NOT NULL,
    IDDato INT NOT NULL
);

CREATE TABLE Login (
    Login VARCHAR(50) NOT NULL PRIMARY KEY,
    Password VARCHAR(50) NOT NULL,
    Amministratore INT NOT NULL,
    IdCentro INT NULL,
    Disabilitato INT NOT NULL
);

INSERT INTO Centri (IdCentro, Descrizione, CodiceAMD) VALUES (1, 'Centro Nord', 'AMD-N01');
INSERT INTO Centri (IdCentro, Descrizione, CodiceAMD) VALUES (2, 'Centro Sud', NULL);

INSERT INTO AnagDati (IdAna, IdCentro, DDN, Sesso) VALUES (10, 1, '1950-04-02 00:00:00.000', 'M');
INSERT INTO AnagDati (IdAna, IdCentro, DDN, Sesso) VALUES (11, 1, '1972-11-20 00:00:00.000', 'f');
INSERT INTO AnagDati (IdAna, IdCentro, DDN, Sesso) VALUES (20, 2, '1985-06-15 00:00:00.000', 'N');

INSERT INTO AutocontrolloTarget (IdAna, Target1, Target2, Target3, Target4) VALUES (0, 70, 130, 90, 180);
INSERT INTO AutocontrolloTarget (IdAna, Target1, Target2, Target3, Target4) VALUES (10, 80, 120, 100, 160);

-- Patient 10: an older row and a later one with NULL slots; patient 20: one row.
INSERT INTO AutoControlloOrariPasti (IdAna, Data, Pasto0, Pasto1, Pasto2, Pasto10, Pasto3, Pasto4, Pasto11, Pasto5, Pasto6, Pasto7, Pasto8, Pasto9)
VALUES (10, '2024-01-01 00:00:00.000', 0, 300, 420, 480, 600, 720, 780, 900, 1140, 1200, 1320, 1380);
INSERT INTO AutoControlloOrariPasti (IdAna, Data, Pasto0, Pasto1, Pasto2, Pasto10, Pasto3, Pasto4, Pasto11, Pasto5, Pasto6, Pasto7, Pasto8, Pasto9)
VALUES (10, '2024-06-01 00:00:00.000', 0, NULL, 450, 510, NULL, 750, 810, NULL, 1170, 1230, 1350, 1400);
INSERT INTO AutoControlloOrariPasti (IdAna, Data, Pasto0, Pasto1, Pasto2, Pasto10, Pasto3, Pasto4, Pasto11, Pasto5, Pasto6, Pasto7, Pasto8, Pasto9)
VALUES (20, '2024-02-01 00:00:00.000', 0, 360, 420, 500, 620, 730, 800, 960, 1150, 1220, 1330, 1390);

-- IDDato is the reading's tag code (Tags + 1); code 9 is not exported by GlicemyExport.
INSERT INTO AutocontrolloDati (IdAna, Data, Valore, IDDato) VALUES (10, '2024-02-10 08:00:00.000', 101, 3);
INSERT INTO AutocontrolloDati (IdAna, Data, Valore, IDDato) VALUES (10, '2024-03-05 07:30:00.000', 95, 3);
INSERT INTO AutocontrolloDati (IdAna, Data, Valore, IDDato) VALUES (10, '2024-03-05 10:00:00.000', 160, 4);
INSERT INTO AutocontrolloDati (IdAna, Data, Valore, IDDato) VALUES (10, '2024-03-06 12:00:00.000', 140, 9);
INSERT INTO AutocontrolloDati (IdAna, Data, Valore, IDDato) VALUES (10, '2024-04-20 08:00:00.000', 99, 1);
INSERT INTO AutocontrolloDati (IdAna, Data, Valore, IDDato) VALUES (11, '2024-03-07 22:00:00.000', 130, 10);
INSERT INTO AutocontrolloDati (IdAna, Data, Valore, IDDato) VALUES (20, '2024-03-08 03:00:00.000', 88, 11);
INSERT INTO AutocontrolloDati (IdAna, Data, Valore, IDDato) VALUES (20, '2024-03-08 04:00:00.000', 89, 9);

-- Password holds GlicemyExport's CodificaPws of "demo".
INSERT INTO Login (Login, Password, Amministratore, IdCentro, Disabilitato) VALUES ('demo', 'JLUX', -1, NULL, 0);
