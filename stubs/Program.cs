// Stand-ins for the serial devices (PMC-2HS, IVC3000, StarBright): not the devices, only what the drivers need to run.
// Usage: Devices <pmc2hs|ivc3000|starbright> <port> [values...]; the port is the device end of a socat pty pair.
using System;
using System.IO;
using System.IO.Ports;

namespace Stubs
{
    public static class Program
    {
        /// <summary>
        /// 장치 이름과 명령줄 값으로 스탠드인을 만듭니다.
        /// </summary>
        public static Func<string, string> Create(string kind, string[] values)
        {
            switch (kind)
            {
                case "pmc2hs": return new Pmc2hs().Answer;
                case "ivc3000": return new Ivc3000(values).Answer;
                case "starbright": return new StarBright(values).Answer;
                default: throw new ArgumentException($"unknown device: {kind}");
            }
        }

        /// <summary>
        /// CR로 끝나는 명령을 읽고 답이 있으면 보냅니다. 포트가 닫히면 끝납니다.
        /// </summary>
        public static void Serve(SerialPort port, Func<string, string> device)
        {
            try
            {
                while (true)
                {
                    string answer = device(port.ReadTo("\r"));
                    if (answer != null)
                        port.Write(answer);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // 포트가 닫혔습니다.
            }
        }

        static void Main(string[] args)
        {
            Func<string, string> device = Create(args[0], args[2..]);
            var port = new SerialPort(args[1]);
            port.Open();
            Console.WriteLine($"{args[0]} stand-in on {args[1]}");
            Serve(port, device);
        }
    }
}
