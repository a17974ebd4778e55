// Stand-in for the Autonics PMC-2HS XY stage controller: keeps position, speed and status per axis, moves nothing.
using System;

namespace Stubs
{
    /// <summary>
    /// PMC-2HS 스탠드인: 축마다 위치, 속도, 상태 워드를 가집니다.
    /// </summary>
    public class Pmc2hs
    {
        // 상태 비트 INPOS(3), HOM(10), RUN(11); 병렬 비트 2(X), 3(Y)는 축 이동이 끝난 뒤 켜집니다.
        const int INPOS = 1 << 3, HOM = 1 << 10, RUN = 1 << 11;

        readonly int[] pos = new int[2], speed = new int[2], status = new int[2];
        int parallel;

        /// <summary>
        /// 명령 한 줄에 대한 답을 반환합니다. 답이 없는 명령은 null입니다.
        /// </summary>
        public string Answer(string line)
        {
            string[] part = line.Split(' ', 2);
            string arg = part.Length > 1 ? part[1] : "";
            int axis = arg.Contains('Y') ? 1 : 0;
            switch (part[0])
            {
                case "SPD":
                    if (arg == "")
                        return $"SPD {speed[0]},{speed[1]}\r";
                    SetPair(speed, arg);
                    return null;
                case "PAB":
                    parallel |= SetPair(pos, arg) << 2;
                    return null;
                case "CLR":
                    pos[axis] = 0;
                    return null;
                case "HOM":
                    pos[axis] = 0;
                    status[axis] |= HOM;
                    parallel |= 4 << axis;
                    return null;
                case "JOG":
                    pos[axis] += arg.StartsWith("-") ? -speed[axis] : speed[axis];
                    status[axis] |= RUN;
                    parallel &= ~(4 << axis);
                    return null;
                case "PSP":
                    if ((status[axis] & RUN) != 0)
                        parallel |= 4 << axis;
                    status[axis] &= ~RUN;
                    return null;
                case "POS":
                    return $"POS {pos[0]:X8},{pos[1]:X8}\r";
                case "INR":
                    int word = status[axis] | ((status[axis] & RUN) == 0 ? INPOS : 0);
                    return $"INR {"XY"[axis]}{word:X4}, {parallel:X4}\r";
                case "ERD":
                    return $"ERD {"XY"[axis]}0\r";
                case "VER":
                    return "VER PMC-2HS stand-in 1.0\r";
                default: // OGE, PRG, PST, SSM: 답 없음
                    return null;
            }
        }

        /// <summary>
        /// "a,b", "a", ",b" 형식의 값을 X, Y에 넣고, 넣은 축을 비트로 반환합니다(X 1, Y 2).
        /// </summary>
        static int SetPair(int[] values, string arg)
        {
            string[] ab = arg.Split(',');
            int set = 0;
            for (int i = 0; i < ab.Length && i < 2; i++)
                if (ab[i] != "")
                {
                    values[i] = int.Parse(ab[i]);
                    set |= 1 << i;
                }
            return set;
        }
    }
}
