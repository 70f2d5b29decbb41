// Stand-in remote plant program: connects to a Sollania host's pipe, runs the given number of
// steps and detaches. Usage: RemotePlantClient [pipeName] [steps]
using Sollania.RemotePlant.Contracts.Protocol;
using Sollania.RemotePlant.StandIn;

var pipeName = args.Length > 0 ? args[0] : RemotePlantTransportDefaults.PipeName;
var steps = args.Length > 1 ? int.Parse(args[1]) : 50;
await using var client = new RemotePlantClient { Log = Console.WriteLine };
await client.RunAsync(pipeName, steps);
