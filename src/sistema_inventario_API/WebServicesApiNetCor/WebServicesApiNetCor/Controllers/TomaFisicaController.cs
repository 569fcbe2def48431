/*
 * Routes the api/TomaFisica endpoints to TomaFisicaRepository. A plain GET lists records, GET
 * byParameters filters by page number and barcode, and POST passes a posted record on to be
 * processed.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WebServicesApiNetCor.Data;
using WebServicesApiNetCor.Models;



namespace WebServicesApiNetCor.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class TomaFisicaController : ControllerBase
    {
        private readonly TomaFisicaRepository tomaFisicaRepository;

        public TomaFisicaController()
        {
            tomaFisicaRepository = new TomaFisicaRepository();
        }

        [HttpGet]
        public async Task<IEnumerable<TomaFisicaMae>> Get()
        {
            var ListaTomaFisica = await tomaFisicaRepository.Get();

            return ListaTomaFisica;

        }

        /// <summary>
        /// Both values come from the query string, as in
        /// byParameters?numeroPagina=3&amp;codigoBarra=X; a missing numeroPagina binds as 0.
        /// </summary>
        [HttpGet("byParameters")]
        public async Task<IEnumerable<TomaFisicaMae>> Get(int numeroPagina, string codigoBarra)
        {
            
            var ListaTomaFisica = await tomaFisicaRepository.GetPost(numeroPagina, codigoBarra);

            return ListaTomaFisica;

        }


        [HttpPost]
        public int Post(TomaFisicaMae data)
        {

            // Returns the rows-affected count from the stored procedure, or -1 after a logged
            // exception.
            var guardarRegistro = tomaFisicaRepository.Create(data);

            return guardarRegistro;

        }
    }
}
