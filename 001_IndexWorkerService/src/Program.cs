/*
 * Logs to the console and to a daily log beside the executable, seven files kept, then runs Worker
 * as a Windows service and flushes the log on exit.
 */
using IndexWorkerService;
using Serilog;

Log.Logger = new LoggerConfiguration()
    .MinimumLevel.Debug()
    .WriteTo.Console()
    .WriteTo.File(Path.Combine(AppContext.BaseDirectory, "logs", "IndexWorkerService.log"), rollingInterval: RollingInterval.Day, retainedFileCountLimit: 7)
    .CreateLogger();
var builder = Host.CreateApplicationBuilder(args);
builder.Services.AddWindowsService(options => options.ServiceName = "FenvalioIndexerService");
builder.Services.AddHostedService<Worker>();
builder.Build().Run();
Log.CloseAndFlush();
