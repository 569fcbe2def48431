/*
 * Gives SucursalesController two Dapper queries, each over a fresh SQL Server connection. One
 * checks sys.objects for a stored procedure named ApiBuscarTest, and the other calls that
 * procedure and maps the result to Test rows. The check runs first, so the call is made only when
 * the procedure exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WebServicesApiNetCor.Models;
using WebServicesApiNetCor.Util;
using Dapper;
using log4net;


namespace WebServicesApiNetCor.Data
{
    public class SucursalesRepository
    {
        private string connectionString;
        public SucursalesRepository()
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

        public async Task<IEnumerable<Test>> Get()
        {
            using (IDbConnection dbConnection = Connection)
            {
                ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));

                try
                {
                    string sql = string.Format("EXECUTE  [dbo].ApiBuscarTest");
                    dbConnection.Open();
                    // Errors here are logged and turned into null.
                    return dbConnection.Query<Test>(sql);
                }
                catch (Exception fail)
                {

                    log.Error(fail.Message);
                    return null;
                }

            }
        }

        public async Task<IEnumerable<Generico>> GetExistParameters()
        {
            using (IDbConnection dbConnection = Connection)
            {
                //VALIDAR SI EL PROCEDIMIENTO EXISTE EN LA BASE DE DATOS 
                string sql = string.Format("SELECT ISNULL(COUNT(*),0) AS Existe FROM sys.objects WHERE type = 'P' AND name = 'ApiBuscarTest'");
                dbConnection.Open();
                // There is no catch here, so a connection or query failure propagates to
                // SucursalesController, which logs it and returns null.
                return dbConnection.Query<Generico>(sql);
            }
        }
    }
}
