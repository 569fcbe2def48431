/*
 * Serves GET api/Articulo/{codigoBarra} by handing the barcode to ArticuloRepository and returning
 * its rows. On a database error the repository returns null, and that null is passed back
 * unchanged.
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
    public class ArticuloController : ControllerBase
    {
        private readonly ArticuloRepository articuloRepository;

        public ArticuloController()
        {
            articuloRepository = new ArticuloRepository();
        }

        /// <summary>
        /// The {codigoBarra} segment binds to CodigoBarra because model binding matches names
        /// regardless of case.
        /// </summary>
        [HttpGet("{codigoBarra}")]
        public async Task<IEnumerable<Articulo>> Get(string CodigoBarra)
        {
          
            var ListaArticulo = await articuloRepository.Get(CodigoBarra);

            return ListaArticulo;

        }

        

    }
}
