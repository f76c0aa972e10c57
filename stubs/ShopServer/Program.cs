// Shop API stand-in: the shop's Shopmanager and events plugin API that src/Api.cs calls, for Shopware 5
// (HTTP Basic) and Shopware 6 (OAuth token), with every answer computed from the JSON data file.
// Start: dotnet run --project stubs/ShopServer [--urls http://127.0.0.1:PORT] [--data FILE]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ShopServer;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
builder.WebHost.UseUrls(urls);
var dataFile = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
var json = new JsonSerializerOptions { PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true, WriteIndented = true };
var data = JsonSerializer.Deserialize<ServerData>(File.ReadAllText(dataFile), json);
var tokens = new Dictionary<string, (Account Account, DateTime Expires)>();
var gate = new object();

void Save() => File.WriteAllText(dataFile, JsonSerializer.Serialize(data, json));

// Shopware 5: HTTP Basic with the plugin's user and the key as password; Shopware 6: a bearer token.
// The events calls take only events shops; the Shopmanager calls take every shop.
Account Authenticate(HttpContext ctx, bool sw6, bool events)
{
    var header = ctx.Request.Headers.Authorization.ToString();
    Account account = null;
    if (!sw6 && header.StartsWith("Basic "))
    {
        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
        account = data.Accounts.FirstOrDefault(a => !a.IsShopware6 && pair.Length == 2 && a.Key == pair[1]
            && pair[0] == (a.Events ? "ElririxEvents" : "ElririxShopmanager"));
    }
    else if (sw6 && header.StartsWith("Bearer ") && tokens.TryGetValue(header.Substring(7), out var token) && token.Expires > DateTime.UtcNow)
    {
        account = token.Account;
    }
    return account != null && (account.Events || !events) ? account : null;
}

IResult Refuse(HttpContext ctx, bool sw6)
{
    if (!sw6)
        ctx.Response.Headers.WWWAuthenticate = "Basic realm=\"Shopmanager\"";
    return Results.StatusCode(401);
}

JsonObject Node(object value) => JsonSerializer.SerializeToNode(value, json).AsObject();

IResult Answer(JsonObject body) => Results.Text(body.ToJsonString(), "application/json");

// The fields every answer carries, which the app copies onto its stored shop.
JsonObject Common(Account account, string shopId, int success = 1, string error = "")
{
    var shop = account.ShopsOf(shopId).FirstOrDefault() ?? account.Shops.First();
    return new JsonObject
    {
        ["Success"] = success, ["Error"] = error, ["ApiVersion"] = account.ApiVersion, ["PluginVersion"] = account.PluginVersion,
        ["Version"] = account.Version, ["Maintenance"] = shop.Maintenance, ["Message"] = shop.Message,
    };
}

JsonObject With(JsonObject body, string name, object value)
{
    body[name] = value as JsonNode ?? JsonSerializer.SerializeToNode(value, json);
    return body;
}

object ShopOf(Account account, Subshop shop) => new
{
    shop.ShopId, shop.Shopname, shop.Shoptitle, shop.Shophost, shop.Currency, shop.CurrencyPos, shop.Maintenance, shop.Message,
    account.Version, account.Revision, account.ApiVersion, ShopwareApi = account.IsShopware6 ? 6 : 5
};

// The shop list answer: each listed shop with the account's versions.
IResult ShopsAnswer(Account account, IEnumerable<Subshop> shops) => Answer(new JsonObject
{
    ["Shops"] = JsonSerializer.SerializeToNode(shops.Select(s => ShopOf(account, s)), json),
    ["ApiVersion"] = account.ApiVersion, ["Success"] = 1
});

Article ArticleOf(Account account, string number) => account.Articles.FirstOrDefault(a => a.ArticleNumber == number) ?? new Article { ArticleNumber = number };

State StateOf(List<State> states, string id) => states.FirstOrDefault(s => s.Id == id) ?? new State();

object CustomerOf(Account account, string number)
{
    var c = account.Customers.FirstOrDefault(x => x.Number == number);
    return c == null ? null : new { c.Number, c.Title, c.FirstName, c.LastName, c.EMail, Birthday = c.Birthday ?? DateTime.MinValue, c.InternalComment, c.Shipping, c.Billing };
}

