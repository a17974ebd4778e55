/*
 * Wraps a serial controller that reports system pressure, throttle valve position and MFC flow
 * data, and stores each reading as a string. Each Request_ method sends an ASCII query such as
 * "R5" ended by CR through SendWaitData. It then passes the reply, tagged with a Read_Cmd, to
 * OnRecvData, which parses it into one property. A parse failure is logged and leaves the
 * property's previous value in place. MFCFlow and MFCSetFlow are scaled by MFCRange, so
 * Request_MFCRange has to succeed before those readings mean anything. Setter methods send
 * commands through SendData and don't wait for a reply.
 */
using System;
using System.Text;
using System.IO.Ports;
using log4net;

namespace TORROZO.Framework.Module._01_SerialModules
{
    public class IVC3000 : SerialModule
    {

        /// <summary>
        /// Tells OnRecvData which reply format to parse; the tag comes from the calling request
        /// method, not from the reply text.
        /// </summary>
        private enum Read_Cmd
        {
            SystemPressure = 0,
            ThrottleValvePos,
            MFCFlow,
            MFCOpen,
            MFCSetFlow,
            MFCRange,
            State,

        }

        /// <summary>
        /// GetLogger를 이용하여 선언
        /// </summary>
        private ILog ExceptionLog = LogManager.GetLogger("IVC3000_Exception");

        void WriteExceptionLog(string msg)
        {
            if (UseExceptionLog)
                ExceptionLog.Debug(msg);
        }
        /// <summary>
        /// Every reading is held as text; the constructor sets each one to "0" so the properties
        /// can be read before any request succeeds.
        /// </summary>
        string pressure;

        string vlvPos;

        string mfcRange;

        string mfcSetFlow;

        string mfcFlow;

        bool mfcOpen;


        public string Pressure
        {
            get { return pressure; }
            private set { pressure = value; }
        }

        public string VlvPos
        {
            get { return vlvPos; }
            private set { vlvPos = value; }
        }
        /// <summary>
        /// MFC의 MaxRange를 반환합니다.
        /// </summary>
        public string MFCRange
        {
            get { return mfcRange; }
            private set { mfcRange = value; }
        }

        public string MFCSetFlow
        {
            get { return mfcSetFlow; }
            private set { mfcSetFlow = value; }
        }

        public string MFCFlow
        {
            get { return mfcFlow; }
            private set { mfcFlow = value; }
        }
        public bool MFCOpen
        {
            get { return mfcOpen; }
            private set { mfcOpen = value; }
        }

        /// <summary>
        /// IVC3000 클래스 
        /// </summary>
        /// <param name="PortName"></param>
        /// <param name="BaudRate"></param>
        /// <param name="DataBits"></param>
        /// <param name="Parity"></param>
        /// <param name="StopBits"></param>
        /// <param name="Handshake"></param>
        public IVC3000
            (string PortName,
            int BaudRate,
            int DataBits = 8,
            Parity Parity = Parity.None,
            StopBits StopBits = StopBits.One,
            Handshake Handshake = Handshake.None
            ) : base
                (PortName, BaudRate, DataBits, Parity, StopBits, Handshake)
        {
            // The base call binds to the SerialModule constructor without a splitter argument,
            // because an int DataBits has no implicit conversion to char.
            Pressure = "0";
            VlvPos = "0";
            MFCRange = "0";
            MFCSetFlow = "0";
            MFCFlow = "0";
            MFCOpen = false;
        }

