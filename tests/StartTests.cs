using System.Linq;
using Xunit;

namespace ShopManager.Tests
{
    /// <summary>Start, settings, fingerprint lock, info, push, deep link, update check.</summary>
    public class StartTests : IClassFixture<ShopApi>
    {
        readonly ShopApi _api;

        public StartTests(ShopApi api)
        {
            _api = api;
        }

        [Fact]
        public void WithoutShopsTheAppAsksForOne()
        {
            // A run with no commands shows the start screen only.
            var start = new Phone().Run().Last;

            Assert.Contains("(Bitte wählen Sie einen Shop aus.)", start);
            Assert.Contains("(Oder fügen Sie einen Demo-Shop hinzu.)", start);
            Assert.Contains("! badge: 0", start);
        }

        [Fact]
        public void TheNextStartOpensTheLastShopAndResumeRefreshesIt()
        {
            var phone = new Phone();
            phone.AddShop(_api.Url, "mainshop-key", "Mein Shop");
            phone.AddShop(_api.Url, "mainshop-key", "My Shop UK");

            var before = Requests("/statistics?range=day&shopid=2");
            // This run is a new start, so it opens My Shop UK, the shop added last.
            var output = phone.Run("answer OK", "theme dark", "resume");

            Assert.Equal("=== My Shop United Kingdom ===", Output.Title(output.Text));
            Assert.Contains("\"apptheme\": \"dark\"", phone.Stored("settings.json"));
            Assert.Contains("! badge: 0", output.After("resume"));
            // One request comes from the start and one from the resume.
            Assert.Equal(before + 2, Requests("/statistics?range=day&shopid=2"));
        }

        int Requests(string path) => _api.Log.Split('\n').Count(l => l.Contains(path) && l.EndsWith(" 200"));

        [Fact]
        public void SettingsAreStoredAndTheVersionShown()
        {
            var phone = new Phone();
            var settings = phone.Run("menu", "tap icon_settings", "toggle Zugriffsschutz", "toggle Dark-Mode", "back");
            // A second run starts the app again, so the switched-on settings must have been
            // stored.
            var again = phone.Run("answer OK", "menu", "tap icon_settings").Last;

            // Step(2) is the settings page after "tap icon_settings".
            Assert.Contains("App-Version: 1.0.0 / 1", settings.Step(2));
            Assert.Equal("=== Shopmanager === (menu)", Output.Title(settings.Last));
            Assert.Contains("(falls unterstützt)  [1] (on)", again);
            Assert.Contains("(App-Neustart erforderlich)  [2] (on)", again);
        }

        [Fact]
        public void TheFingerprintLockKeepsTheMenuClosedUntilAnswered()
        {
            var phone = new Phone();
            phone.Run("menu", "tap icon_settings", "toggle Zugriffsschutz");

            // Cancelling the fingerprint prompt leaves the menu locked.
            var locked = phone.Run("cancel", "menu");
            var unlocked = phone.Run("cancel", "tap icon_fingerprint", "answer OK", "menu");

            Assert.Contains("Willkommen beim Shopmanager!", locked.Last);
            Assert.Contains("! the menu is locked", locked.Last);
            Assert.Contains("? fingerprint:", unlocked.After("tap icon_fingerprint"));
            Assert.Equal("=== Shopmanager === (menu)", Output.Title(unlocked.Last));
        }

        [Fact]
        public void TheInfoPageAndTheLinksOpen()
        {
            var output = new Phone().Run("tap lanridor.png", "menu", "tap icon_feedback", "tap icon_info");

            Assert.Contains("! opened URL: https://www.lanridor.example/", output.After("tap lanridor.png"));
            Assert.Contains("! opened URL: https://plugins.vendor.example/support/P01408", output.After("tap icon_feedback"));
            Assert.Contains("Impressum", output.Last);
            Assert.Contains("App-Version: 1.0.0 / 1", output.Last);
        }

        [Fact]
        public void APushNotificationShowsItsShopAndLink()
        {
            var phone = new Phone();
            phone.AddShop(_api.Url, "mainshop-key", "Mein Shop");
            phone.AddShop(_api.Url, "mainshop-key", "My Shop UK");

            // apikey=mainshop-key_1 finds Mein Shop through FindByApiKey, since its ShopId is 1.
            var output = phone.Run("answer OK",
                "push title=Neue Bestellung;body=Bestellung 20001;type=2;apikey=mainshop-key_1;linktitle=Zur Bestellung;linkurl=https://mein-shop.example/20001",
                "tap Zur Bestellung", "tap Schließen", "pushopen title=Ohne Text;type=1");

            var message = output.After("push title");
            Assert.Equal("=== Mitteilung ===", Output.Title(message));
            Assert.Contains("Mein Shop Deutschland\nBestellung 20001\n[1] (Zur Bestellung)", message);
            Assert.Contains("! opened URL: https://mein-shop.example/20001", output.After("tap Zur Bestellung"));
            Assert.Equal("=== Mein Shop Deutschland ===", Output.Title(output.After("tap Schließen")));
            Assert.DoesNotContain("Mitteilung", output.Last);
        }

        [Fact]
        public void ADeepLinkShowsTheShopWithThatHost()
        {
            var phone = new Phone();
            phone.AddShop(_api.Url, "mainshop-key", "Mein Shop");
            // The second shop runs on "localhost", so only the first one has the host of the deep
            // link.
            phone.AddShop(_api.Url.Replace("127.0.0.1", "localhost"), "mainshop-key", "My Shop UK");

            var output = phone.Run("answer OK", "url " + _api.Url);

            Assert.Equal("=== Mein Shop Deutschland ===", Output.Title(output.After("url")));
        }

        [Fact]
        public void ANewerStoreVersionAsksToUpdate()
        {
            var phone = new Phone();
            // The store offers 1.1.0, above the app's 1.0.0, so the update question must appear.
            phone.Environment["STORE_VERSION"] = "1.1.0";

            var output = phone.Run("answer Yes");

            Assert.Contains("? alert: New Version: Eine neue Version der App ist verfügbar. Jetzt aktualisieren? [Yes] [No]", output.Text);
            Assert.Contains("! store: app page opened", output.Last);
        }

        [Fact]
        public void TheTwentyFifthOpenAsksForAReview()
        {
            var phone = new Phone();
            // The first run creates the settings folder that the file is written into.
            phone.Run();
            // The count is stored as a string; with 23 the next two runs are the 24th and 25th
            // open.
            System.IO.File.WriteAllText(System.IO.Path.Combine(phone.DataHome, "ShopManager", "settings.json"), "{\"opencount\": \"23\"}");

            var open24 = phone.Run();
            var open25 = phone.Run();

            Assert.DoesNotContain("review requested", open24.Text);
            Assert.Contains("! store: review requested", open25.Text);
        }
    }
}
