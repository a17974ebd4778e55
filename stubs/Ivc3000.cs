// Stand-in for the IVC3000 pressure, throttle valve and MFC controller: pressure, MFC range and flows come from its command line.
using System.Collections.Generic;

namespace Stubs
{
    /// <summary>
    /// IVC3000 스탠드인. 명령줄 값: 압력, MFC 레인지, MFC 유량(%), MFC 설정 유량(%)
    /// </summary>
    public class Ivc3000
    {
        readonly string pressure, range, flow, setFlow;
        readonly Dictionary<char, int> pointType = new Dictionary<char, int>(), point = new Dictionary<char, int>();
        readonly Dictionary<char, char> mfcOpen = new Dictionary<char, char> { ['1'] = '0' };
        int valve;

        public Ivc3000(string[] values)
        {
            pressure = values[0];
            range = values[1];
            flow = values[2];
            setFlow = values[3];
        }

        /// <summary>
        /// 명령 한 줄에 대한 답을 반환합니다. 답이 없는 명령은 null입니다.
        /// </summary>
        public string Answer(string line)
        {
            char ch = line.Length > 1 ? line[1] : ' ';
            string value = line.Length > 2 ? line.Substring(2) : "";
            switch (line[0])
            {
                case 'T':
                    pointType[ch] = int.Parse(value);
                    return null;
                case 'S':
                    point[ch] = int.Parse(value);
                    return null;
                case 'D':
                    if (pointType.GetValueOrDefault(ch) == 0 && point.ContainsKey(ch))
                        valve = point[ch];
                    return null;
                case 'L':
                    mfcOpen[ch] = value[0];
                    return null;
            }
            switch (line)
            {
                case "R5": return $"P+{pressure}\r";
                case "R6": return $"V+{valve}\r";
                case "R61": return $"F+{flow}\r";
                case "R65": return $"S+{setFlow}\r";
                case "R70": return $"X+{range}\r";
                case "R69": return $"L1{mfcOpen['1']}\r";
                default: // W{ch} {type}: 답 없음
                    return null;
            }
        }
    }
}
