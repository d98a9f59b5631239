/*
 * Starts the stand-in of the VPN service's admin API: ApiServer [address] [port] [data file],
 * by default 127.0.0.1, 5080 and the data.json shipped beside it. It runs until it is stopped.
 */
using ApiServer;

var address = args.Length > 0 ? args[0] : "127.0.0.1";
var port = args.Length > 1 ? int.Parse(args[1]) : 5080;
var dataPath = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "data.json");

using var server = new StubApiServer(address, port, dataPath);
server.Start();
Console.WriteLine($"Stand-in API server: http://{address}:{port}/ ({dataPath})");
await Task.Delay(Timeout.Infinite);
