/*
 * Serves GET api/TomaFisicaDet/byParameters, choosing between detail rows and totals for one page
 * number through TomaFisicaDetalleRepository.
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
    public class TomaFisicaDetController : ControllerBase
    {
        private readonly TomaFisicaDetalleRepository tomaFisicaDetRepository;

        public TomaFisicaDetController()
        {
            tomaFisicaDetRepository = new TomaFisicaDetalleRepository();
        }


        [HttpGet("byParameters")]
        public async Task<IEnumerable<TomaFisicaDet>> Get(int numeroPagina, string tipo)
        {

            IEnumerable<TomaFisicaDet> ListaTomaFisica;

            // The comparison is exact and case-sensitive. Only "DETALLE" yields detail rows; any
            // other value, including "detalle" or a missing tipo, requests totals.
            if (tipo == "DETALLE")
                ListaTomaFisica = await tomaFisicaDetRepository.Get(numeroPagina);
            else
                ListaTomaFisica = await tomaFisicaDetRepository.GetTotal(numeroPagina);

            return ListaTomaFisica;

        }
    }
}
