using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.IO.Ports;
using log4net;

namespace TORROZO.Framework.Module
{
    /// <summary>
    /// XY Stage를 움직이는 Auto Positioner입니다.
    /// </summary>
    public class Autonics_PMC_2HS : SerialModule
    {
        /// <summary>
        /// GetLogger를 이용하여 선언
        /// </summary>
        private ILog ExceptionLog = LogManager.GetLogger("Autonics_PMC_2HS_Exception");

        /// <summary>
        /// Writes only when the base UseExceptionLog is true; it defaults to false, so failures
        /// stay silent until a caller enables it.
        /// </summary>
        void WriteExceptionLog(string msg)
        {
            if (UseExceptionLog)
                ExceptionLog.Debug(msg);
        }
        /// <summary>
        /// 모터 X의 상태
        /// </summary>
        private MotorStatus status_x;

        /// <summary>
        /// 모터 Y의 상태
        /// </summary>
        private MotorStatus status_y;

        /// <summary>
        /// 병렬 신호의 상태
        /// </summary>
        private ParallelStatus status_parallel;

        /// <summary>
        /// 모터 X의 상태
        /// </summary>
        public MotorStatus Status_X
        {
            get { return status_x; }
            private set { status_x = value; }
        }

        /// <summary>
        /// 모터 Y의 상태
        /// </summary>
        public MotorStatus Status_Y
        {
            get { return status_y; }
            private set { status_y = value; }
        }

        /// <summary>
        /// 병렬 신호의 상태
        /// </summary>
        public ParallelStatus Status_Parallel
        {
            get { return status_parallel; }
            private set { status_parallel = value; }
        }

        private int posx;

        private int posy;

        private int speedx;

        private int speedy;

        /// <summary>
        /// X 축 위치를 반환합니다.
        /// </summary>
        public int PosX
        {
            get { return posx; }
            private set { posx = value; }
        }

        /// <summary>
        /// Y축 위치를 반환합니다.
        /// </summary>
        public int PosY
        {
            get { return posy; }
            private set { posy = value; }
        }

        /// <summary>
        /// X 축 스피드를 반환합니다.
        /// </summary>
        public int SpeedX
        {
            get { return speedx; }
            private set { speedx = value; }
        }

        /// <summary>
        /// Y 축 스피드를 반환합니다.
        /// </summary>
        public int SpeedY
        {
            get { return speedy; }
            private set { speedy = value; }
        }

        /// <summary>
        /// Auto Positioner 제어 클래스 
        /// </summary>
        /// <param name="PortName"></param>
        /// <param name="BaudRate"></param>
        /// <param name="DataBits"></param>
        /// <param name="Parity"></param>
        /// <param name="StopBits"></param>
        /// <param name="Handshake"></param>
        public Autonics_PMC_2HS(
            string PortName,
            int BaudRate,
            int DataBits = 8,
            Parity Parity = Parity.None,
            StopBits StopBits = StopBits.One,
            Handshake Handshake = Handshake.None)
            : base
                (PortName, BaudRate, DataBits, Parity, StopBits, Handshake)
        {
            // Replies are decoded with Encoding.ASCII in OnRecvData regardless of this setting.
            this.SetEncodeType(Encoding.ASCII);
            this.Status_X = new MotorStatus();
            this.Status_Y = new MotorStatus();
            this.Status_Parallel = new ParallelStatus();
        }

