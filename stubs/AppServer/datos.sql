-- Data of the stand-in application server, loaded into SQLite in memory at its start.
CREATE TABLE usuarios (codigo TEXT PRIMARY KEY, clave TEXT NOT NULL, nombre TEXT, tipo TEXT);
CREATE TABLE empresas (codigo TEXT PRIMARY KEY, nombre TEXT);
CREATE TABLE programas (codigo TEXT PRIMARY KEY, path TEXT);
CREATE TABLE salidas (programa TEXT, usuario TEXT, empresa TEXT, fecha TEXT);
CREATE TABLE rmt (numero INTEGER PRIMARY KEY, datos TEXT);
CREATE TABLE clientes (codigo INTEGER PRIMARY KEY, nombre TEXT);

INSERT INTO usuarios VALUES ('admin', 'admin', 'Administrador', 'A');
INSERT INTO usuarios VALUES ('ventas', 'ventas1', 'Vendedor', 'U');
INSERT INTO empresas VALUES ('01', 'Empresa principal');
INSERT INTO empresas VALUES ('02', 'Sucursal');
INSERT INTO programas VALUES ('FACT', 'C:\Programas\Facturacion.exe');
INSERT INTO programas VALUES ('INV', 'C:\Programas\Inventario.exe');
INSERT INTO clientes VALUES (1, 'Ana');
INSERT INTO clientes VALUES (2, 'Luis');
INSERT INTO clientes VALUES (3, 'Marta');
