-- Test data: one taxed article on an active promotion, one untaxed whose promotion has ended, two exchange rates.
INSERT INTO IMPUESTOS VALUES (1, 'EXENTO', 0), (2, 'IVA', 16);
INSERT INTO TASA_CAMBIO VALUES ('2026-06-01', 50), ('2026-01-01', 40);
INSERT INTO SUCURSALES VALUES (2, 'ESTE'), (1, 'CENTRO');
INSERT INTO INVENTARIO VALUES ('111', 'CAMISA', 'R1', 5, 100, 80, 90, 90, 1, '2000-01-01', '2999-12-31', 2),
    ('222', 'PANTALON', 'R2', 3, 50, 40, 45, 40, 1, '2000-01-01', '2000-12-31', 1);
