// Stand-in for the licence server the host registers this PC with (LicenseServerURL).
// It listens on 127.0.0.1 only and refuses every registration: it makes no licence.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("http://127.0.0.1:5080");
var app = builder.Build();
app.MapPost("/Register/Device", () => Results.Json(new { Success = false, Messages = " (licence server stand-in: registration refused)", Data = (object)null }));
app.Run();
