using System;
using System.IO;
using Xunit;

namespace ShopManager.Tests
{
    /// <summary>Keeps the app's Realm of this test process in a folder of its own.</summary>
    public class AppData
    {
        public AppData()
        {
            // The fixture is built before the class's first test, so this must run before Api.DB
            // is first used; a new temp folder keeps rows of earlier runs out of the lookups.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("shopmanager-rules").FullName);
        }
    }

    /// <summary>The rules that several features rest on, through the app's own classes.</summary>
    public class RuleTests : IClassFixture<AppData>
    {
        [Fact]
        public void FindByApiKeyFindsTheStoredShopOfKeyAndShopId()
        {
            Api.DB.Write(() =>
            {
                Api.DB.Add(new ShopConfig { ApiKey = "key1", ShopId = "2", Shopname = "Zwei" });
                // An empty ShopId is how a summarised shop is stored, as ShopTests shows with
                // "*Mein Shop*".
                Api.DB.Add(new ShopConfig { ApiKey = "key1", ShopId = "", Shopname = "*Alle*" });
            });

            // The lookup key is ApiKey, underscore, ShopId, so "key1_" finds the summarised row.
            Assert.Equal("Zwei", ShopConfig.FindByApiKey("key1_2").Shopname);
            Assert.Equal("*Alle*", ShopConfig.FindByApiKey("key1_").Shopname);
            // A key without an underscore or with an unknown part gives an empty ShopConfig, not
            // null.
            Assert.Equal("", ShopConfig.FindByApiKey("key1").ApiKey);
            Assert.Equal("", ShopConfig.FindByApiKey("other_2").ApiKey);
            Assert.Equal("", ShopConfig.FindByApiKey("").ApiKey);
        }

        [Fact]
        public void AddressesPutTheCompanyFirstAndOnlyBillingLeavesOutEmptyLines()
        {
            var country = new Country { Name = "DE" };
            var billing = new Billing { Company = "Firma", FirstName = "Eva", LastName = "Roth", Street = "Weg 1", ZipCode = "12345", City = "Ort", Country = country };
            var shipping = new Shipping { FirstName = "Eva", LastName = "Roth", Street = "Weg 1", ZipCode = "12345", City = "Ort", Country = country, Phone = "0" };

            Assert.Equal("Firma\nEva Roth", billing.FullName);
            Assert.Equal("Weg 1\n12345 Ort (DE)", billing.FullAddress);
            Assert.Equal("Eva Roth", shipping.FullName);
            // Shipping keeps its empty address lines where billing drops them.
            Assert.Equal("Weg 1\n\n\n12345 Ort (DE)", shipping.FullAddress);
            // Billing has no phone set, while shipping's "0" counts as one.
            Assert.False(billing.HasPhone);
            Assert.True(shipping.HasPhone);
        }

        [Fact]
        public void CredentialsTellEventsAndShopwareSixKeys()
        {
            // An empty URL or an empty key is refused.
            Assert.False(Api.SetCredentials("", "some-key"));
            Assert.False(Api.SetCredentials("http://shop.example", ""));

            Assert.True(Api.SetCredentials("http://shop.example", "events-key.evt"));
            Assert.True(Api.IsEventsShop);
            Assert.False(Api.IsShopware6);

            Assert.True(Api.SetCredentials("http://shop.example", "SW6_client_secret"));
            Assert.False(Api.IsEventsShop);
            Assert.True(Api.IsShopware6);
        }

        [Fact]
        public void AQrCodeSplitsIntoUrlAndKeyOnlyAtOneAt()
        {
            // The QR text is split at its "@" into URL and key.
            Api.getParts("http://shop.example@key", out var url, out var key);
            Api.getParts("http://shop.example", out var noUrl, out var noKey);

            Assert.Equal(("http://shop.example", "key"), (url, key));
            // Without an "@" both parts come back empty.
            Assert.Equal(("", ""), (noUrl, noKey));
        }
    }
}
