using System.Linq;
using Xunit;

namespace ShopManager.Tests
{
    /// <summary>Events, participants and the check-in answers.</summary>
    public class EventTests : IClassFixture<ShopApi>
    {
        readonly ShopApi _api;

        public EventTests(ShopApi api)
        {
            _api = api;
        }

        Output AtSommerfest(params string[] commands)
        {
            var phone = new Phone();
            // A key like this one makes the app treat the shop as an events shop, as RuleTests
            // checks through SetCredentials.
            phone.AddShop(_api.Url, "events-key.evt");
            // "tap Sommerfest" runs first, so Step(1) is the event page and every later step
            // number counts that tap.
            return phone.Run(new[] { "tap Sommerfest" }.Concat(commands).ToArray());
        }

        /// <summary>
        /// One scan takes two commands, so the first scan's result is Step(3): the event tap, "tap
        /// Scannen", then the scan.
        /// </summary>
        static string[] Scan(string ticket) => new[] { "tap Scannen", "scan " + ticket };

        /// <summary>
        /// Takes the second space-separated word of the line, so the count must follow
        /// "eingecheckt: " directly.
        /// </summary>
        static int CheckedIn(string screen) => int.Parse(Output.Line(screen, "eingecheckt: ").Split(' ')[1]);

        [Fact]
        public void ATicketIsCheckedInOnce()
        {
            var output = AtSommerfest(Scan("TICKET-1001").Concat(Scan("TICKET-1001")).ToArray());

            Assert.Contains("Sommerfest  Seebühne, Konstanz, DE", output.Step(0));
            Assert.Contains("! toast Success (3s): OK: Teilnehmer Anna Schmidt wurde EINgecheckt", output.Step(3));
            Assert.Contains("! sound: ping.mp3", output.Step(3));
            // The first scan must add exactly one to the count shown before it.
            Assert.Equal(CheckedIn(output.Step(1)) + 1, CheckedIn(output.Step(3)));
            Assert.Contains("Anna Schmidt  #1001  eingecheckt  [x]", output.Step(3));
            Assert.Contains("! toast Error (3s): Achtung: Das Ticket wurde bereits eingecheckt!", output.Last);
            Assert.Contains("! sound: error.mp3", output.Last);
        }

        [Fact]
        public void TicketsOfAnotherEventOrUnknownOnesAreRefused()
        {
            var output = AtSommerfest(Scan("TICKET-2001").Concat(Scan("TICKET-9999")).ToArray());

            Assert.Contains("! toast Warning (3s): Achtung: Das ist ein Ticket eines anderen Events. Teilnehmer wurde NICHT eingecheckt.", output.Step(3));
            Assert.Contains("! toast Error (3s): Achtung: Das Ticket wurde nicht akzeptiert!", output.Last);
        }

        [Fact]
        public void ACancelledTicketIsCheckedInOnlyWhenForced()
        {
            // The first "Nein" leaves the cancelled ticket out; only the second scan, answered
            // "Ja", checks it in.
            var output = AtSommerfest(Scan("TICKET-1003").Concat(new[] { "answer Nein" }).Concat(Scan("TICKET-1003")).Concat(new[] { "answer Ja" }).ToArray());

            Assert.Contains("? confirm: Das Ticket wurde storniert. Soll es trotzdem eingecheckt werden? [Ja] [Nein]", output.Step(3));
            Assert.Contains("! toast Warning (3s): Achtung: Das Ticket wurde NICHT eingecheckt.", output.Step(4));
            Assert.Contains("Lena Fischer  #1003  storniert", output.Step(4));
            Assert.Contains("! toast Success (3s): OK: Teilnehmer Lena Fischer wurde EINgecheckt", output.Last);
            // Only the forced check-in carries force=1 in its request.
            Assert.Contains("/checkin?hash=TICKET-1003&toggle=0&eventid=11&force=1 200", _api.Log);
        }

        [Fact]
        public void TheSwipeActionChecksInAndOutButRefusesExternalParticipants()
        {
            // The same swipe action twice checks in and then out again.
            var output = AtSommerfest("action Marie Wagner Ein-/Auschecken", "action Marie Wagner Ein-/Auschecken", "action Paul Becker Ein-/Auschecken");

            Assert.Contains("Teilnehmer Marie Wagner wurde EINgecheckt", output.Step(2));
            Assert.Contains("Teilnehmer Marie Wagner wurde AUSgecheckt", output.Step(3));
            Assert.Contains("Marie Wagner  #1005  gebucht  [ ]", output.Step(3));
            Assert.Contains("! toast Warning (3s): Achtung: Extern gebuchte Teilnehmer können nicht eingecheckt werden.", output.Last);
        }

        [Fact]
        public void ShopwareSixEventsUseTheirOwnPaths()
        {
            var phone = new Phone();
            phone.AddShop(_api.Url, "SW6_SWIAEVENTS_evtsecret.evt");

            var output = phone.Run(new[] { "tap Weinprobe" }.Concat(Scan("TICKET-6001")).ToArray());

            Assert.Contains("Emily Clarke  #6001  eingecheckt  [x]", output.Last);
            // Shopware 6 event check-ins put the ticket into the path instead of a query string.
            Assert.Contains("GET /api/elririx/eventsapp/checkin/TICKET-6001/0/e61/0 200", _api.Log);
        }
    }
}
