-- Tables and stored procedures of the inventory API (Microsoft SQL Server), only the columns its jobs use.
CREATE TABLE IMPUESTOS (Codigo INT PRIMARY KEY, Nombre VARCHAR(50), PorcentajeImpuesto DECIMAL(18,2));
CREATE TABLE INVENTARIO (CodigoBarra VARCHAR(50) PRIMARY KEY, Nombre VARCHAR(100), Referencia VARCHAR(50), Existencia DECIMAL(18,2),
    PrecioDetal DECIMAL(18,2), PrecioMayor DECIMAL(18,2), PrecioAfiliado DECIMAL(18,2), PrecioPromocion DECIMAL(18,2),
    Promocion BIT, FechaInicial DATETIME, FechaFinal DATETIME, TipoImpuesto INT);
CREATE TABLE TASA_CAMBIO (Fecha DATETIME, Valor DECIMAL(18,4));
CREATE TABLE SUCURSALES (Codigo INT PRIMARY KEY, Nombre VARCHAR(100));
CREATE TABLE TOMA_FISICA_MAE (NumeroPagina INT PRIMARY KEY, Fecha DATETIME, Observacion VARCHAR(200), Status INT);
CREATE TABLE TOMA_FISICA_DET (NumeroPagina INT, Item INT, CodigoBarra VARCHAR(50), Cantidad INT);
GO
CREATE PROCEDURE [dbo].[ApiBuscarTest]
AS
SELECT Nombre FROM SUCURSALES ORDER BY Nombre;
GO
CREATE PROCEDURE [dbo].[ApiBuscarTomaFisicaMae]
AS
SELECT NumeroPagina, Fecha, Observacion, Status, CAST(NumeroPagina AS VARCHAR(10)) AS Id, Observacion AS Text
FROM TOMA_FISICA_MAE ORDER BY NumeroPagina;
GO
-- One scanned unit of an article that is in INVENTARIO: the page is created on its first scan, then a detail line is added.
CREATE PROCEDURE [dbo].[ApiProcesarToma] @CodigoBarra VARCHAR(50), @NumeroPagina INT, @Observacion VARCHAR(200)
AS
INSERT INTO TOMA_FISICA_MAE (NumeroPagina, Fecha, Observacion, Status)
SELECT @NumeroPagina, GETDATE(), @Observacion, 0 FROM INVENTARIO
WHERE CodigoBarra = @CodigoBarra AND NOT EXISTS (SELECT 1 FROM TOMA_FISICA_MAE WHERE NumeroPagina = @NumeroPagina);
INSERT INTO TOMA_FISICA_DET (NumeroPagina, Item, CodigoBarra, Cantidad)
SELECT @NumeroPagina, (SELECT ISNULL(MAX(Item), 0) + 1 FROM TOMA_FISICA_DET WHERE NumeroPagina = @NumeroPagina), @CodigoBarra, 1
FROM INVENTARIO WHERE CodigoBarra = @CodigoBarra;
GO
CREATE PROCEDURE [dbo].[ApiBuscarTomaFisicaPost] @NumeroPagina INT, @CodigoBarra VARCHAR(50)
AS
SELECT M.NumeroPagina, M.Fecha, M.Observacion, D.CodigoBarra, I.Referencia, I.Nombre, SUM(D.Cantidad) AS Cantidad
FROM TOMA_FISICA_MAE M INNER JOIN TOMA_FISICA_DET D ON D.NumeroPagina = M.NumeroPagina INNER JOIN INVENTARIO I ON I.CodigoBarra = D.CodigoBarra
WHERE M.NumeroPagina = @NumeroPagina AND (@CodigoBarra = '' OR D.CodigoBarra = @CodigoBarra)
GROUP BY M.NumeroPagina, M.Fecha, M.Observacion, D.CodigoBarra, I.Referencia, I.Nombre
ORDER BY I.Nombre;
GO
CREATE PROCEDURE [dbo].[ApiBuscarTomaFisicaDetalle] @NumeroPagina INT
AS
SELECT D.NumeroPagina, I.Nombre, D.Item, D.CodigoBarra, D.Cantidad
FROM TOMA_FISICA_DET D INNER JOIN INVENTARIO I ON I.CodigoBarra = D.CodigoBarra
WHERE D.NumeroPagina = @NumeroPagina ORDER BY D.Item;
GO
CREATE PROCEDURE [dbo].[ApiBuscarTomaFisicaTotal] @NumeroPagina INT
AS
SELECT D.NumeroPagina, I.Nombre, D.CodigoBarra, SUM(D.Cantidad) AS Cantidad
FROM TOMA_FISICA_DET D INNER JOIN INVENTARIO I ON I.CodigoBarra = D.CodigoBarra
WHERE D.NumeroPagina = @NumeroPagina
GROUP BY D.NumeroPagina, I.Nombre, D.CodigoBarra ORDER BY I.Nombre;
GO
