/*
 * Holds one item row from ArticuloRepository's barcode query, which Dapper fills by matching
 * column aliases to property names. Prices are tax-inclusive, the PrecioDolares values are divided
 * by the newest exchange rate, and PromocionActiva is 1 or 0.
 */
using Microsoft.AspNetCore.Http;

namespace WebServicesApiNetCor.Models
{
    public class Articulo
    {
        public string Nombre { get; set; }
        public decimal Existencia { get; set; }
        public decimal PrecioDetal { get; set; }
        public decimal PrecioMayor { get; set; }
        public decimal PrecioAfiliado { get; set; }
        public decimal PrecioPromocion { get; set; }
        public int PromocionActiva { get; set; }
        public decimal PrecioDolaresDetal { get; set; }
        public decimal PrecioDolaresMayor { get; set; }
        public decimal PorcentajeDescuento { get; set; }
        public decimal TasaDolares { get; set; }
        public decimal TasaImpuesto { get; set; }
        public decimal ImpuestoMonto { get; set; }
    }
}
