// A caller's part, in short: creates a driver on a port, opens it, makes a round of calls and prints what they read.
// dotnet run --project example -- pmc2hs <port> [x y speedX speedY] | ivc3000 <port> [valvePos] | starbright <port> | socket <host> <port> <text>
using System;
using TORROZO.Framework.Module;
using TORROZO.Framework.Module._00_Communication;
using TORROZO.Framework.Module._01_SerialModules;

static int Arg(string[] args, int i, int value) => args.Length > i ? int.Parse(args[i]) : value;

static T Opened<T>(T module) where T : SerialModule
{
    if (module.Open())
        return module;
    Console.Error.WriteLine("the port did not open");
    Environment.Exit(1);
    return null;
}

switch (args[0])
{
    case "pmc2hs":
        var stage = Opened(new Autonics_PMC_2HS(args[1], 9600));
        stage.Speed_Setting(Arg(args, 4, 100), Arg(args, 5, 200));
        stage.Move_X_ABS(Arg(args, 2, 1000));
        stage.Move_Y_ABS(Arg(args, 3, -500));
        stage.Request_Pos();
        stage.Request_Speed();
        stage.Request_State_X();
        Console.WriteLine($"PosX={stage.PosX} PosY={stage.PosY} SpeedX={stage.SpeedX} SpeedY={stage.SpeedY} X.Inpos={stage.Status_X.Inpos} X.RUN={stage.Status_X.RUN} Parallel.X={stage.Status_Parallel.X}");
        stage.Close();
        break;
    case "ivc3000":
        var ivc = Opened(new IVC3000(args[1], 9600));
        ivc.SetValvePos(args.Length > 2 ? args[2] : "50");
        ivc.Request_ThrottleValvePos();
        ivc.Request_SystemPressure();
        ivc.Request_MFCRange();
        ivc.Request_MFCFlow();
        Console.WriteLine($"VlvPos={ivc.VlvPos} Pressure={ivc.Pressure} MFCRange={ivc.MFCRange.Trim()} MFCFlow={ivc.MFCFlow}");
        ivc.Close();
        break;
    case "starbright":
        var meter = Opened(new Ophir_StarBright(args[1], 9600));
        Console.WriteLine($"Flag={meter.Read_Flag()} Energy={meter.Read_Energy()}");
        meter.Close();
        break;
    case "socket":
        var client = new SocketModule(args[1], int.Parse(args[2]));
        bool connected = client.Connect();
        Console.WriteLine($"Connected={connected}");
        if (connected)
        {
            client.Send(args[3]);
            client.DisConnect();
        }
        break;
}
