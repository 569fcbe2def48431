/*
 * Serves GET api/Sucursales in two steps: it first asks SucursalesRepository whether a stored
 * procedure named ApiBuscarTest exists, and only then runs it. A missing procedure or any
 * exception is logged through the log4net repository that Startup creates, and in either case the
 * action returns null.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using WebServicesApiNetCor.Data;
using WebServicesApiNetCor.Models;



namespace WebServicesApiNetCor.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SucursalesController : ControllerBase
    {
        private readonly SucursalesRepository sucursalesRepository;

        public SucursalesController()
        {
            sucursalesRepository = new SucursalesRepository();
        }

        [HttpGet]
        public async Task<IEnumerable<Test>> Get()
        {
            ILog log = LogManager.GetLogger(Startup.repository.Name, typeof(Startup));
            try
            {
                var listExiste = await sucursalesRepository.GetExistParameters();
                int existe = 0;

                // The existence query yields a single COUNT row, so the loop just takes its Existe
                // value; with no rows, existe stays 0.
                foreach (Generico ls in listExiste)
                {
                    existe = ls.Existe;
                }

                IEnumerable<Test> ListaTest;
                if (existe > 0)
                    ListaTest = await sucursalesRepository.Get();
                else {
                    log.Error("DEBE CREAR ESTRUCTURA EN BASE DE DATOS (API).");
                    ListaTest = null;
                }
                    

                return ListaTest;

            }
            catch (Exception fail)
            {

                log.Error(fail.Message);
                return null;
            }


        }
    }
}
