INSERT INTO TSET (id, nombre) VALUES (1, 'Adulto'), (2, 'Bambino');
INSERT INTO MODS (NOMBRE, TSET) VALUES ('ALFA', 1), ('ARCO', 2), ('BETA', 1);
INSERT INTO TSIM (idset, nombre) VALUES (1, 'S'), (1, 'M'), (1, 'L'), (2, '4A'), (2, '6A');
