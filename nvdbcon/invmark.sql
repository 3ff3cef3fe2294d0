-- invmark: the models (MODS), their size sets (TSET) and the sizes of each set (TSIM), with the
-- columns that invdbcon's queries read. Plain SQL that SQL Server and SQLite both take.
CREATE TABLE TSET (
    id INTEGER PRIMARY KEY,
    nombre NVARCHAR(50) NOT NULL
);
CREATE TABLE MODS (
    NOMBRE NVARCHAR(50) PRIMARY KEY,
    TSET INTEGER REFERENCES TSET (id)
);
CREATE TABLE TSIM (
    idset INTEGER NOT NULL REFERENCES TSET (id),
    nombre NVARCHAR(10) NOT NULL
);
