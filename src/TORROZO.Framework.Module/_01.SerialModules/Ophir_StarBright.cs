using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using log4net;


namespace TORROZO.Framework.Module
{
    /// <summary>
    /// Ophir사의 StarBright Power Meter 제어 클래스 입니다.
    /// </summary>
    public class Ophir_StarBright : SerialModule
    {
        /// <summary>
        /// GetLogger를 이용하여 선언
        /// </summary>
        private ILog ExceptionLog = LogManager.GetLogger("Ophir_StarBright_Exception");

        /// <summary>
        /// Logs only when UseExceptionLog is enabled on the base class.
        /// </summary>
        void WriteExceptionLog(string msg)
        {
            if (UseExceptionLog)
                ExceptionLog.Debug(msg);
        }

        /// <summary>
        /// 파워미터가 준비 된 상태인지 반환합니다.
        /// </summary>
        private bool flag;

        /// <summary>
        /// 파워미터가 준비 된 상태인지 반환합니다.
        /// </summary>
        public bool Flag
        {
            get { return flag; }
            private set { flag = value; }
        }

        /// <summary>
        /// 광량 측정 값을 반환합니다.
        /// </summary>
        private double energy;

        /// <summary>
        /// 광량 측정값을 반환합니다.
        /// </summary>
        public double Energy
        {
            get { return energy; }
            private set { energy = value; }
        }

        /// <summary>
        /// Ophir_StarBright 클래스 통신
        /// </summary>
        /// <param name="PortName"></param>
        /// <param name="BaudRate"></param>
        /// <param name="DataBits"></param>
        /// <param name="Parity"></param>
        /// <param name="StopBits"></param>
        /// <param name="Handshake"></param>
        public Ophir_StarBright
            (string PortName,
            int BaudRate,
            int DataBits = 8,
            Parity Parity = Parity.None,
            StopBits StopBits = StopBits.One,
            Handshake Handshake = Handshake.None)
            : base
                (PortName, BaudRate, DataBits, Parity, StopBits, Handshake)
        {
        }


        /// <summary>
        /// 파워미터의 준비 상태를 읽어옵니다.
        /// </summary>
        /// <returns></returns>
        public bool Read_Flag()
        {
            try
            {
                // Returns false both for a not-ready meter and for any read or parse failure, so a
                // false result does not tell the two apart.
                byte[] sCmd = Encoding.ASCII.GetBytes($"$EF{CR}");
                byte[] recv = this.SendWaitData(sCmd);
                if (recv == null)
                    return false;
                string status = Encoding.ASCII.GetString(recv);

                //개행문자 제거
                string result = status.Replace("*", "");
                // Example: "*1\r\n" becomes "1" and gives true.
                result = result.Replace("\r\n", "");

                int iResult = 0;
                // Flag changes only when the reply parses. An empty reply after a timeout returns
                // false and keeps the old Flag.
                if (int.TryParse(result, out iResult))
                    return Flag = iResult == 1 ? true : false;
                else
                    return false;
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 광량 측정값을 읽어옵니다.
        /// </summary>
        /// <returns></returns>
        public double Read_Energy()
        {
            try
            {
                byte[] sCmd = Encoding.ASCII.GetBytes($"$SE{CR}");
                byte[] recv = SendWaitData(sCmd);
                if (recv == null)
                    return 0;
                // Splits on 'E' and ' ', so the mantissa is field 1 and the exponent field 2.
                // Example: "* 1.234E-3\r\n" gives "1.234" and "-3\n", and 1.234 * 10^-3 =
                // 0.001234. A failure returns 0 and leaves Energy unchanged.
                string readValue = Encoding.ASCII.GetString(recv);

                //개행문자 제거
                string[] clearStr = readValue.Replace("*", "").Split('E', ' ');

                //계산된 광량값을 반환
                return Energy = Convert.ToDouble(clearStr[1]) * Math.Pow(10, Convert.ToDouble(clearStr[2].Replace("\r", "")));
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// 측정 모드 변경 하기
        /// </summary>
        /// <returns></returns>
        public bool Set_Measurement_Mode(int mode)
        {
            try
            {
                byte[] sCmd = Encoding.ASCII.GetBytes($"MM {mode}{CR}");
                byte[] recvData = SendWaitData(sCmd);

                // If the exchange threw, recvData is null, so GetString throws here and the method
                // returns false. Any '*' in the reply counts as success.
                string sRecvData = Encoding.ASCII.GetString(recvData);

                //성공시 * 리턴하고 실패시 ?n 반환
                return sRecvData.Contains("*") ? true : false;
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return false;
            }
        }



    }
}
