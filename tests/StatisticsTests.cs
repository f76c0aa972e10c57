using System;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace ShopManager.Tests
{
    /// <summary>Statistics, overview and shop actions.</summary>
    public class StatisticsTests : IClassFixture<ShopApi>
    {
        readonly ShopApi _api;

        public StatisticsTests(ShopApi api)
        {
            _api = api;
        }

        [Fact]
        public void TheStatisticsShowTodayAndEveryRangeInBothOrientations()
        {
            var phone = new Phone();
            phone.AddShop(_api.Url, "mainshop-key", "Mein Shop");

            // Step(1) follows "answer OK", Step(3) "back", Step(4) "tap Wochen", Step(5) a
            // rotation and Step(7) the rotation after "tap Monate".
            var output = phone.Run("answer OK", "tap icon_actions", "back", "tap Wochen", "rotate", "tap Monate", "rotate");

            Assert.Contains("Bestellungen heute  2  Umsatz heute  299 €", output.Step(1));
            Assert.Contains("Offene Bestellungen  2  In Bearbeitung  2  Aktuelle Nutzer  4", output.Step(1));
            Assert.Contains("Summen 7 Tage\nBestellungen  8  Neukunden  2  Besucher  331", output.Step(3));
            Assert.Contains("Summen 8 Wochen", output.Step(4));
            // The rotated page shows no sums.
            Assert.DoesNotContain("Summen", output.Step(5));
            Assert.Contains("Summen 12 Monate", output.Step(7));
            // Every range and orientation asks for its own range value, so all five must have been
            // requested.
            foreach (var range in new[] { "day", "week", "week2", "month2", "month" })
                Assert.Contains($"/statistics?range={range}&shopid=1 200", _api.Log);

            // A statistics page left for another one no longer follows the rotation.
            var before = _api.Log.Length;
            phone.Run("menu", "tap Mein Shop", "rotate");
            // Only the page shown now asks for the rotated day range, once.
            Assert.Single(_api.Log.Substring(before).Split('\n'), l => l.EndsWith("/statistics?range=day2&shopid=1 200"));
        }

        [Fact]
        public void ThePluginUpdateNoticeShowsOncePerShop()
        {
            var phone = new Phone();
            phone.AddShop(_api.Url, "mainshop-key", "My Shop UK");

            var first = phone.Run("answer OK");
            var second = phone.Run();
            // the demo shop's plugin reports "1.3.2-beta"
            var suffixed = new Phone().AddShop(_api.Url, "demoshop-key");

            Assert.Contains("? alert: New Version: Bitte aktualisieren Sie das Shopmanager-Plugin in Shopware. [OK]", first.Text);
            Assert.DoesNotContain("? alert", second.Text);
            // A version with a suffix like this one must not raise the update notice.
            Assert.DoesNotContain("? alert", suffixed.Text);
        }

        [Fact]
        public void FromApiVersionFourTheSumsLeaveOutTheLastDataPoint()
        {
            var version4 = new Phone();
            version4.AddShop(_api.Url, "mainshop-key", "Mein Shop");
            var version3 = new Phone();
            var screen3 = version3.AddShop(_api.Url, "SW6_SWIADEMOSIX_sw6secret", "Storefront").Last;
            var screen4 = version4.Run("answer OK").Last;

            var orders4 = Output.Points(screen4, "Bestellungen", 1);
            var orders3 = Output.Points(screen3, "Bestellungen", 1);
            // Version 4 shows 8 points and its total leaves one of them out.
            Assert.Equal(8, orders4.Count);
            Assert.Equal(orders4.Skip(1).Sum(), Output.Figure(screen4.Split('\n').Last(l => l.StartsWith("Bestellungen  ")), "Bestellungen"));
            // Version 3 shows 7 points and its total sums them all.
            Assert.Equal(7, orders3.Count);
            Assert.Equal(orders3.Sum(), Output.Figure(screen3.Split('\n').Last(l => l.StartsWith("Bestellungen  ")), "Bestellungen"));
        }

        [Fact]
        public void TheEstimateCompletesTodaysTurnoverToAWholeDayAndWeek()
        {
            var phone = new Phone();
            phone.AddShop(_api.Url, "mainshop-key", "Mein Shop");
            var berlin = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
            var before = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, berlin);

            var output = phone.Run("answer OK", "tap Wochen");

            var after = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, berlin);
            var estimate = Output.Points(output.Step(1), "Umsatz", 2);
            // Today's turnover is the sum of today's two orders, 298.90.
            const double today = 49.90 + 249.00;
            Assert.All(estimate.Take(estimate.Count - 1), e => Assert.Equal(0, e));
            // The estimate adds what the hours so far project onto 24 hours; at 11:30 it is 298.90
            // / 12 * 24 - 298.90 = 298.90. Both clock readings are tried in case an hour passes
            // during the run.
            Assert.Contains(new[] { before, after }, now => Math.Abs(today / (now.Hour + 1) * 24 - today - estimate.Last()) < 0.01);
            // The week runs from Monday: on its n-th day the turnover so far counts for n of 7 days.
            var weekEstimate = Output.Points(output.Last, "Umsatz", 2).Last();
            var orders = JsonDocument.Parse(_api.Data).RootElement.GetProperty("Accounts")[0].GetProperty("Orders").EnumerateArray()
                .Where(o => o.GetProperty("ShopId").GetString() == "1").ToList();
            Assert.Contains(new[] { before, after }, now =>
            {
                // Maps Monday to 1 and Sunday to 7: Sunday is 0, and (0 + 6) % 7 + 1 = 7.
                var days = ((int)now.DayOfWeek + 6) % 7 + 1;
                // Orders fewer days old than the days of the week so far fall into this week.
                var week = orders.Where(o => o.GetProperty("DaysAgo").GetInt32() < days)
                    .Sum(o => o.GetProperty("Lines").EnumerateArray().Sum(l => l.GetProperty("Quantity").GetInt32() * l.GetProperty("Price").GetDouble()));
                // On a Wednesday with 300 so far, the estimate is 300 / 3 * 7 - 300 = 400.
                return Math.Abs(week / days * 7 - week - weekEstimate) < 0.01;
            });
        }

        [Fact]
        public void TheOverviewSumsTheShopsPerRange()
        {
            var phone = new Phone();
            phone.AddShop(_api.Url, "mainshop-key", "Mein Shop");

            var output = phone.AddShop(_api.Url, "mainshop-key", "My Shop UK",
                "answer OK", "menu", "tap Gesamtübersicht", "tap Gestern", "menu", "action My Shop UK Löschen", "menu");

            Assert.Contains("(Gesamtübersicht)", output.Step(10));
            Assert.Contains("pie: Mein Shop=299, My Shop UK=50", output.Step(11));
            // The shops use € and £, so no money total is shown.
            Assert.Contains("- unterschiedliche Währungen -", output.Step(11));
            // The total is the order count: 2 from Mein Shop and 1 from My Shop UK.
            Assert.Contains("Summe: 3", output.Step(11));
            Assert.Contains("pie: Mein Shop=30, My Shop UK=0", output.Step(12));
            // With only one shop left, the overview entry disappears from the menu.
            Assert.DoesNotContain("(Gesamtübersicht)", output.Last);
        }

        [Fact]
        public void MaintenanceAndTheShopMessageChangeTheShopAfterConfirmation()
        {
            var phone = new Phone();
            phone.AddShop(_api.Url, "mainshop-key", "My Shop UK");

            var output = phone.Run("answer OK", "tap icon_actions", "toggle Wartungsmodus", "answer OK", "answer Ja",
                "toggle Wartungsmodus", "answer OK", "answer Nein", "tap Bearbeiten", "answer Heute geschlossen", "answer OK");

            // Relies on My Shop UK being the second shop of the server's list.
            var shop = JsonDocument.Parse(_api.Data).RootElement.GetProperty("Accounts")[0].GetProperty("Shops")[1];
            Assert.Contains("? confirm: Soll der Wartungsmodus jetzt EINgeschaltet werden? [Ja] [Nein]", output.Step(4));
            Assert.Contains("! toast Success (3s): OK: Der Wartungmodus wurde erfolgreich EINgeschaltet.", output.Step(5));
            Assert.True(shop.GetProperty("Maintenance").GetBoolean());
            // The switch shows off at Step(6) and on again at Step(8), so declining with "Nein"
            // undoes the toggle.
            Assert.Contains("Wartungsmodus  [8] (off)", output.Step(6));
            Assert.Contains("Wartungsmodus  [8] (on)", output.Step(8));
            Assert.Contains("! toast Success (3s): OK: Die Shop-Mitteilung wurde erfolgreich gesetzt.", output.Last);
            Assert.Equal("Heute geschlossen", shop.GetProperty("Message").GetString());
        }
    }
}