object OrderOf(Account account, Order o, int pos)
{
    var shop = account.Shops.FirstOrDefault(s => s.ShopId == o.ShopId) ?? account.Shops.First();
    var state = StateOf(account.OrderStates, o.OrderState);
    var payment = StateOf(account.PaymentStates, o.PaymentState);
    return new
    {
        Pos = pos, o.Number, Status = int.TryParse(o.OrderState, out var s) ? s : 0, Cleared = int.TryParse(o.PaymentState, out var p) ? p : 0,
        InvoiceAmount = Math.Round(o.Amount, 2), shop.Currency, o.PartnerId, OrderTime = account.TimeOf(o),
        Customer = CustomerOf(account, o.CustomerNumber), account.Customers.FirstOrDefault(c => c.Number == o.CustomerNumber)?.Billing,
        Payment = StateOf(account.PaymentMeans, o.Payment), PaymentStatus = new { payment.Name, payment.Description },
        OrderStatus = new { state.Name, state.Description }, Dispatch = StateOf(account.Dispatches, o.Dispatch),
        DeliveryStatus = StateOf(account.DeliveryStates, o.DeliveryState), CustomerComment = o.Comment,
        Details = o.Lines.Select(l =>
        {
            var a = ArticleOf(account, l.ArticleNumber);
            return new { a.ArticleId, a.ArticleNumber, a.ArticleName, a.Image, a.Url, Price = l.Price, l.Quantity };
        })
    };
}

// Orders of a top-list range: all, 12 months, 8 weeks, 7 days, yesterday or today.
IEnumerable<Order> InRange(Account account, string shopId, string range)
{
    var today = account.Now.Date;
    return account.OrdersOf(shopId).Where(o =>
    {
        var day = account.TimeOf(o).Date;
        switch (range)
        {
            case "all": return true;
            case "month": return day > today.AddMonths(-12);
            case "week": return day > today.AddDays(-56);
            case "day": return day > today.AddDays(-7);
            case "yesterday": return day == today.AddDays(-1);
            default: return day == today;
        }
    });
}

JsonObject Statistics(Account account, string shopId, string range)
{
    var now = account.Now;
    var periods = new Periods(now, range, account.ApiVersion);
    var shops = account.ShopsOf(shopId).ToList();
    int span = Math.Max(periods.Count, periods.Count + periods.Window);
    var turnover = new double[span];
    var orders = new int[span];
    var customers = new int[span];
    var visitors = new int[span];
    foreach (var o in account.OrdersOf(shopId))
    {
        int i = periods.IndexOf(account.TimeOf(o));
        if (i < 0 || i >= span) continue;
        turnover[i] += o.Amount;
        orders[i]++;
    }
    foreach (var c in account.Customers.Where(c => shopId == "" || c.ShopId == shopId))
    {
        int i = periods.IndexOf(now.Date.AddDays(-c.RegisteredDaysAgo));
        if (i >= 0 && i < span) customers[i]++;
    }
    foreach (var v in shops.SelectMany(s => s.Visitors))
    {
        int i = periods.IndexOf(now.Date.AddDays(-v.DaysAgo));
        if (i >= 0 && i < span) visitors[i] += v.Count;
    }
    var points = Enumerable.Range(0, periods.Count).Select(i => new
    {
        Item = i, Turnover = Math.Round(turnover[i], 2), Visitors = visitors[i], NewCustomers = customers[i], Orders = orders[i]
    }).ToList();
    var gd = periods.Window == 0 ? new List<double>() : Enumerable.Range(0, periods.Count)
        .Select(i => Math.Round(turnover.Skip(i).Take(periods.Window).Average(), 2)).ToList();
    var open = account.OrdersOf(shopId).Count(o => o.OrderState is "0" or "open");
    var pending = account.OrdersOf(shopId).Count(o => o.OrderState is "1" or "in_progress");
    int totalOrders = points.Sum(p => p.Orders), totalVisitors = points.Sum(p => p.Visitors);
    var first = shops.FirstOrDefault() ?? account.Shops.First();
    var today = account.OrdersOf(shopId).Where(o => o.DaysAgo == 0).ToList();
    var stats = new
    {
        Data = points, Gd = gd, Conversion = totalVisitors > 0 ? Math.Round(100.0 * totalOrders / totalVisitors, 2) : 0,
        OrdersOpen = open, OrdersPending = pending, TotalTurnover = points.Sum(p => p.Turnover), TotalOrders = totalOrders,
        TotalCustomers = points.Sum(p => p.NewCustomers), TotalVisitors = totalVisitors, TodayTurnover = Math.Round(today.Sum(o => o.Amount), 2),
        TodayVisitors = shops.SelectMany(s => s.Visitors).Where(v => v.DaysAgo == 0).Sum(v => v.Count),
        TodayNewCustomers = account.Customers.Count(c => (shopId == "" || c.ShopId == shopId) && c.RegisteredDaysAgo == 0), TodayOrders = today.Count,
        CurrentUsers = shops.Sum(s => s.CurrentUsers)
    };
    var body = Common(account, shopId);
    body["ApiVersion"] = account.ApiVersion.ToString();
    foreach (var pair in Node(new
    {
        account.Revision, first.Shopname, first.Shoptitle, first.Shophost, Statistics = stats, DateInterval = range,
        DateFrom = now.Date.AddDays(-(periods.Count - 1)), DateTo = now, account.TimeZone
    }))
        body[pair.Key] = pair.Value?.DeepClone();
    return body;
}

