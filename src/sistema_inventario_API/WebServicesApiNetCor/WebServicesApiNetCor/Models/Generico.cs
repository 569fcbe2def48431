/*
 * Carries the single Existe count returned by SucursalesRepository's existence check.
 */
namespace WebServicesApiNetCor.Models
{
    public class Generico
    {
        public int Existe { get; set; }
    }
}
