// The start: plays the programmer host for one job on a simulated ATXP032 kept in a chip file.
//   dotnet run --project example -- CHIPFILE normal PROCESS BCE [flash=FILE] [otp=FILE] [drive=N]
//   dotnet run --project example -- CHIPFILE upload [flash=FILE] [otp=FILE]
// PROCESS is program, verify or a number; BCE is 0-4; drive sets the I/O pin strength register.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlgoApi;
using AlgoSyritiaAtxp;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;

string[] regionNames = { "flash", "otp" };
var api = new AlgoFpgaApiv04();
try
{
    if (File.Exists(args[0]))
    {
        api.Load(args[0]);
    }
    var algo = new AlgoAtxp();
    var host = new DriverHost(algo, api);
    bool normal = args[1] == "normal";
    var options = args.Skip(normal ? 4 : 2).Select(arg => arg.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]);
    if (normal)
    {
        algo.JobProcessEnum = args[2] switch { "program" => 0, "verify" => 1, var number => int.Parse(number) };
        algo.JobBceProcessEnum = int.Parse(args[3]);
    }
    if (options.TryGetValue("drive", out string drive))
    {
        ((AlgoAtxpControlRegister)algo.PostRegionOperations[1]).pinStrengthRegister = (AlgoAtxpControlRegister.IoDriveSelect)int.Parse(drive);
    }

    var regionData = new Dictionary<int, byte[]>();
    for (int index = 0; index < regionNames.Length; index++)
    {
        if (options.TryGetValue(regionNames[index], out string file))
        {
            regionData[index] = normal ? File.ReadAllBytes(file) : null;
        }
    }

    // The host prints any validation errors itself.
    var errors = host.Run(normal ? ExecutionFlowType.Normal : ExecutionFlowType.Upload, regionData);
    if (host.DeviceInfo != null)
    {
        Console.WriteLine("Device info: " + host.DeviceInfo);
    }
    if (!normal)
    {
        foreach (int index in regionData.Keys)
        {
            File.WriteAllBytes(options[regionNames[index]], regionData[index]);
            Console.WriteLine("Read {0} bytes of {1} into {2}", regionData[index].Length, regionNames[index], options[regionNames[index]]);
        }
    }
    return errors.Count == 0 ? 0 : 1;
}
catch (Exception ex)
{
    Console.WriteLine(ex.Message);
    return 1;
}
finally
{
    if (args.Length > 0)
    {
        api.Save(args[0]);
    }
}