IResult ShopManagerCall(HttpContext ctx, Account account, string name, string shopId)
{
    var q = ctx.Request.Query;
    switch (name)
    {
        case "shop":
            return ShopsAnswer(account, account.ShopsOf(shopId));
        case "statistics":
            return Answer(Statistics(account, shopId, q["range"].ToString() is var r && r != "" ? r : "day"));
        case "orders":
            var number = q["ordernumber"].ToString();
            var search = q["search"].ToString();
            var list = account.OrdersOf(shopId).Where(o => number == "" || o.Number == number)
                .Where(o => search == "" || o.Number.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || account.Customers.Any(c => c.Number == o.CustomerNumber && (c.FirstName + " " + c.LastName).Contains(search, StringComparison.OrdinalIgnoreCase)))
                .Where(o => q["filter[dispatch]"].ToString() is var f && (f == "" || o.Dispatch == f))
                .Where(o => q["filter[orderstatus]"].ToString() is var f && (f == "" || o.OrderState == f))
                .Where(o => q["filter[paymentmean]"].ToString() is var f && (f == "" || o.Payment == f))
                .Where(o => q["filter[paymentstatus]"].ToString() is var f && (f == "" || o.PaymentState == f))
                .Where(o => q["filter[deliverystatus]"].ToString() is var f && (f == "" || o.DeliveryState == f))
                .OrderBy(o => o.DaysAgo).ThenByDescending(o => o.Time).ToList();
            return Answer(With(Common(account, shopId), "Data", list.Select((o, i) => OrderOf(account, o, i + 1))));
        case "states":
            var states = q["group"].ToString() switch
            {
                "state" => account.OrderStates, "payment" => account.PaymentStates, "paymentmeans" => account.PaymentMeans,
                "dispatch" => account.Dispatches, "delivery" => account.DeliveryStates, _ => new List<State>()
            };
            return Answer(With(Common(account, shopId), "Data", states));
        case "setorderstate":
        case "setpaymentstate":
        case "setdeliverystate":
            var order = account.Orders.FirstOrDefault(o => o.Number == q["ordernumber"].ToString());
            var group = name == "setorderstate" ? account.OrderStates : name == "setpaymentstate" ? account.PaymentStates : account.DeliveryStates;
            var id = q["state"].ToString();
            if (order == null)
                return Answer(Common(account, shopId, 0, "Die Bestellung wurde nicht gefunden."));
            if (group.All(s => s.Id != id))
                return Answer(Common(account, order.ShopId, 0, "Unbekannter Status."));
            if (name == "setorderstate") order.OrderState = id;
            else if (name == "setpaymentstate") order.PaymentState = id;
            else order.DeliveryState = id;
            Save();
            return Answer(Common(account, order.ShopId));
        case "articles":
            var query = q["query"].ToString();
            var exact = q["exact"] == "1";
            var articles = account.Articles.Where(a => exact ? a.ArticleNumber == query
                : query == "" || a.ArticleNumber.Contains(query, StringComparison.OrdinalIgnoreCase) || a.ArticleName.Contains(query, StringComparison.OrdinalIgnoreCase));
            return Answer(With(Common(account, shopId), "Data", articles));
        case "article":
            var sent = JsonNode.Parse(new StreamReader(ctx.Request.Body).ReadToEndAsync().Result);
            var article = account.Articles.FirstOrDefault(a => a.ArticleId == sent?["article_id"]?.ToString());
            if (article == null)
                return Answer(Common(account, shopId, 0, "Der Artikel wurde nicht gefunden."));
            article.Active = sent["active"]?.GetValue<bool>() ?? article.Active;
            article.Highlight = sent["highlight"]?.GetValue<bool>() ?? article.Highlight;
            article.LastStock = sent["laststock"]?.GetValue<bool>() ?? article.LastStock;
            article.InStock = sent["instock"]?.GetValue<int>() ?? article.InStock;
            article.ShippingFree = sent["shippingfree"]?.GetValue<bool>() ?? article.ShippingFree;
            article.ShippingTime = sent["shippingtime"]?.ToString() ?? article.ShippingTime;
            Save();
            return Answer(With(Common(account, shopId), "Data", new[] { article }));
        case "toparticles":
            var lines = InRange(account, shopId, q["range"]).SelectMany(o => o.Lines).GroupBy(l => l.ArticleNumber).Select(g =>
            {
                var a = ArticleOf(account, g.Key);
                return new { a.ArticleNumber, a.ArticleName, a.Price, TotalCount = g.Sum(l => l.Quantity), TotalAmount = Math.Round(g.Sum(l => l.Quantity * l.Price), 2), a.Image, a.Url };
            });
            lines = q["sortmode"] == "1" ? lines.OrderByDescending(x => x.TotalCount) : lines.OrderByDescending(x => x.TotalAmount);
            return Answer(With(Common(account, shopId), "Data", lines.Select((x, i) => new { Pos = i + 1, x.ArticleNumber, x.ArticleName, x.Price, x.TotalCount, x.TotalAmount, x.Image, x.Url })));
        case "topcustomers":
            var buyers = InRange(account, shopId, q["range"]).GroupBy(o => o.CustomerNumber).Select(g =>
            {
                var c = account.Customers.FirstOrDefault(x => x.Number == g.Key) ?? new Customer { Number = g.Key };
                return new { c.Number, Name = c.FirstName + " " + c.LastName, GroupKey = "EK", Total = Math.Round(g.Sum(o => o.Amount), 2), Orders = g.Count() };
            }).OrderByDescending(x => x.Total);
            return Answer(With(Common(account, shopId), "Data", buyers.Select((x, i) => new { Pos = i + 1, x.Number, x.Name, x.GroupKey, x.Total, x.Orders })));
        case "topsuppliers":
            var suppliers = InRange(account, shopId, q["range"])
                .SelectMany(o => o.Lines.Select(l => (Order: o, Line: l, Article: account.Articles.FirstOrDefault(a => a.ArticleNumber == l.ArticleNumber))))
                .Where(x => x.Article != null).GroupBy(x => x.Article.SupplierId).Select(g => new
                {
                    SupplierId = g.Key, g.First().Article.SupplierName, Total = Math.Round(g.Sum(x => x.Line.Quantity * x.Line.Price), 2),
                    Orders = g.Select(x => x.Order.Number).Distinct().Count()
                });
            suppliers = q["sortmode"] == "1" ? suppliers.OrderByDescending(x => x.Orders) : suppliers.OrderByDescending(x => x.Total);
            return Answer(With(Common(account, shopId), "Data", suppliers.Select((x, i) => new { Pos = i + 1, x.SupplierId, x.SupplierName, x.Total, x.Orders })));
        case "setmaintenance":
            foreach (var s in account.ShopsOf(shopId))
                s.Maintenance = q["status"] == "1";
            Save();
            return Answer(Common(account, shopId));
        case "setshopmessage":
            foreach (var s in account.ShopsOf(shopId))
                s.Message = q["msg"].ToString();
            Save();
            return Answer(Common(account, shopId));
        case "customer":
            var customer = CustomerOf(account, q["customernumber"]);
            return Answer(With(Common(account, shopId, customer == null ? 0 : 1), "Data", customer));
    }
    return Results.NotFound();
}

