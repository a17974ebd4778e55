// Stand-in for the Ophir StarBright power meter: the ready flag and the energy reading come from its command line.
using System.Globalization;

namespace Stubs
{
    /// <summary>
    /// StarBright 스탠드인. 명령줄 값: 준비 플래그(0 또는 1), 광량(예: 2.5E-3)
    /// </summary>
    public class StarBright
    {
        /// <summary>
        /// 이 미터가 가진 측정 모드 수 (0부터)
        /// </summary>
        const int Modes = 3;

        readonly string flag;
        readonly double energy;

        public StarBright(string[] values)
        {
            flag = values[0];
            energy = double.Parse(values[1], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 명령 한 줄에 대한 답을 반환합니다.
        /// </summary>
        public string Answer(string line)
        {
            if (line == "$EF")
                return $"*{flag}\r\n";
            if (line == "$SE")
                return $"* {energy.ToString("0.000E+0", CultureInfo.InvariantCulture)}\r\n";
            if (line.StartsWith("MM ") && int.TryParse(line.Substring(3), out int mode))
                return mode >= 0 && mode < Modes ? "*\r\n" : "?3\r\n";
            return null;
        }
    }
}
