/*
 * Wraps a SerialPort so that only one send, or one send-and-wait exchange, uses the port at a
 * time. SendData writes and returns at once. SendWaitData writes, then polls the port and appends
 * each chunk to a shared buffer through CheckData. It stops when a chunk holds the splitter
 * character or ReadTimeout has elapsed, and returns the bytes gathered. Failures are logged when
 * UseExceptionLog is set, and ReleasePort clears the busy flag so later callers don't wait
 * forever. The constructors only configure the port; Open has to succeed before anything is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using log4net;

namespace TORROZO.Framework.Module
{
    /// <summary>
    /// SerialPort 통신 Class 입니다.
    /// </summary>
    public class SerialModule
    {
        /// <summary>
        /// GetLogger를 이용하여 선언
        /// </summary>
        private ILog ExceptionLog = LogManager.GetLogger("SerialException");
        /// <summary>
        /// thislock guards the port and RecvData, and lockcheck marks the port busy. The lock alone
        /// already keeps callers in order, so lockcheck stays true only when a write or read throws
        /// after setting it. Until ReleasePort clears it, any new caller blocks in Monitor.Wait.
        /// </summary>
        object thislock;
        bool lockcheck;
        SerialPort _serialPort;
        Encoding encodeType;
        char splitter;
        /// <summary>
        /// The single reply buffer shared by all exchanges. SendWaitData clears it, CheckData
        /// appends to it, and it is copied out before the lock is released.
        /// </summary>
        List<byte> RecvData;

        /// <summary>
        /// Gates every exception log line here and in the derived modules. It defaults to false, so
        /// failures are silent until it is set.
        /// </summary>
        public bool UseExceptionLog { get; set; }

        void WriteExceptionLog(string msg)
        {
            if (UseExceptionLog)
                ExceptionLog.Debug(msg);
        }

        /// <summary>
        ///  인코딩 타입을 반환합니다.
        /// </summary>
        public Encoding EncodeType
        {
            get { return encodeType; }
            private set { encodeType = value; }
        }

        /// <summary>
        /// 구분자 CR Ascii Code 값을 반환합니다.
        /// </summary>
        public char CR => '\r';

        /// <summary>
        /// 구분자 LF Ascii Code 값을 반환합니다.
        /// </summary>
        public char LF => '\n';

        /// <summary>
        /// 데이터를 답장받을 때 구분자로 사용되는 값을 할당
        /// </summary>
        public char Spliiter
        {
            // Set only by the constructor that takes a splitter; the other constructor leaves it
            // at '\0'.
            get { return splitter; }
            private set { splitter = value; }
        }

        /// <summary>
        /// 시리얼 포트 연결 상태
        /// </summary>
        public bool isOpen
        {
            // Reads the port's IsOpen directly on each call; nothing is cached.
            get { return _serialPort.IsOpen; }
        }

        /// <summary>
        /// 인코딩 타입 설정
        /// </summary>
        /// <param name="encodeType"></param>
        public void SetEncodeType(Encoding encodeType)
        {
            this.EncodeType = encodeType;
        }

        #region 생성자 및 이벤트 핸들러

        /// <summary>
        /// 시리얼 포트 생성
        /// </summary>
        /// <param name="PortName"></param>
        /// <param name="BaudRate"></param>
        /// <param name="Spliiter"></param>
        /// <param name="DataBits"></param>
        /// <param name="Parity"></param>
        /// <param name="StopBits"></param>
        /// <param name="Handshake"></param>
        public SerialModule
            (string PortName,
            int BaudRate,
            char Spliiter = '\r',
            int DataBits = 8,
            Parity Parity = Parity.None,
            StopBits StopBits = StopBits.One,
            Handshake Handshake = Handshake.None)
        {
            // The port is configured here but not opened; Open must be called before any send.
            thislock = new object();
            RecvData = new List<byte>();

            _serialPort = new SerialPort();
            _serialPort.PortName = PortName;
            _serialPort.BaudRate = BaudRate;
            _serialPort.DataBits = DataBits;
            _serialPort.Parity = Parity;
            _serialPort.StopBits = StopBits;
            _serialPort.Handshake = Handshake;

            // 500 ms bounds each blocking write, and SendWaitData also uses ReadTimeout as the
            // whole reply window.
            _serialPort.ReadTimeout = 500;
            _serialPort.WriteTimeout = 500;

            this.Spliiter = Spliiter;
            EncodeType = Encoding.ASCII;
        }

        /// <summary>
        /// 시리얼 포트 생성
        /// </summary>
        /// <param name="PortName"></param>
        /// <param name="BaudRate"></param>
        /// <param name="DataBits"></param>
        /// <param name="Parity"></param>
        /// <param name="StopBits"></param>
        /// <param name="Handshake"></param>
        public SerialModule
            (string PortName,
            int BaudRate,
            int DataBits = 8,
            Parity Parity = Parity.None,
            StopBits StopBits = StopBits.One,
            Handshake Handshake = Handshake.None)
        {
            thislock = new object();
            RecvData = new List<byte>();

            _serialPort = new SerialPort();
            _serialPort.PortName = PortName;
            _serialPort.BaudRate = BaudRate;
            _serialPort.DataBits = DataBits;
            _serialPort.Parity = Parity;
            _serialPort.StopBits = StopBits;
            _serialPort.Handshake = Handshake;

            _serialPort.ReadTimeout = 500;
            _serialPort.WriteTimeout = 500;

            // This overload sets no splitter, so Spliiter keeps '\0'. SendWaitData then stops only
            // on a NUL byte or at the 500 ms timeout.
            EncodeType = Encoding.ASCII;
        }


        #endregion

        /// <summary>
        /// 포트 번호를 반환합니다.
        /// </summary>
        /// <returns></returns>
        public static string[] GetPorts()
        {
            // Static, so it lists the port names the system knows about without needing an
            // instance.
            return SerialPort.GetPortNames();
        }


        /// <summary>
        /// 시리얼 포트 열기
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            try
            {
                // Any exception from opening, such as the port already being in use, is logged and
                // reported as false.
                _serialPort.Open();
                return true;
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 시라얼 포트 닫기
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            try
            {
                // Exceptions from closing are logged and reported as false.
                _serialPort.Close();
                return true;
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex.Message);
                return false;
            }

        }

        /// <summary>
        /// 명령을 송신하지만 데이터를 기다리지는 않습니다.
        /// </summary>
        /// <param name="sCmd"></param>
        /// <returns></returns>
        public bool SendData(string sCmd)
        {
            try
            {
                // The write happens inside the lock, so it cannot interleave with another send or
                // with a send-and-wait exchange.
                lock (thislock)
                {
                    while (lockcheck)
                        Monitor.Wait(thislock);

                    lockcheck = true;
                    // Blocks up to WriteTimeout. A timeout or a closed port throws and leaves
                    // lockcheck true, and the catch's ReleasePort resets it.
                    _serialPort.Write(sCmd);
                    lockcheck = false;
                    Monitor.Pulse(thislock);
                }

                return true;
            }
            catch (Exception e)
            {
                WriteExceptionLog(e.Message);
                // Clears the busy flag left by the failed write, so callers waiting on it can
                // proceed.
                ReleasePort();
                return false;
            }
        }

        /// <summary>
        /// 명령을 송신하지만 데이터를 기달리지는 않습니다.
        /// </summary>
        /// <param name="bCmd"></param>
        /// <returns></returns>
        public bool SendData(byte[] bCmd)
        {
            try
            {
                // Same gate as the string overload; only the Write call differs.
                lock (thislock)
                {
                    while (lockcheck)
                        Monitor.Wait(thislock);

                    lockcheck = true;
                    _serialPort.Write(bCmd, 0, bCmd.Length);
                    lockcheck = false;
                    Monitor.Pulse(thislock);
                }

                return true;
            }
            catch (Exception e)
            {
                WriteExceptionLog(e.Message);
                ReleasePort();
                return false;
            }
        }

        /// <summary>
        /// 명령을 송신하지만 데이터를 기달리지는 않습니다.
        /// </summary>
        /// <param name="cCmd"></param>
        /// <returns></returns>
        public bool SendData(char[] cCmd)
        {
            //시리얼 포트 락
            try
            {
                // Same gate as the string overload; only the Write call differs.
                lock (thislock)
                {
                    while (lockcheck)
                        Monitor.Wait(thislock);

                    lockcheck = true;
                    _serialPort.Write(cCmd, 0, cCmd.Length);
                    lockcheck = false;
                    Monitor.Pulse(thislock);
                }

                return true;
            }
            catch (Exception e)
            {
                WriteExceptionLog(e.Message);
                ReleasePort();
                return false;
            }
        }

        /// <summary>
        /// 명령을 송신하고 데이터를 받을때 까지 기다립니다.
        /// </summary>
        /// <param name="sCmd"></param>
        /// <returns></returns>
        public byte[] SendWaitData(string sCmd)
        {
            //시리얼 포트 락
            try
            {
                byte[] recvData;
                // The lock is held for the whole exchange, write plus reply, so another command's
                // reply cannot be mixed into this one.
                lock (thislock)
                {
                    while (lockcheck)
                        Monitor.Wait(thislock);

                    lockcheck = true;
                    this._serialPort.BaseStream.Flush();
                    this._serialPort.Write(sCmd);

                    // This empties only the local list. Bytes already waiting in the port are
                    // still read and become the start of this reply.
                    RecvData.Clear();
                    byte[] r_Data;
                    DateTime startTime = DateTime.Now;
                    // Polls without sleeping. Each available chunk is read whole and handed to
                    // CheckData, which appends it and ends the loop once the chunk contains the
                    // splitter. Chunks "12" then "3\r" give "123\r" after the second read.
                    while (true)
                    {
                        if (_serialPort.BytesToRead > 0)
                        {
                            r_Data = new byte[this._serialPort.BytesToRead];
                            this._serialPort.Read(r_Data, 0, r_Data.Length);

                            if (this.CheckData(r_Data))
                            {
                                break;
                            }
                        }

                        // Measured from just before the write. Reaching the limit keeps whatever
                        // was gathered, so the result is partial or empty rather than null.
                        if ((DateTime.Now - startTime).TotalMilliseconds > this._serialPort.ReadTimeout)
                        {
                            r_Data = null;
                            break;
                        }
                    }
                    // Copied while still locked, because the next exchange clears RecvData.
                    recvData = RecvData.ToArray();
                    lockcheck = false;
                    Monitor.Pulse(thislock);
                }
                // null comes only from the catch below. Callers treat null as an error, while a
                // timeout shows up as a short or empty array.
                return recvData;
            }
            catch (Exception e)
            {
                WriteExceptionLog(e.Message);
                ReleasePort();
                return null;
            }
        }

        /// <summary>
        /// 명령을 송신하고 데이터를 받을때 까지 기다립니다.
        /// </summary>
        /// <param name="bCmd"></param>
        /// <returns></returns>
        public byte[] SendWaitData(byte[] bCmd)
        {
            //시리얼 포트 락
            try
            {
                byte[] recvData;
                // Same exchange as the string overload; only the Write call differs.
                lock (thislock)
                {
                    while (lockcheck)
                        Monitor.Wait(thislock);
                    lockcheck = true;
                    this._serialPort.BaseStream.Flush();
                    this._serialPort.Write(bCmd, 0, bCmd.Length);

                    RecvData.Clear();
                    byte[] r_Data;
                    DateTime startTime = DateTime.Now;
                    while (true)
                    {

                        if (_serialPort.BytesToRead > 0)
                        {
                            r_Data = new byte[this._serialPort.BytesToRead];
                            this._serialPort.Read(r_Data, 0, r_Data.Length);

                            if (this.CheckData(r_Data))
                            {
                                break;
                            }
                        }

                        if ((DateTime.Now - startTime).TotalMilliseconds > this._serialPort.ReadTimeout)
                        {
                            r_Data = null;
                            break;
                        }
                    }
                    recvData = RecvData.ToArray();
                    lockcheck = false;
                    Monitor.Pulse(thislock);
                }
                return recvData;
            }
            catch (Exception e)
            {
                WriteExceptionLog(e.Message);
                ReleasePort();
                return null;
            }
        }

        /// <summary>
        /// 명령을 송신하고 데이터를 받을때 까지 기다립니다.
        /// </summary>
        /// <param name="cCmd"></param>
        /// <returns></returns>
        public byte[] SendWaitData(char[] cCmd)
        {
            //시리얼 포트 락
            try
            {
                byte[] recvData;
                // Same exchange as the string overload; only the Write call differs.
                lock (thislock)
                {
                    while (lockcheck)
                        Monitor.Wait(thislock);
                    lockcheck = true;
                    this._serialPort.BaseStream.Flush();
                    this._serialPort.Write(cCmd, 0, cCmd.Length);

                    RecvData.Clear();
                    byte[] r_Data;
                    DateTime startTime = DateTime.Now;
                    while (true)
                    {

                        if (_serialPort.BytesToRead > 0)
                        {
                            r_Data = new byte[this._serialPort.BytesToRead];
                            this._serialPort.Read(r_Data, 0, r_Data.Length);

                            if (this.CheckData(r_Data))
                            {
                                break;
                            }
                        }

                        if ((DateTime.Now - startTime).TotalMilliseconds > this._serialPort.ReadTimeout)
                        {
                            r_Data = null;
                            break;
                        }
                    }
                    recvData = RecvData.ToArray();
                    lockcheck = false;
                    Monitor.Pulse(thislock);
                }
                return recvData;
            }
            catch (Exception e)
            {
                WriteExceptionLog(e.Message);
                ReleasePort();
                return null;
            }
        }

        /// <summary>
        /// 송신이 실패했을 때 포트 사용 표시를 풀고 기다리는 송신을 깨웁니다.
        /// </summary>
        private void ReleasePort()
        {
            // Takes the lock itself, because the catch that calls it runs after the lock block has
            // already been left.
            lock (thislock)
            {
                this.lockcheck = false;
                // Wakes one caller blocked in Monitor.Wait on lockcheck.
                Monitor.Pulse(thislock);
            }
        }

        /// <summary>
        /// 데이터 수신이 끝났는지 확인하기 위해 쓰는 함수
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private bool CheckData(byte[] bytes)
        {
            try
            {
                // Bytes are decoded as ASCII only to look for the splitter. The raw chunk is
                // appended either way, including any bytes that follow the splitter in the same
                // chunk.
                char[] buff = Encoding.ASCII.GetChars(bytes);
                RecvData.AddRange(bytes);
                if (buff.Contains(Spliiter))
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                // Returning false here keeps the caller polling until its timeout.
                WriteExceptionLog(ex.Message);
                return false;
            }
        }
    }
}
