/*
 * Looks up inventory items by barcode with Dapper against SQL Server and returns tax-inclusive
 * prices, their dollar equivalents and promotion data. Each call opens and disposes its own
 * connection, and errors are logged and returned as null.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WebServicesApiNetCor.Models;
using WebServicesApiNetCor.Util;
using log4net;


namespace WebServicesApiNetCor.Data
{
    public class ArticuloRepository
    {
        private string connectionString;
        public ArticuloRepository()
        {
            // The string is copied once here, so Program must set Modulo.connectionString before
            // the first repository is built.
            connectionString = Modulo.connectionString;
        }
        public IDbConnection Connection
        {
            get { return new SqlConnection(connectionString); }
        }

        public async Task<IEnumerable<Articulo>> Get(string CodigoBarra)
        {
            using (IDbConnection dbConnection = Connection)
            {
                ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));
                
                try
                {
                    // The taxed price is ROUND(price + price * rate / 100, 2), divided by the
                    // newest TASA_CAMBIO Valor for dollars: PrecioDetal 100 at 16% gives 116.00,
                    // and a rate of 20 gives 5.80. The discount uses untaxed prices: promotion 80
                    // over retail 100 gives (1 - 0.80) * 100 = 20, but only while Promocion = 1
                    // and today lies between FechaInicial and FechaFinal.
                    string sql = "SELECT I.Nombre,I.Existencia, ROUND(I.PrecioDetal + (PrecioDetal * IMP.PorcentajeImpuesto / 100), 2) / (SELECT TOP 1 Valor FROM TASA_CAMBIO ORDER BY Fecha DESC) AS PrecioDolaresDetal,ROUND(I.PrecioMayor + (PrecioMayor * IMP.PorcentajeImpuesto / 100), 2) / (SELECT TOP 1 Valor FROM TASA_CAMBIO ORDER BY Fecha DESC) AS PrecioDolaresMayor,ROUND(I.PrecioDetal + (PrecioDetal * IMP.PorcentajeImpuesto / 100), 2) AS PrecioDetal, ROUND(I.PrecioMayor + (PrecioMayor * IMP.PorcentajeImpuesto / 100), 2) AS PrecioMayor,ROUND(I.PrecioAfiliado + (PrecioAfiliado * IMP.PorcentajeImpuesto / 100), 2) AS PrecioAfiliado, ROUND(I.PrecioPromocion + (PrecioPromocion * IMP.PorcentajeImpuesto / 100), 2) AS PrecioPromocion,CASE WHEN(Promocion = 1) AND(GETDATE() BETWEEN FechaInicial AND FechaFinal) THEN 1 ELSE 0 END AS PromocionActiva, CASE WHEN(Promocion = 1) AND(GETDATE() BETWEEN FechaInicial AND FechaFinal) THEN(1 - ROUND((PrecioPromocion / PrecioDetal), 2)) * 100 ELSE 0 END AS PorcentajeDescuento , IMP.PorcentajeImpuesto AS TasaImpuesto FROM INVENTARIO I INNER JOIN IMPUESTOS IMP ON IMP.Codigo = I.TipoImpuesto  WHERE CodigoBarra = @CodigoBarra";
                    dbConnection.Open();
                    // Dapper buffers Query results by default, so the rows are read before the
                    // using block disposes the connection. A null barcode is sent as an empty
                    // string.
                    return dbConnection.Query<Articulo>(sql, new { CodigoBarra = CodigoBarra ?? "" });
                }
                catch (Exception fail)
                {

                    log.Error(fail.Message);
                    return null;
                }

            }
        }

    

    }
}
