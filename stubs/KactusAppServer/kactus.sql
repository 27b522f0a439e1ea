-- Stand-in for the Kactus application server's database: the plainest schema and a few rows.
CREATE TABLE usuarios (cod_usua TEXT PRIMARY KEY, clave TEXT NOT NULL, nom_usua TEXT NOT NULL, tip_usua TEXT NOT NULL);
INSERT INTO usuarios VALUES ('ADMIN', 'kactus', 'Administrador', 'A'), ('CONSULTA', 'consulta', 'Usuario de consulta', 'C');

CREATE TABLE empresas (cod_empr INTEGER PRIMARY KEY, nom_empr TEXT NOT NULL);
INSERT INTO empresas VALUES (1, 'Empresa Uno'), (2, 'Empresa Dos');

CREATE TABLE programas (cod_prog TEXT PRIMARY KEY, ruta TEXT NOT NULL, salidas INTEGER NOT NULL DEFAULT 0);
INSERT INTO programas VALUES ('NMNOMINA', 'C:\Kactus\Nomina\NmNomina.exe', 0), ('NMEMPLEA', 'C:\Kactus\Nomina\NmEmplea.exe', 0);

CREATE TABLE empleados (cod_empl INTEGER PRIMARY KEY, cod_empr INTEGER NOT NULL REFERENCES empresas, nom_empl TEXT NOT NULL, salario REAL);
INSERT INTO empleados VALUES (100, 1, 'Ana Pérez', 2500000), (101, 1, 'Luis Gómez', 1800000), (200, 2, 'Marta Ruiz', NULL);
