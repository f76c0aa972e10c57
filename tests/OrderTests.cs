using System;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace ShopManager.Tests
{
    /// <summary>Orders, order and customer details, top lists, article editing.</summary>
    public class OrderTests : IClassFixture<ShopApi>
    {
        readonly ShopApi _api;

        public OrderTests(ShopApi api)
        {
            _api = api;
        }

        Phone ShopPhone(string choice = "Mein Shop")
        {
            var phone = new Phone();
            // Every test starts from a fresh phone with this shop added under the chosen subshop.
            phone.AddShop(_api.Url, "mainshop-key", choice);
            // Answers the OK dialog that follows adding this shop, so the later commands reach the
            // shop's page.
            phone.Run("answer OK");
            return phone;
        }

        /// <summary>
        /// Reads the server's stored data, not the screen, so the asserts prove a change reached
        /// the API; First throws when no order has that number.
        /// </summary>
        JsonElement Order(string number) => JsonDocument.Parse(_api.Data).RootElement.GetProperty("Accounts")[0].GetProperty("Orders")
            .EnumerateArray().First(o => o.GetProperty("Number").GetString() == number);

        [Fact]
        public void OrdersAreSearchedFromFourCharactersAndFiltered()
        {
            // "Sch" has three characters and must start no search, "Schmidt" must, and the empty
            // search brings back the whole list.
            var output = ShopPhone().Run("tap icon_actions", "tap Bestellungen", "type Suche Sch", "type Suche Schmidt", "type Suche",
                "tap icon_filter_off", "tap Bestellstatus", "pick Offen", "tap OK", "tap Filtern", "tap icon_filter_on", "tap Aufheben");

            // The trailing space keeps "search=Schmidt" from matching.
            Assert.DoesNotContain("search=Sch ", _api.Log);
            // Step(3) follows the three-character search, so other customers are still listed.
            Assert.Contains("Lena Fischer", output.Step(3));
            // Rows holding " # 2" are order rows; after the search for Schmidt each must be Anna
            // Schmidt's.
            Assert.All(output.Step(4).Split('\n').Where(l => l.Contains(" # 2")), row => Assert.Contains("Anna Schmidt", row));
            Assert.Contains("--- picker: Bestellstatus wählen ---", output.Step(7));
            Assert.Contains("Bestellstatus:  [23] (Offen)", output.Step(9));
            // Picking "Offen" sends orderstatus=0 with an empty search.
            Assert.Contains("/orders?shopid=1&search=&filter[orderstatus]=0 200", _api.Log);
            // Step(10) follows "tap Filtern"; the last step lifts the filter and brings completed
            // orders back.
            Assert.Contains("# 20001", output.Step(10));
            Assert.DoesNotContain("Komplett ausgeliefert", output.Step(10));
            Assert.Contains("(icon_filter_on)", output.Step(10));
            Assert.Contains("(icon_filter_off)", output.Last);
            Assert.Contains("Komplett ausgeliefert", output.Last);
        }

        [Fact]
        public void AnOrderShowsItsCustomerArticlesAndTotals()
        {
            var output = ShopPhone().Run("tap icon_actions", "tap Bestellungen", "tap # 20001", "tap Kaffeebohnen", "tap E-Mail", "tap Phone", "tap Anna Schmidt", "tap Phone");

            var order = output.Step(3);
            // The order's date is shown in Berlin time, so the expected date is computed in that
            // zone.
            var today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin")).ToString("dd.MM.yy");
            Assert.Equal("=== Bestellung 20001 === (back)", Output.Title(order));
            Assert.Contains("Anna Schmidt  [5] Lindenstraße 12  10115 Berlin (Deutschland)  " + today + " 08:15", order);
            Assert.Contains("Kaffeebohnen 1 kg  SW10003  18.50  2 x", order);
            Assert.Contains("Gesamt:  49.90 €", order);
            Assert.Contains("Zahlung:  Rechnung  [10] (Offen)", order);
            Assert.Contains("! opened URL: https://mein-shop.example/detail/103", output.Step(4));
            Assert.Contains("! mail to anna.schmidt@example.com", output.Step(5));
            Assert.Contains("! dialed: +49301234567", output.Step(6));
            Assert.Equal("=== Kunde #10001 === (back)", Output.Title(output.Step(7)));
            Assert.Contains("Geburtstag\n04/12/1985\nInterner Kommentar\nStammkundin", output.Step(7));
            Assert.Contains("! dialed: +49301234567", output.Last);
        }

        [Fact]
        public void OrderStatesChangeThroughThePickers()
        {
            // Steps 6 and 9 follow the first two "tap OK"; picking "Storniert" ends on the shop's
            // page.
            var output = ShopPhone().Run("tap icon_actions", "tap Bestellungen", "tap # 20008", "tap Offen", "pick In Bearbeitung", "tap OK",
                "tap Reserviert", "pick Komplett bezahlt", "tap OK", "tap In Bearbeitung", "pick Storniert", "tap OK");

            Assert.EndsWith("(In Bearbeitung (Wartet))", Output.Line(output.Step(6), "Bestellstatus:"));
            // The picker is closed after its OK.
            Assert.DoesNotContain("--- picker", output.Step(6));
            Assert.EndsWith("(Komplett bezahlt)", Output.Line(output.Step(9), "Zahlung:  Lastschrift"));
            Assert.Equal("12", Order("20008").GetProperty("PaymentState").GetString());
            Assert.Equal("4", Order("20008").GetProperty("OrderState").GetString());
            Assert.Equal("=== Mein Shop Deutschland ===", Output.Title(output.Last));
        }

        [Fact]
        public void ShopwareSixOrdersAlsoChangeTheirDeliveryState()
        {
            var phone = new Phone();
            phone.AddShop(_api.Url, "SW6_SWIADEMOSIX_sw6secret", "Storefront");
            // The first run reads which number the delivery-state field has, and the second run
            // taps that number instead of a fixed one.
            var order = phone.Run("tap icon_actions", "tap Bestellungen", "tap # 60001").Last;

            var output = phone.Run("tap icon_actions", "tap Bestellungen", "tap # 60001", "tap " + Output.Number(order, "Versandstatus:"), "pick Versandt", "tap OK");

            Assert.Contains("Zahlung:  Rechnung  [", order);
            Assert.EndsWith("(Offen)", Output.Line(order, "Versandstatus:  Standard  ["));
            Assert.EndsWith("(Versandt)", Output.Line(output.Last, "Versandstatus:  Standard  ["));
            // Picking "Versandt" is sent as state=shipped.
            Assert.Contains("/setdeliverystate?ordernumber=60001&state=shipped 200", _api.Log);
        }

        [Fact]
        public void TopListsFollowRangeAndSortModeAndOpenCustomers()
        {
            // Step(2) follows "tap Top Artikel", Step(3) "tap Alle", Step(4) "tap Umsatz", Step(7)
            // "tap Paul Becker" and Step(13) "tap 7 Tage".
            var output = ShopPhone().Run("tap icon_actions", "tap Top Artikel", "tap Alle", "tap Umsatz", "back",
                "tap Top Kunden", "tap 12 Monate", "tap Paul Becker", "tap Phone", "back", "back", "tap Top Hersteller", "tap 7 Tage", "tap Umsatz");

            Assert.Contains("Espressomaschine Classic  SW10002  249 €  1", output.Step(2));
            var all = output.Step(3).Split('\n').Where(l => l.Contains(" SW100")).ToList();
            Assert.Contains("Espressomaschine Classic", all.First());
            var byCount = output.Step(4).Split('\n').Where(l => l.Contains(" SW100")).ToList();
            Assert.Contains("Kaffeebohnen 1 kg  SW10003  462 €  25", byCount.First());
            // The range "Alle" goes out as range=all, and the sort tap as sortmode=1.
            Assert.Contains("/toparticles?shopid=1&range=all&sortmode=1 200", _api.Log);
            Assert.Contains("Jonas Weber  # 10002  809 €", output.Step(7));
            Assert.Equal("=== Kunde #10004 === (back)", Output.Title(output.Step(8)));
            // Tapping Phone on this customer must dial nothing.
            Assert.DoesNotContain("! dialed", output.Step(9));
            Assert.Contains("Brühwerk  2 Bestellungen  538 €", output.Step(13).Split('\n').First(l => l.Contains("Bestellungen  ")));
            Assert.Contains("Tassenwerk  4 Bestellungen  115 €", output.Last.Split('\n').First(l => l.Contains("Bestellungen  ")));
        }

        [Fact]
        public void ArticlesAreSavedOrLeftAsTheyWere()
        {
            var output = ShopPhone().Run("tap icon_actions", "tap Artikel bearbeiten", "type Suche Teekanne", "tap Teekanne", "type Lagerbestand 7",
                "toggle Hervorheben", "tap Speichern", "tap Teekanne", "type Lagerbestand 1", "toggle Aktiv", "tap Abbrechen");

            // Relies on the Teekanne being the fifth article of the server's list.
            var article = JsonDocument.Parse(_api.Data).RootElement.GetProperty("Accounts")[0].GetProperty("Articles")[4];
            Assert.Contains("Lagerbestand  [2] <15>", output.Step(4));
            Assert.Contains("Teekanne Glas  SW10005  24.90 €  7", output.Step(7));
            Assert.Equal(7, article.GetProperty("InStock").GetInt32());
            Assert.True(article.GetProperty("Highlight").GetBoolean());
            // The cancelled edit must leave stock 7 and the article active, on the server and in
            // the list.
            Assert.True(article.GetProperty("Active").GetBoolean());
            Assert.Contains("Teekanne Glas  SW10005  24.90 €  7", output.Last);
        }
    }
}