        /// <summary>
        /// Parses one reply according to ReadCmd and updates a single property. An empty reply
        /// after a timeout makes the [1] index throw, as does any malformed reply; the exception is
        /// logged and the property keeps its old value.
        /// </summary>
        private void OnRecvData(Read_Cmd ReadCmd, byte[] recvData)
        {
            try
            {
                string cmd = Encoding.ASCII.GetString(recvData);
                switch (ReadCmd)
                {
                    case Read_Cmd.SystemPressure:
                        // The '+' becomes '\r', which the number parse skips as whitespace, and
                        // the text after 'P' is scaled by 10: "P+1.25\r" splits into "" and
                        // "\r1.25\r", giving 1.25 × 10 = "12.5".
                        string[] pressure_data = cmd.Replace("+", "\r").Split('P');
                        Pressure = (Convert.ToDouble(pressure_data[1]) * 10).ToString();
                        break;
                    case Read_Cmd.ThrottleValvePos:
                        // Same scheme as pressure but split on 'V' and not scaled, so "V+37.5\r"
                        // yields "37.5".
                        string[] vlvpos_data = cmd.Replace("+", "\r").Split('V');
                        VlvPos = Convert.ToDouble(vlvpos_data[1]).ToString();
                        break;
                    case Read_Cmd.MFCFlow:
                        string[] flow_data = cmd.Split('+');
                        // The reply is a percentage of full scale. With MFCRange "200" and "50"
                        // after the '+', the flow is 200 × 50 / 100 = "100". While MFCRange is
                        // still "0" the result is "0".
                        MFCFlow = (int.Parse(MFCRange) * Convert.ToDouble(flow_data[1])/100).ToString();
                        break;
                    case Read_Cmd.MFCOpen:
                        // Only the third character is read; "1" means open and anything else means
                        // closed. A reply shorter than three characters throws here and is logged.
                        MFCOpen = cmd.Substring(2, 1) == "1" ? true : false;
                        break;
                    case Read_Cmd.MFCSetFlow:
                        // Same percentage-of-range scaling as MFCFlow, applied to the set point
                        // reply.
                        MFCSetFlow = (int.Parse(MFCRange) * double.Parse(cmd.Split('+')[1]) / 100).ToString();
                        break;
                    case Read_Cmd.MFCRange:
                        // Keeps the raw text after the first '+'. The flow conversions later parse
                        // this text with int.Parse, so a range with a fractional part makes them
                        // fail.
                        MFCRange = cmd.Split('+')[1];
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return;
            }
        }

        /// <summary>
        /// 컨트롤러에 Pressure Read 요청
        /// </summary>
        public void Request_SystemPressure()
        {
            try
            {
                byte[] sCmd = Encoding.ASCII.GetBytes($"R5{CR}");
                byte[] recvData = SendWaitData(sCmd);
                // SendWaitData returns null only when it threw. A timeout returns whatever bytes
                // arrived, possibly none, and OnRecvData then fails and logs.
                if (recvData == null)
                    return;
                OnRecvData(Read_Cmd.SystemPressure, recvData);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return;
            }
        }

        /// <summary>
        /// 컨트롤러 Valve Position 값 인도 READ여부
        /// </summary>
        public void Request_ThrottleValvePos()
        {
            try
            {
                byte[] sCmd = Encoding.ASCII.GetBytes($"R6{CR}");
                byte[] recvData = SendWaitData(sCmd);
                if (recvData == null)
                    return;
                OnRecvData(Read_Cmd.ThrottleValvePos, recvData);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Depends on MFCRange already being read, because the parser scales the percentage reply
        /// by it.
        /// </summary>
        public void Request_MFCFlow()
        {
            try
            {
                byte[] sCmd = Encoding.ASCII.GetBytes($"R61{CR}");
                byte[] recvData = SendWaitData(sCmd);
                if (recvData == null)
                    return;
                OnRecvData(Read_Cmd.MFCFlow, recvData);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return;
            }
        }

        public void Request_MFCOpen()
        {
            try
            {
                byte[] sCmd = Encoding.ASCII.GetBytes($"R69{CR}");
                byte[] recvData = SendWaitData(sCmd);
                if (recvData == null)
                    return;
                OnRecvData(Read_Cmd.MFCOpen, recvData);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Also needs MFCRange, for the same scaling as Request_MFCFlow.
        /// </summary>
        public void Request_MFCSet()
        {
            try
            {
                byte[] sCmd = Encoding.ASCII.GetBytes($"R65{CR}");
                byte[] recvData = SendWaitData(sCmd);
                if (recvData == null)
                    return;
                OnRecvData(Read_Cmd.MFCSetFlow, recvData);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Reads the full-scale value that MFCFlow and MFCSetFlow multiply by; call this before the
        /// other MFC requests.
        /// </summary>
        public void Request_MFCRange()
        {
            try
            {
                byte[] sCmd = Encoding.ASCII.GetBytes($"R70{CR}");
                byte[] recvData = SendWaitData(sCmd);
                if (recvData == null)
                    return;
                OnRecvData(Read_Cmd.MFCRange, recvData);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Pos 설정 Point Set Command
        /// </summary>
        /// <param name="Pos"></param>
        public void SetValvePos(string Pos)
        {
            try
            {
                // A Pos that is not an integer throws here and is logged, and no command is sent.
                int iPos = int.Parse(Pos);
                // Channel 1 is first set to point type 0, then given the target point, then run.
                // Each step is a separate SendData whose bool result is ignored, so a failed write
                // doesn't stop the next step.
                SET_ThrottleVlvPointType(1, 0);
                SET_ThrottleVlvPoint(1, iPos);
                RUN_ThrottleVlvPoint(1);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Pos Type Set Command
        /// </summary>
        public void SET_ThrottleVlvPointType(int iCh, int Type)
        {
            try
            {
                // Channel and type are joined with no separator, so channel 1, type 0 gives
                // "T10\r".
                SendData($"T{iCh}{Type}{CR}");
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Set Valve Pos as Point
        /// </summary>
        public void SET_ThrottleVlvPoint(int iCh, int Point)
        {
            // Channel 1 with point 45 gives "S145\r".
            SendData($"S{iCh}{Point}{CR}");
        }

        /// <summary>
        /// Run Valve as Point
        /// </summary>
        public void RUN_ThrottleVlvPoint(int iCh)
        {
            SendData($"D{iCh}{CR}");
        }


        public void RUN_MFCOpen(bool open)
        {
            // Channel 5 is set to type 2 before the open or close command goes to channel 1.
            SET_MFCType(5, 2);
            SET_MFCValveOpen(1, open);
        }

        /// <summary>
        /// Set MFC Type
        /// </summary>
        public void SET_MFCType(int iCh, int Type)
        {
            // Unlike the throttle commands, a space separates channel and type: "W5 2\r".
            SendData($"W{iCh} {Type}{CR}");
        }

        /// <summary>
        /// Set MFC Valve Open
        /// </summary>
        public void SET_MFCValveOpen(int iCh, bool open)
        {
            string status = open ? "1" : "0";
            // Opening channel 1 gives "L11\r"; closing it gives "L10\r".
            SendData($"L{iCh}{status}{CR}");
        }

    }

}