        /// <summary>
        /// 장비로부터 들어온 데이터를 처리하는함수입니다.
        /// </summary>
        /// <param name="recvData"></param>
        private void OnRecvData(byte[] recvData)
        {
            // Picks the parser from the first space-separated word of the reply, so the reply must
            // echo the command word. Any parse error is caught and logged, and the properties keep
            // their previous values.
            try
            {
                // An empty reply gives cmd[0] == "", which matches no case and changes nothing.
                string[] cmd = Encoding.ASCII.GetString(recvData).Split(' ');
                switch (cmd[0])
                {
                    case "ERD":
                        string[] erd_data = cmd[1].Split('X', 'Y');
                        int status = int.Parse(erd_data[1]);
                        BitArray bitArray = new BitArray(new int[] { status });
                        break;
                    case "INR":
                        // Example reply "INR X0008, 0104\r" splits into "INR", "X0008," and
                        // "0104\r". The motor word is "0008" and the parallel word is "0104". Each
                        // side goes to its own StatusChange.
                        if (cmd[1].Contains("X"))
                        {
                            string inr_x_data = cmd[1].Split('X')[1].Split(',')[0];
                            // Both axes write the same Status_Parallel, so it reflects whichever
                            // axis was queried last.
                            string inr_strobe_data = cmd[2].Split(CR)[0];
                            Status_X.StatusChange(inr_x_data);
                            Status_Parallel.StatusChange(inr_strobe_data);
                        }
                        else if (cmd[1].Contains("Y"))
                        {
                            string inr_y_data = cmd[1].Split('Y')[1].Split(',')[0];
                            string inr_strobe_data = cmd[2].Split(CR)[0];
                            Status_Y.StatusChange(inr_y_data);
                            Status_Parallel.StatusChange(inr_strobe_data);
                        }
                        break;
                    case "SPD":
                        // Splits at the 'D' of "SPD", so the rest must be "x,y". Example: "SPD
                        // 1000,2000\r" gives " 1000" and "2000\r". int.TryParse accepts the
                        // surrounding whitespace, so SpeedX = 1000 and SpeedY = 2000.
                        string spd_data = Encoding.Default.GetString(recvData);
                        string[] spd_parts = spd_data.Split('D');
                        string[] speed_xy = spd_parts[1].Split(',');
                        int value = 0;
                        // A field that fails to parse leaves that axis unchanged instead of
                        // setting it to 0. A reply with no comma throws and is logged.
                        if (int.TryParse(speed_xy[0], out value))
                            SpeedX = value;
                        if (int.TryParse(speed_xy[1], out value))
                            SpeedY = value;
                        break;
                    case "POS":
                        // Coordinates arrive as hex. Example: "POS 1F4,FFFFFF9C\r" gives PosX =
                        // 500. Convert.ToInt32 reads eight hex digits as two's complement, so PosY
                        // = -100.
                        string[] pos_xy = cmd[1].Split(',');
                        PosX = Convert.ToInt32(pos_xy[0], 16);
                        PosY = Convert.ToInt32(pos_xy[1].Split(CR)[0], 16);
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
            }

        }

        #region 초기화 목록

        /// <summary>
        /// X축 원점 복귀 명령 실행
        /// </summary>
        public void Home_X()
        {
            // Commands in this class are CR-terminated ASCII sent without waiting for a reply.
            // Motion or homing progress shows up only after Request_State_X or Request_State_Y.
            string sCmd = $"HOM X{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// Y축 원점 복귀 명령 실행
        /// </summary>
        public void Home_Y()
        {
            string sCmd = $"HOM Y{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// X축 원점 복귀 명령 정지
        /// </summary>
        public void Home_X_Stop()
        {
            string sCmd = $"OGE X{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// Y축 원점 복귀 명령 정지
        /// </summary>
        public void Home_Y_Stop()
        {
            string sCmd = $"OGE Y{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// X축 위치 리셋
        /// </summary>
        public void X_Pos_Clear()
        {
            string sCmd = $"CLR X{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// Y축 위치 리셋
        /// </summary>
        public void Y_Pos_Clear()
        {
            string sCmd = $"CLR Y{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }


        #endregion

        #region 동작 컨트롤 목록

        /// <summary>
        /// 프로그램 구동 명령
        /// </summary>
        public void Proc_X_Run(int value)
        {
            // The value is written in decimal right after the axis letter. Example: value 3 sends
            // "PRG X3\r".
            string sCmd = $"PRG X{value}{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }
        /// <summary>
        /// 프로그램 구동 명령
        /// </summary>
        public void Proc_Y_Run(int value)
        {
            string sCmd = $"PRG Y{value}{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// 프로그램 지정 구간 구동 명령
        /// </summary>
        public void Proc_X_Step(int value)
        {
            string sCmd = $"PST X{value}{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }
        /// <summary>
        /// 프로그램 지정 구간 구동 명령
        /// </summary>
        public void Proc_Y_Step(int value)
        {
            string sCmd = $"PST Y{value}{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// 프로그램 일시정지 명령
        /// </summary>
        public void Proc_X_Stop()
        {
            string sCmd = $"PSP X{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }
        /// <summary>
        /// 프로그램 일시정지 명령
        /// </summary>
        public void Proc_Y_Stop()
        {
            string sCmd = $"PSP Y{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// 속도 설정 명령 X
        /// </summary>
        /// <param name="value"></param>
        public void Set_Speed_X(int value)
        {
            // The value fills the first field of the "x,y" form used by Speed_Setting(x, y). None
            // of the speed setters update SpeedX or SpeedY; only Request_Speed does.
            string sCmd = $"SPD {value}{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }
        /// <summary>
        /// 속도 설정 명령 Y
        /// </summary>
        /// <param name="value"></param>
        public void Set_Speed_Y(int value)
        {
            // The leading comma leaves the first field empty, so the value goes to the second (Y)
            // field. Example: 150 sends "SPD ,150\r".
            string sCmd = $"SPD ,{value}{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// 상대 위치이동(JOG) 구동 X 증가
        /// </summary>
        public void Move_X_Plus()
        {
            string sCmd = $"JOG +X{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }
        /// <summary>
        /// 상대 위치이동(JOG) 구동 X 감소
        /// </summary>
        public void Move_X_Minus()
        {
            string sCmd = $"JOG -X{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// 상대 위치이동(JOG) 구동 Y 증가
        /// </summary>
        public void Move_Y_Plus()
        {
            string sCmd = $"JOG +Y{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }
        /// <summary>
        /// 상대 위치이동(JOG) 구동 Y 감소
        /// </summary>
        public void Move_Y_Minus()
        {
            string sCmd = $"JOG -Y{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// 절대 위치이동(JOG) 구동 X
        /// </summary>
        /// <param name="value"></param>
        public void Move_X_ABS(int value)
        {
            // PAB uses the same "x,y" field layout as SPD, and the X value goes in the first
            // field.
            string sCmd = $"PAB {value}{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }
        /// <summary>
        /// 절대 위치이동(JOG) 구동 Y
        /// </summary>
        /// <param name="value"></param>
        public void Move_Y_ABS(int value)
        {
            // The leading comma leaves the first field empty, so the value is taken as the Y
            // target.
            string sCmd = $"PAB ,{value}{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// 이동 정지 명령
        /// </summary>
        public void Stop_X()
        {
            // Sends the same "PSP X" command as Proc_X_Stop.
            string sCmd = $"PSP X{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }
        /// <summary>
        /// 이동 정지 명령
        /// </summary>
        public void Stop_Y()
        {
            // Sends the same "PSP Y" command as Proc_Y_Stop.
            string sCmd = $"PSP Y{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        /// <summary>
        /// 속도 설정 명령
        /// </summary>
        public void Speed_Setting(int value)
        {
            // Sends SSM with the X prefix rather than SPD. Example: 5 sends "SSM X5\r".
            string sCmd = $"SSM X{value}{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }
        /// <summary>
        /// 속도 설정 명령
        /// </summary>
        public void Speed_Setting(int x_value, int y_value)
        {
            // Example: (1000, 2000) sends "SPD 1000,2000\r", the same layout Request_Speed parses
            // back.
            string sCmd = $"SPD {x_value},{y_value}{CR}";
            SendData(Encoding.ASCII.GetBytes(sCmd));
        }

        #endregion

        #region 상태값 요청 목록

        /// <summary>
        /// X축 마지막 발생된 알람내용을 읽습니다.
        /// </summary>
        public void Request_Error_X()
        {
            string sCmd = $"ERD X{CR}";
            // SendWaitData returns null only when the exchange threw. A timeout returns whatever
            // bytes arrived, possibly none, and OnRecvData copes with that by matching no case or
            // by catching the index error.
            byte[] RecvData = SendWaitData(Encoding.ASCII.GetBytes(sCmd));
            if (RecvData == null)
                return;
            OnRecvData(RecvData);
        }

        /// <summary>
        /// Y축 마지막 발생된 알람내용을 읽습니다.
        /// </summary>
        public void Request_Error_Y()
        {
            string sCmd = $"ERD Y{CR}";
            byte[] RecvData = SendWaitData(Encoding.ASCII.GetBytes(sCmd));
            if (RecvData == null)
                return;
            OnRecvData(RecvData);
        }

        /// <summary>
        /// 모터 상태 정보를 요청합니다.(X측)
        /// </summary>
        public void Request_State_X()
        {
            string sCmd = $"INR X{CR}";
            // One INR reply updates both Status_X and Status_Parallel.
            byte[] RecvData = SendWaitData(Encoding.ASCII.GetBytes(sCmd));
            if (RecvData == null)
                return;
            OnRecvData(RecvData);
        }

        /// <summary>
        /// 모터 상태 정보를 요청합니다.(Y측)
        /// </summary>
        public void Request_State_Y()
        {
            string sCmd = $"INR Y{CR}";
            byte[] RecvData = SendWaitData(Encoding.ASCII.GetBytes(sCmd));
            if (RecvData == null)
                return;
            OnRecvData(RecvData);
        }

        /// <summary>
        /// 컨트롤러 버전을 요청합니다.
        /// </summary>
        public void Request_Ver()
        {
            string sCmd = $"VER{CR}";
            byte[] RecvData = SendWaitData(Encoding.ASCII.GetBytes(sCmd));
            if (RecvData == null)
                return;
            OnRecvData(RecvData);
        }

        /// <summary>
        /// 각 축의 현재 좌표값을 요청합니다.
        /// </summary>
        public void Request_Pos()
        {
            // PosX and PosY change only when the whole reply parses. A short reply leaves both, or
            // at least PosY, at their previous values.
            string sCmd = $"POS{CR}";
            byte[] RecvData = SendWaitData(Encoding.ASCII.GetBytes(sCmd));
            if (RecvData == null)
                return;
            OnRecvData(RecvData);
        }

        /// <summary>
        /// 각 축의 스피드값을 요청합니다.
        /// </summary>
        public void Request_Speed()
        {
            string sCmd = $"SPD{CR}";
            byte[] RecvData = SendWaitData(Encoding.ASCII.GetBytes(sCmd));
            if (RecvData == null)
                return;
            OnRecvData(RecvData);
        }

        #endregion


        /// <summary>
        /// 모터의 상태를 지니는 데이터입니다.
        /// </summary>
        public class MotorStatus
        {
            /// <summary>
            /// 축 위치 완료 신호를 반환합니다.
            /// </summary>
            public bool Inpos { get; private set; }
            /// <summary>
            /// 모터 드라이브 에러 경고 신호를 출력하지만 알람 신호는 출력하지 않습니다.
            /// </summary>
            public bool Alarm { get; private set; }
            /// <summary>
            /// 알람 발생 시 알람 상태에서 점진적으로 감속해 정지합니다.
            /// </summary>
            public bool Stop2 { get; private set; }
            /// <summary>
            /// 알람 발생 시 비상으로 정지 입니다.
            /// </summary>
            public bool Stop1 { get; private set; }
            /// <summary>
            /// 알람 발생 시 알람 상태에서 모터를 자유롭게 죽입니다.
            /// </summary>
            public bool Stop0 { get; private set; }
            /// <summary>
            /// 정방향으로 제한을 벗어났습니다.
            /// </summary>
            public bool Lmt_Plus { get; private set; }
            /// <summary>
            /// 역방향으로 제한을 벗어났습니다.
            /// </summary>
            public bool Lmt_Minus { get; private set; }
            /// <summary>
            /// 비상 정지 신호가 입력됩니다.
            /// </summary>
            public bool EMG { get; private set; }
            /// <summary>
            /// 모터 드라이브 신호입니다.
            /// </summary>
            public bool DRV { get; private set; }
            /// <summary>
            /// 에러 신호
            /// </summary>
            public bool ERR { get; private set; }
            /// <summary>
            /// 원점 복귀 신호
            /// </summary>
            public bool HOM { get; private set; }
            /// <summary>
            /// 동작 중일 때 출력되는 신호
            /// </summary>
            public bool RUN { get; private set; }
            /// <summary>
            /// 동작을 일시정지 했을 때 출력되는 신호
            /// </summary>
            public bool PAUSE { get; private set; }
            /// <summary>
            /// MF_IN_SVON
            /// </summary>
            public bool DRIVE { get; private set; }
            /// <summary>
            /// MF_IN_EMG
            /// </summary>
            public bool ERROR { get; private set; }
            /// <summary>
            /// 사용되지 않은 출력신호입니다.
            /// </summary>
            public bool OUT0 { get; private set; }

            /// <summary>
            /// 모터의 상태를 변경하는 함수
            /// </summary>
            /// <param name="data"></param>
            public void StatusChange(string data)
            {

                // The text is read as hex. A non-hex string throws before any flag changes, and
                // the exception reaches the catch in OnRecvData.
                int value = Convert.ToInt32(data, 16);

                // BitArray takes bit 0 from the least significant bit. Example: "0808" = 0x808
                // sets bit 3 (Inpos) and bit 11 (RUN) only. Bits above 15 are ignored.
                BitArray bitArray = new BitArray(new int[] { value });
                Stop0 = bitArray[0];
                Stop1 = bitArray[1];
                Stop2 = bitArray[2];
                Inpos = bitArray[3];
                Lmt_Plus = bitArray[4];
                Lmt_Minus = bitArray[5];
                Alarm = bitArray[6];
                EMG = bitArray[7];
                DRV = bitArray[8];
                ERR = bitArray[9];
                HOM = bitArray[10];
                RUN = bitArray[11];
                PAUSE = bitArray[12];
                OUT0 = bitArray[13];
                DRIVE = bitArray[14];
                ERROR = bitArray[15];
            }

        }

        /// <summary>
        /// 병렬 신호의 상태를 지니는 Class입니다.
        /// </summary>
        public class ParallelStatus
        {
            /// <summary>
            /// NEAR_ZERO 출력시 활성화 됩니다.
            /// </summary>
            public bool Home { get; private set; }
            /// <summary>
            /// 시리얼 통신 에러 발생시 출력됩니다.
            /// </summary>
            public bool Strobe { get; private set; }
            /// <summary>
            /// X축 이동 완료 신호
            /// </summary>
            public bool X { get; private set; }
            /// <summary>
            /// Y축 이동 완료 신호
            /// </summary>
            public bool Y { get; private set; }
            /// <summary>
            /// 16 진수 0
            /// </summary>
            public bool RegSL0 { get; private set; }
            /// <summary>
            /// 16 진수 1
            /// </summary>
            public bool RegSL1 { get; private set; }
            /// <summary>
            /// 16 진수 2
            /// </summary>
            public bool RegSL2 { get; private set; }
            /// <summary>
            /// 16 진수 3
            /// </summary>
            public bool RegSL3 { get; private set; }
            /// <summary>
            /// 16 진수 4
            /// </summary>
            public bool RegSL4 { get; private set; }
            /// <summary>
            /// 16 진수 5
            /// </summary>
            public bool RegSL5 { get; private set; }
            /// <summary>
            /// 1축 이동 완료시 출력신호 1 :0.5초,    0: 신호 유지
            /// </summary>
            public bool Mode0 { get; private set; }
            /// <summary>
            /// 2축 이동 완료시 출력신호 1 :0.1초,    0: 신호 유지
            /// </summary>
            public bool Mode1 { get; private set; }
            /// <summary>
            /// 전원 공급 상태에서 원점 처리 중에 활성화되는 출력신호
            /// </summary>
            public bool PowerOnHome { get; private set; }
            /// <summary>
            /// 전원 공급 상태에서 저장된 회로 번호로 프로그램이 출력되는 신호입니다.
            /// </summary>
            public bool PowerOnProgram { get; private set; }

            /// <summary>
            /// Same hex decoding as MotorStatus. Bits 6, 7 and anything above 13 are not read.
            /// Example: "0104" = 0x104 sets X (bit 2) and RegSL0 (bit 8).
            /// </summary>
            public void StatusChange(string data)
            {
                int value = Convert.ToInt32(data, 16);
                BitArray bitArray = new BitArray(new int[] { value });
                Home = bitArray[0];
                Strobe = bitArray[1];
                X = bitArray[2];
                Y = bitArray[3];
                Mode0 = bitArray[4];
                Mode1 = bitArray[5];
                RegSL0 = bitArray[8];
                RegSL1 = bitArray[9];
                RegSL2 = bitArray[10];
                RegSL3 = bitArray[11];
                RegSL4 = bitArray[12];
                RegSL5 = bitArray[13];
            }
        }
    }
}
