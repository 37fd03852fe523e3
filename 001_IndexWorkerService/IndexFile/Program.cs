using IndexCommons.Parser;
using System.Text;

// IndexFile <file with one path a line> <IndexMode>: started by the indexing service for one batch.
// Each path is written to stdout before it is parsed, so the service knows the file at fault when it
// has to end this program; the results go to the service over its pipe, errors to stderr (the
// service's log).
Console.OutputEncoding = Encoding.UTF8;
var analyzer = ParserInitialization.Init();
bool forceIndex = args[1] == "Create";
foreach (var file in File.ReadAllLines(args[0]))
{
    Console.WriteLine(file);
    try { analyzer.AnalyseDocument(file, forceIndex); }
    catch (Exception ex)
    {
        Console.Error.WriteLine(file + ": " + ex.Message);
    }
}
