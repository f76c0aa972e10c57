using System;
using System.Linq;
using System.Text;
using Xunit;

namespace ShopManager.Tests
{
    /// <summary>Adding shops in every form, and the shop list.</summary>
    public class ShopTests : IClassFixture<ShopApi>
    {
        readonly ShopApi _api;

        public ShopTests(ShopApi api)
        {
            _api = api;
        }

        [Fact]
        public void AShopwareFiveShopIsCheckedAndSaved()
        {
            var phone = new Phone();

            var output = phone.AddShop(_api.Url, "mainshop-key", "Mein Shop");
            var menu = phone.Run("answer OK", "menu").Last;

            Assert.Contains("! toast Success (3s): OK: Der Zugang zum Shop war erfolgreich.", output.After("answer Mein Shop"));
            Assert.Contains("Mein Shop Deutschland  Mein Shop  299 €  2", menu);
        }

        [Fact]
        public void AWrongKeyAnEmptyFieldAndABadUrlSaveNothing()
        {
            var phone = new Phone();

            // Step(2) checks empty fields, Step(5) the wrong key and Step(7) the bad URL.
            var output = phone.Run("tap Bitte wählen", "tap Verbindung prüfen", "type URL des Shopware-Shops " + _api.Url,
                "type API-Key wrong-key", "tap Verbindung prüfen", "type URL des Shopware-Shops no url", "tap Verbindung prüfen", "tap Schließen", "menu");

            // Checking with empty fields shows no toast at all.
            Assert.DoesNotContain("! toast", output.Step(2));
            Assert.Contains("! toast Error (6s): Achtung: Der Shop konnte nicht erreicht werden.", output.Step(5));
            Assert.Contains("! toast Error (3s): Achtung: Keine gültige URL", output.Step(7));
            Assert.Contains("(empty list)", output.Last);
            // A new run still shows an empty list, so none of the failed checks stored a shop.
            Assert.Contains("(empty list)", phone.Run("menu").Last);
        }

        [Fact]
        public void SubshopsCanBeSummarised()
        {
            var phone = new Phone();

            var output = phone.AddShop(_api.Url, "mainshop-key", "Alle Subshops zusammenfassen");

            Assert.Contains("? action sheet: Subshop auswählen [Mein Shop] [My Shop UK] [Alle Subshops zusammenfassen] [Abbrechen]", output.Text);
            // Summarising stores an empty ShopId and the main shop's name in asterisks.
            Assert.Contains("\"ShopId\": \"\",", phone.Stored("default.realm.json"));
            Assert.Contains("\"Shopname\": \"*Mein Shop*\",", phone.Stored("default.realm.json"));
        }

        [Fact]
        public void AShopwareSixShopGetsATokenAndItsSalesChannel()
        {
            var phone = new Phone();

            var output = phone.AddShop(_api.Url, "SW6_SWIADEMOSIX_sw6secret", "Storefront");

            Assert.Contains("? action sheet: Verkaufskanal auswählen [Storefront] [Headless] [Alle Verkaufskanäle zusammenfassen] [Abbrechen]", output.Text);
            Assert.Equal("=== Sechs Storefront ===", Output.Title(output.Last));
            Assert.Contains("POST /api/oauth/token", _api.Log);
            Assert.Contains("GET /api/v{version}/elririx/shopmanager/statistics/98432def39fc4624b33213a56b8c944d?range=day 200", _api.Log);
        }

        [Fact]
        public void ABracketedKeyPreselectsTheChannelAndLocksTheShop()
        {
            var phone = new Phone();
            // The bracketed Base64 text is "_mainshop-key_2", so the API key is "mainshop-key" and
            // only shop 2, My Shop UK, is offered.
            var key = "[" + Convert.ToBase64String(Encoding.ASCII.GetBytes("_mainshop-key_2")) + "]";

            var output = phone.AddShop(_api.Url, key, "My Shop UK");
            var edit = phone.Run("answer OK", "menu", "action My Shop United Kingdom Bearbeiten");
            // A bracketed key that is not Base64 fails like an unreachable shop.
            var notBase64 = new Phone().Run("tap Bitte wählen", "type URL des Shopware-Shops " + _api.Url, "type API-Key [no-base64!]", "tap Verbindung prüfen");

            Assert.Contains("? action sheet: Subshop auswählen [My Shop UK] [Abbrechen]", output.Text);
            // The stored key is the plain API key, not the bracketed text.
            Assert.Contains("\"ApiKey\": \"mainshop-key\",", phone.Stored("default.realm.json"));
            Assert.Contains("\"IsLocked\": true,", phone.Stored("default.realm.json"));
            Assert.Contains("! toast Error (3s): Achtung: Der Shop My Shop UK kann nicht bearbeitet werden.", edit.Last);
            Assert.Contains("! toast Error (6s): Achtung: Der Shop konnte nicht erreicht werden.", notBase64.Last);
        }

        [Fact]
        public void AQrCodeFillsInAndChecksTheShop()
        {
            // The QR code carries URL and key joined by "@".
            var output = new Phone().Run("tap Bitte wählen", "tap QR-Code", "scan " + _api.Url + "@events-key.evt", "tap Schließen");

            Assert.Contains("? camera: scanning QR_CODE", output.After("tap QR-Code"));
            Assert.Contains("entry \"inkl. http:// oder https://\": \"" + _api.Url + "\"", output.After("scan"));
            Assert.Contains("! toast Success (3s): OK: Der Zugang zum Events-Shop war erfolgreich.", output.After("scan"));
            Assert.Equal("=== Aktuelle Events ===", Output.Title(output.Last));
        }

        [Fact]
        public void TheShopListSelectsRefreshesEditsAndDeletes()
        {
            var phone = new Phone();
            phone.AddShop(_api.Url, "mainshop-key", "Mein Shop");
            phone.AddShop(_api.Url, "mainshop-key", "My Shop UK");
            var before = Requests();

            // Refresh asks the server for every shop in the list again.
            var refreshed = phone.Run("answer OK", "menu", "refresh");
            var afterRefresh = Requests();
            var output = phone.Run("menu", "tap Mein Shop Deutschland", "menu", "action My Shop United Kingdom Bearbeiten",
                "toggle Trend anzeigen", "tap Schließen", "menu", "action Mein Shop Deutschland Löschen", "menu");

            // one for the start, one for each shop in the list
            Assert.Equal(before + 3, afterRefresh);
            Assert.Contains("My Shop United Kingdom  My Shop UK  50 £  1", refreshed.Last);
            Assert.Equal("=== Mein Shop Deutschland ===", Output.Title(output.After("tap Mein Shop Deutschland")));
            // Switching the trend off in the edit form is stored.
            Assert.Contains("\"ShowTrend\": false,", phone.Stored("default.realm.json"));
            Assert.DoesNotContain("Mein Shop Deutschland", output.Last);
            Assert.Contains("My Shop United Kingdom", output.Last);
        }

        /// <summary>
        /// Counts only the day statistics requests that answered 200.
        /// </summary>
        int Requests() => _api.Log.Split('\n').Count(l => l.Contains("/statistics?range=day") && l.EndsWith(" 200"));
    }
}
