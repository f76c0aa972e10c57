using Xunit;

namespace ShopManager.Tests
{
    /// <summary>The shop API stand-in at the demo shop's address from the app's resources.</summary>
    public class DemoShopApi : ShopApi
    {
        public DemoShopApi() : base(5080)
        {
        }
    }

    /// <summary>Adding the demo shop, and the demo shop refusing the shop actions.</summary>
    public class DemoShopTests : IClassFixture<DemoShopApi>
    {
        [Fact]
        public void TheDemoShopIsPrefilledMarkedAndRefusesChanges()
        {
            var phone = new Phone();

            var output = phone.Run("tap Oder fügen Sie einen Demo-Shop hinzu.", "tap Verbindung prüfen", "tap Schließen", "tap icon_actions",
                "toggle Wartungsmodus", "tap Bearbeiten", "answer Geschlossen");

            Assert.Contains("[1] entry \"inkl. http:// oder https://\": \"http://127.0.0.1:5080\"", output.Step(1));
            Assert.DoesNotContain("QR-Code", output.Step(1));
            Assert.Contains("\"IsDemo\": true,", phone.Stored("default.realm.json"));
            Assert.Contains("! toast Info (3s): Hinweis: Im Demo-Shop ist das nicht möglich.", output.After("toggle Wartungsmodus"));
            Assert.Contains("! toast Info (3s): Hinweis: Im Demo-Shop ist das nicht möglich.", output.Last);
            Assert.Contains("Shop-Mitteilung  Willkommen im Demo-Shop  ", output.Last);
        }
    }
}
