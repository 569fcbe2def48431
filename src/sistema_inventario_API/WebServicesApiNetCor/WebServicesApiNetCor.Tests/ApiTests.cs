/*
 * End-to-end tests of the inventory API over real HTTP. All but the last share one Api fixture
 * (both processes and the seeded data) through IClassFixture; the last starts its own instance
 * without scripts. Get parses a JSON array body and Number reads a decimal property, so each
 * assertion compares the API's computed values with fixed expectations. Since the fixture is
 * shared, the scan test writes only to page 7 and reads back through page filters.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace WebServicesApiNetCor.Tests
{
    public class ApiTests(Api api) : IClassFixture<Api>
    {
        /// <summary>
        /// Throws if the body is not a JSON array; an unknown article still gives an array, just an
        /// empty one.
        /// </summary>
        async Task<JsonElement[]> Get(string url) => JsonDocument.Parse(await api.Http.GetStringAsync(url)).RootElement.EnumerateArray().ToArray();

        static decimal Number(JsonElement item, string name) => item.GetProperty(name).GetDecimal();

        [Fact]
        public async Task Articulo_GivesPricesWithTaxInDollarsAtTheLatestRateAndThePromotion()
        {
            var camisa = Assert.Single(await Get("api/Articulo/111"));
            // Both dollar prices imply one rate: 116 / 2.32 and 92.8 / 1.856 both give 50, and the
            // promotion price 104.4 is 116 less the 10 percent discount.
            Assert.Equal([116m, 92.8m, 104.4m, 104.4m, 16m], new[] { "precioDetal", "precioMayor", "precioAfiliado", "precioPromocion", "tasaImpuesto" }.Select(p => Number(camisa, p)));
            Assert.Equal([2.32m, 1.856m], new[] { "precioDolaresDetal", "precioDolaresMayor" }.Select(p => Number(camisa, p)));
            Assert.Equal([1m, 10m], new[] { "promocionActiva", "porcentajeDescuento" }.Select(p => Number(camisa, p)));

            var pantalon = Assert.Single(await Get("api/Articulo/222"));
            // With no tax and no promotion, the retail price of 50 at the same rate of 50 gives 1
            // dollar.
            Assert.Equal([50m, 1m, 0m, 0m, 0m], new[] { "precioDetal", "precioDolaresDetal", "tasaImpuesto", "promocionActiva", "porcentajeDescuento" }.Select(p => Number(pantalon, p)));

            Assert.Empty(await Get("api/Articulo/999"));
        }

        [Fact]
        public async Task Sucursales_ListsTheBranchesByName()
        {
            Assert.Equal(["CENTRO", "ESTE"], (await Get("api/Sucursales")).Select(s => s.GetProperty("nombre").GetString()));
        }

        [Fact]
        public async Task TomaFisica_CountsEachScanOnItsPage()
        {
            async Task<string> Scan(string codigoBarra) =>
                await (await api.Http.PostAsJsonAsync("api/TomaFisica", new { NumeroPagina = 7, CodigoBarra = codigoBarra, Observacion = "PAGINA 7" })).Content.ReadAsStringAsync();
            // Each POST answers the code's new count on the page as text: the second scan of 111
            // gives 2, and the unknown code 999 gives 0 and is not stored.
            Assert.Equal(["2", "1", "1", "0"], [await Scan("111"), await Scan("111"), await Scan("222"), await Scan("999")]);

            // Four scans still leave a single page-7 entry.
            var page = Assert.Single(await Get("api/TomaFisica"), p => p.GetProperty("numeroPagina").GetInt32() == 7);
            // id comes back as the string "7", the page number, not as a JSON number.
            Assert.Equal(["7", "PAGINA 7", "PAGINA 7"], new[] { "id", "text", "observacion" }.Select(p => page.GetProperty(p).GetString()));

            static string Counted(JsonElement[] rows) => string.Join(" ", rows.Select(r => $"{r.GetProperty("codigoBarra")}:{r.GetProperty("cantidad")}"));
            Assert.Equal("111:2 222:1", Counted(await Get("api/TomaFisica/byParameters?numeroPagina=7")));
            Assert.Equal("222:1", Counted(await Get("api/TomaFisica/byParameters?numeroPagina=7&codigoBarra=222")));
            // DETALLE returns one line per scan with item numbered 1, 2, 3 in scan order, while
            // TOTAL groups them into one line per code.
            var lines = await Get("api/TomaFisicaDet/byParameters?numeroPagina=7&tipo=DETALLE");
            Assert.Equal("111:1 111:1 222:1", Counted(lines));
            Assert.Equal([1, 2, 3], lines.Select(l => l.GetProperty("item").GetInt32()));
            Assert.Equal("111:2 222:1", Counted(await Get("api/TomaFisicaDet/byParameters?numeroPagina=7&tipo=TOTAL")));
        }

        [Fact]
        public async Task Startup_LogsTheAppAndServesSwaggerWithTheSixOperations()
        {
            var swagger = JsonDocument.Parse(await api.Http.GetStringAsync("swagger/v1/swagger.json")).RootElement;
            // Counts operations, each HTTP method under each path, rather than paths.
            Assert.Equal(6, swagger.GetProperty("paths").EnumerateObject().Sum(p => p.Value.EnumerateObject().Count()));
            // Logged waits because startup lines can reach the log after the port already accepts
            // connections.
            Assert.True(api.Logged("IP LOCAL"));
            Assert.Contains("APP: WebServicesApiNetCor", api.Log);
            Assert.DoesNotContain("Hubo el siguiente error", api.Log);
        }

        [Fact]
        public async Task WithoutTheSchema_TheRepositoriesLogTheErrorAndAnswerEmpty()
        {
            // A separate instance whose database has neither tables nor procedures; using kills
            // its processes when the test ends.
            using var empty = Api.WithoutScripts();
            // A missing schema gives 204 No Content rather than an error status, and the cause
            // appears only in the log.
            Assert.Equal(HttpStatusCode.NoContent, (await empty.Http.GetAsync("api/Sucursales")).StatusCode);
            Assert.True(empty.Logged("DEBE CREAR ESTRUCTURA EN BASE DE DATOS (API)."));
            Assert.Equal(HttpStatusCode.NoContent, (await empty.Http.GetAsync("api/TomaFisica")).StatusCode);
            Assert.True(empty.Logged("Could not find stored procedure 'ApiBuscarTomaFisicaMae'."));
            var post = await empty.Http.PostAsJsonAsync("api/TomaFisica", new { NumeroPagina = 1, CodigoBarra = "111" });
            // The failed scan answers -1 instead of a count.
            Assert.Equal("-1", await post.Content.ReadAsStringAsync());
        }
    }
}
