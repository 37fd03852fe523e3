// Starts or stops the indexing service; Fenvalio's status page runs it with administrator rights
// as "StartStopService.exe start" or "StartStopService.exe stop".
using System.ServiceProcess;

using var service = new ServiceController("FenvalioIndexerService");
switch (args.FirstOrDefault())
{
    case "start":
        service.Start();
        return 0;
    case "stop":
        service.Stop();
        return 0;
    default:
        Console.Error.WriteLine("Usage: StartStopService start|stop");
        return 1;
}
