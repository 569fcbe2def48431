/*
 * Reads and writes physical-count header records through three stored procedures with Dapper: a
 * full listing, a lookup by page number and barcode, and a processing call for a new count entry.
 * Every method opens its own SqlConnection and logs failures through Startup's log4net repository;
 * on failure the readers return null and Create returns -1.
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
    public class TomaFisicaRepository
    {
        
        private string connectionString;
        public TomaFisicaRepository()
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
        public async Task<IEnumerable<TomaFisicaMae>> Get()
        {
            using (IDbConnection dbConnection = Connection)
            {
                ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));

                try
                {
                    string sql = string.Format("EXECUTE  [dbo].[ApiBuscarTomaFisicaMae] ");
                    dbConnection.Open();
                    return dbConnection.Query<TomaFisicaMae>(sql);
                }
                catch (Exception fail)
                {

                    log.Error(fail.Message);
                    return null;
                }

            }
        }

        public async Task<IEnumerable<TomaFisicaMae>> GetPost(int numeroPagina, string codigoBarra)
        {
            using (IDbConnection dbConnection = Connection)
            {
                ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));
                
                try
                {
                    // Values travel as Dapper parameters matched by name to @NumeroPagina and
                    // @CodigoBarra. A null barcode is sent as an empty string, so the procedure
                    // never receives NULL for it.
                    string sql = "EXECUTE  [dbo].ApiBuscarTomaFisicaPost @NumeroPagina, @CodigoBarra";
                    dbConnection.Open();
                    return dbConnection.Query<TomaFisicaMae>(sql, new { NumeroPagina = numeroPagina, CodigoBarra = codigoBarra ?? "" });
                    
                }
                catch (Exception fail)
                {

                    log.Error(fail.Message);
                    return null;
                }

            }
        }

        public int Create(TomaFisicaMae data)
        {
            using (IDbConnection conn = Connection)

            {
                ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));

                
                try
                {
                    conn.Open();
                    
                    // Only CodigoBarra, NumeroPagina and Observacion are passed from the posted
                    // record; the other TomaFisicaMae properties are not sent.
                    var p = new DynamicParameters();
                    p.Add("@CodigoBarra", data.CodigoBarra);
                    p.Add("@NumeroPagina", data.NumeroPagina);
                    p.Add("@Observacion", data.Observacion);

                    // CommandType.StoredProcedure calls the procedure by name with these
                    // parameters. Execute returns the rows-affected count that SQL Server reports,
                    // and the controller sends that count back as the response body.
                    return conn.Execute("[dbo].[ApiProcesarToma]", p, commandType: CommandType.StoredProcedure);

                }
                catch (Exception fail)
                {

                    log.Error(fail.Message);
                    return -1;
                }


            }
        }
    }

}