object ParticipantOf(ShopEvent e, Attendee p, int pos) => new { Pos = pos, p.Id, EventId = e.Id, p.Participant, p.TicketNumber, p.Hash, p.Status };

// Check-in answers: Error 0 checked in (or out with toggle), 1 already checked in, 2 ticket of another
// event, 3 unknown ticket, 8 cancelled (checked in only with force).
IResult CheckIn(Account account, string hash, bool toggle, string eventId, bool force)
{
    var found = account.ShopEvents.SelectMany(e => e.Participants.Select(p => (Event: e, Participant: p)))
        .FirstOrDefault(x => hash != "" && x.Participant.Hash == hash);
    var body = Common(account, "");
    if (found.Participant == null)
        return Answer(With(body, "Error", 3));
    var p = found.Participant;
    int error = 0;
    if (eventId != "" && found.Event.Id != eventId)
        error = 2;
    else if (p.Status == 4 && toggle)
        p.Status = p.StatusBefore;
    else if (p.Status == 4)
        error = 1;
    else if (p.Status == 9 && !force)
        error = 8;
    else
    {
        p.StatusBefore = p.Status;
        p.Status = 4;
    }
    Save();
    body["Error"] = error;
    return Answer(With(body, "Data", ParticipantOf(found.Event, p, found.Event.Participants.IndexOf(p) + 1)));
}

