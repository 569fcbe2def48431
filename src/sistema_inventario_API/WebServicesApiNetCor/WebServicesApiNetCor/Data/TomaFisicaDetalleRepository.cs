/*
 * Fetches either physical-count detail rows or per-page totals for one page number by executing
 * one of two stored procedures with Dapper. Both results map to TomaFisicaDet. Each method opens
 * and disposes its own SqlConnection, logs any exception through Startup's log4net repository and
 * returns null in that case.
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
    public class TomaFisicaDetalleRepository
    {
        private string connectionString;
        public TomaFisicaDetalleRepository()
        {
            connectionString = Modulo.connectionString;
        }
        public IDbConnection Connection
        {
            get
            {
                return new SqlConnection(connectionString);
            }
        }


        public async Task<IEnumerable<TomaFisicaDet>> Get(int numeroPagina)
        {
            using (IDbConnection dbConnection = Connection)
            {
                ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));
                
                try
                {
                    // The page number is formatted into the statement as a quoted literal, so 12
                    // becomes EXECUTE [dbo].[ApiBuscarTomaFisicaDetalle] '12' and Dapper receives
                    // no parameters.
                    string sql = string.Format("EXECUTE  [dbo].[ApiBuscarTomaFisicaDetalle] '{0}'", numeroPagina);
                    dbConnection.Open();
                    return dbConnection.Query<TomaFisicaDet>(sql);
                }
                catch (Exception fail)
                {

                    log.Error(fail.Message);
                    return null;
                }

            }
        }
        public async Task<IEnumerable<TomaFisicaDet>> GetTotal(int numeroPagina)
        {
            using (IDbConnection dbConnection = Connection)
            {
                ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));
                

                try
                {
                    // Same shape as Get but calls the totals procedure. The rows still map onto
                    // TomaFisicaDet, and Dapper ignores any column without a matching property.
                    string sql = string.Format("EXECUTE  [dbo].[ApiBuscarTomaFisicaTotal] '{0}'", numeroPagina);
                    dbConnection.Open();
                    return dbConnection.Query<TomaFisicaDet>(sql);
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