IResult EventsCall(Account account, string name, string[] path, IQueryCollection q)
{
    var now = account.Now;
    switch (name)
    {
        case "shop":
            return ShopsAnswer(account, account.Shops);
        case "events":
            return Answer(With(Common(account, ""), "Events", account.ShopEvents.Select(e =>
            {
                var start = now.Date.AddDays(e.StartsInDays) + TimeSpan.Parse(e.StartTime);
                return new
                {
                    e.Id, e.Name, e.ShortDescription, e.Image, e.Place, e.Street, e.ZIP, e.City, e.Country, TimeStart = start,
                    TimeEnd = start.AddHours(e.Hours), CurrentParticipants = e.Participants.Count(p => p.Status != 9), e.MaxParticipants
                };
            })));
        case "participants":
            var eventId = path.Length > 0 ? path[0] : q["eventid"].ToString();
            var shopEvent = account.ShopEvents.FirstOrDefault(e => e.Id == eventId);
            return Answer(With(Common(account, ""), "Participants",
                shopEvent?.Participants.Select((p, i) => ParticipantOf(shopEvent, p, i + 1)) ?? Enumerable.Empty<object>()));
        case "checkin":
            return path.Length >= 4
                ? CheckIn(account, path[0], path[1] == "1", path[2], path[3] == "1")
                : CheckIn(account, q["hash"], q["toggle"] == "1", q["eventid"], q["force"] == "1");
    }
    return Results.NotFound();
}

var app = builder.Build();

// Each request is printed with its status, as the shop's access log would show it.
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path.Value}{Uri.UnescapeDataString(ctx.Request.QueryString.Value ?? "")} {ctx.Response.StatusCode}");
});

app.MapPost("/api/oauth/token", (HttpContext ctx) =>
{
    var sent = JsonNode.Parse(new StreamReader(ctx.Request.Body).ReadToEndAsync().Result);
    // The grant_type field is never read, so any body with a matching client_id and client_secret
    // gets a token; Shopware 6 answers a request without a supported grant_type with 400 instead.
    var account = data.Accounts.FirstOrDefault(a => a.IsShopware6 && a.Key == $"SW6_{sent?["client_id"]}_{sent?["client_secret"]}");
    if (account == null)
        return Results.StatusCode(401);
    var token = Guid.NewGuid().ToString("N");
    lock (gate)
        tokens[token] = (account, DateTime.UtcNow.AddMinutes(10));
    return Results.Json(new { token_type = "Bearer", expires_in = 600, access_token = token });
});

app.MapMethods("/api/shopmanager/{name}", new[] { "GET", "POST" }, (HttpContext ctx, string name) =>
{
    lock (gate)
    {
        var account = Authenticate(ctx, false, false);
        return account == null ? Refuse(ctx, false) : ShopManagerCall(ctx, account, name, ctx.Request.Query["shopid"].ToString());
    }
});

// Shopware 6 paths carry the literal segment "v{version}", as the app sends it.
app.MapMethods("/api/{version}/elririx/shopmanager/{name}/{shopId?}", new[] { "GET", "POST" }, (HttpContext ctx, string version, string name, string shopId) =>
{
    if (version != "v{version}")
        return Results.NotFound();
    lock (gate)
    {
        var account = Authenticate(ctx, true, false);
        return account == null ? Refuse(ctx, true) : ShopManagerCall(ctx, account, name, shopId ?? ctx.Request.Query["shopid"].ToString());
    }
});

app.MapGet("/api/netzpevents/{name}", (HttpContext ctx, string name) =>
{
    lock (gate)
    {
        var account = Authenticate(ctx, false, true);
        return account == null ? Refuse(ctx, false) : EventsCall(account, name, new string[0], ctx.Request.Query);
    }
});

app.MapGet("/api/elririx/eventsapp/{name}/{**rest}", (HttpContext ctx, string name, string rest) =>
{
    lock (gate)
    {
        var account = Authenticate(ctx, true, true);
        var path = (rest ?? "").Split('/');
        return account == null ? Refuse(ctx, true) : EventsCall(account, name, rest == null ? new string[0] : path, ctx.Request.Query);
    }
});

app.Start();
Console.WriteLine("Shop API stand-in listening on " + string.Join(", ", app.Urls) + " with data " + dataFile);
foreach (var account in data.Accounts)
    Console.WriteLine($"  {account.Name}: key {account.Key}" + (account.Events ? " (events)" : "") + $", {account.Shops.Count} shop(s): " + string.Join(", ", account.Shops.Select(s => s.ShopId + " " + s.Shopname)));
app.WaitForShutdown();
