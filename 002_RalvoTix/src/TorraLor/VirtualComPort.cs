/*
 * Finds the serial ports that belong to a Melravel reader by matching WMI Win32_SerialPort records
 * against a VID/PID string, opens one of them as a single static port, and reads from it either
 * passively or by sending a one-character query and waiting for the reply. The constructor creates
 * a hidden native window that receives device-change messages. On each device-node change the
 * class rescans the ports, and if the active port is no longer listed it closes the port, clears
 * the static reference and raises the disconnected event. Callers open a port first, then call
 * RequestData repeatedly with a mode. Data that is read reaches listeners through PortReadEvent on
 * the calling thread.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
using System.Management;

namespace TorraLor
{
    public class VirtualComPort : NativeWindow
    {
        public const string Melravel_UsbDeviceName = "Melravel USB 2 Waiter Lock (serial)";
        /// <summary>
        /// The substring looked for in a port's PNPDeviceID; string.Contains compares ordinally, so
        /// the case must match exactly.
        /// </summary>
        public const string Melravel_VID_PID = "VID_04D8&PID_FDD3";

        private const int WM_DEVICECHANGE = 0x0219;      // 监视USB设备是否新插入/拔出
        /// <summary>
        /// This is the only wParam value HandleDeviceChange acts on; other device-change codes just
        /// pass on to base.WndProc.
        /// </summary>
        private const int DBT_DEVNODES_CHANGED = 0x0007;

        public delegate void ReadEventHandler(TransmitMode mode, byte[] data);                  //从串口读取并使用信息事件委托
        public delegate void DisconnectedEventHandler(string port);
        public event ReadEventHandler PortReadEvent;                                            //从串口流读取到数据使用事件
        public event DisconnectedEventHandler PortDisconnectedEvent;
        /// <summary>
        /// Because this field is static, every instance shares one active port. OpenComPort sets
        /// it, HandleDeviceChange nulls it on unplug, and RequestData and SendData check it before
        /// use.
        /// </summary>
        public static SerialPort gActiveComPortObject;

        public enum TransmitMode
        {
            Standard,                               // 被动模式
            Polling_ENQ1,                           // 主动的Polling模式1(ENQ 1)
            Polling_ENQ9,                           // 主动的Polling模式9(ENQ 9)
            Polling_Alternate                       // ENQ 1 ENQ 9交替模式
        };

        /// <summary>
        /// The number of milliseconds to wait after a poll query before reading the reply; ENQ 1
        /// waits 50 ms less than this.
        /// </summary>
        private int polling_cycle;              // Polling循环时间

        // 返回Addmiat连接的串口号
        public string getConnectedWaiterLockPorts()
        {
            // Each matching name is followed by ";", giving for example "COM3;COM7;", or "" when
            // nothing matches; splitting on ';' therefore leaves a trailing empty entry.
            string cnnPorts = "";

            string[] allPorts = SerialPort.GetPortNames();
            if (allPorts.Length > 0)
            {
                foreach (string portName in allPorts)
                {
                    // isWaiterLock runs a full WMI query for each port, so one scan costs one
                    // query per port name.
                    if (isWaiterLock(portName))
                    {
                        cnnPorts = cnnPorts + portName;
                        cnnPorts = cnnPorts + ";";
                    }
                }
            }

            return cnnPorts;
        }

        // 判断当前COM是否是Melravel产品
        private bool isWaiterLock(string portName)
        {
            try
            {
                string pnpDeviceId = string.Empty;

                // For Win32_SerialPort, DeviceID holds the COM name, such as "COM3", which is what
                // gets compared with portName.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_SerialPort"))
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (ManagementObject obj in collection)
                    {
                        // A port is a reader only when its PNPDeviceID contains the Melravel VID/PID;
                        // a WMI failure, including a null property, reads as "not a reader".
                        if (obj["DeviceID"].ToString().Equals(portName))
                        {
                            pnpDeviceId = obj["PNPDeviceID"].ToString();

                            // Melravel USB串口的VID和PID
                            if (pnpDeviceId.Contains(Melravel_VID_PID))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // 监视USB设备/串口是否插拔消息
        protected override void WndProc(ref Message m)
        {
            // 收到USB插拔消息，检测Melravel通讯串口连接状况
            if (m.Msg == WM_DEVICECHANGE)
            {
                HandleDeviceChange(ref m);
            }

            // Every message is passed on, device changes included, so default window handling
            // still happens.
            base.WndProc(ref m);
        }

        // 监视USB/串口的插拔消息
        private void HandleDeviceChange(ref Message m)
        {
            // With no port open there is nothing to watch, so device changes are ignored until
            // OpenComPort has set the field.
            if (gActiveComPortObject == null)
                return;
            if (gActiveComPortObject.PortName == null)
                return;
            if (gActiveComPortObject.PortName.Length == 0)
                return;

            // Only DBT_DEVNODES_CHANGED is handled: it carries no port name, so every device
            // change triggers a full WMI rescan to see whether the active port is still a Melravel
            // reader.
            switch ((int)m.WParam)
            {
                case DBT_DEVNODES_CHANGED:
                    string allPorts = getConnectedWaiterLockPorts();
                    // Whole entries of the ";"-joined list, so a port name that is a prefix of
                    // another found port (e.g. "COM1" beside "COM12") is not taken for it.
                    if (Array.IndexOf(allPorts.Split(';'), gActiveComPortObject.PortName) >= 0)
                    {
                        break;
                    }

                    try
                    {
                        gActiveComPortObject.Close();
                        // This uses the same 200 ms pause after Close as CloseComPort. Any
                        // exception from Close is swallowed, so the disconnect still goes ahead.
                        Thread.Sleep(200);
                    }
                    catch (Exception)
                    { }

                    // Cleared before the event, so further device changes for this unplug find no
                    // port to watch and raise no second event.
                    string portName = gActiveComPortObject.PortName;
                    gActiveComPortObject = null;

                    // 出发disconnected事件
                    if (PortDisconnectedEvent != null)
                    {
                        // Raised even if Close threw, so listeners always learn the port is gone.
                        PortDisconnectedEvent(portName);
                    }

                    break;
                default:
                    break;
            }
        }

        // polling_cycle polling的刷新周期（单位ms)
        public VirtualComPort(int polling_cycle)
        {
            // A window handle is needed so this object receives WM_DEVICECHANGE in WndProc; a
            // CreateParams with an empty caption is enough for that (Mono rejects a null one).
            this.CreateHandle(new CreateParams { Caption = "" });
            this.polling_cycle = polling_cycle;
        }

        // destory虚拟com port
        ~VirtualComPort()
        {
            // Mono's X11 driver casts every window it destroys to a control's window, so it throws here.
            try { this.DestroyHandle(); } catch (InvalidCastException) { }
        }

        // 打开串口
        public bool OpenComPort(string portName, ref string errorMsg)
        {
            try
            {
                // These settings are fixed at 115200 baud, 8 data bits, no parity and one stop
                // bit. The field is replaced before Open, so if Open throws it still holds the
                // unopened port, and RequestData then returns early because IsOpen is false.
                gActiveComPortObject = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
                gActiveComPortObject.Open();
                gActiveComPortObject.ReadTimeout = 2000;
                // DTR is raised only after the port has opened and the timeout has been set.
                gActiveComPortObject.DtrEnable = true;

                errorMsg = "";

                return true;
            }
            catch (Exception ex)
            {
                // On failure, errorMsg carries the exception text and false is returned; on
                // success it is set to "".
                errorMsg = ex.Message;

                return false;
            }
        }

        // 关闭串口
        public void CloseComPort()
        {
            // This closes the port but leaves the field set, so a later RequestData sees IsOpen
            // false and returns without reading.
            if (gActiveComPortObject == null)
            {
                return;
            }

            try
            {
                if (gActiveComPortObject.IsOpen)
                {
                    gActiveComPortObject.Close();

                    Thread.Sleep(200);
                }
            }
            catch (Exception)
            { }
        }

        // 监听被动模式
        private void StandardModeReading()
        {
            try
            {
                // Only bytes already buffered are read, so this call doesn't wait for data; when
                // nothing is waiting, no event is raised.
                int bytesToRead = gActiveComPortObject.BytesToRead;
                if (bytesToRead > 0)
                {
                    byte[] data = new byte[bytesToRead];
                    gActiveComPortObject.Read(data, 0, bytesToRead);

                    // 被动模式不向串口发送数据，交给事件处理程序来处理
                    if (PortReadEvent != null)
                    {
                        PortReadEvent(TransmitMode.Standard, data);
                    }
                }
            }
            catch (Exception e)
            {
                // The original exception is replaced by a new one keeping only its message, and
                // RequestData wraps it once more.
                throw new Exception("VirtualComPort Standard Mode Exception: " + e.Message);
            }
        }

        // polling模式数据采集
        private void PollingModeReading(TransmitMode enq)
        {
            try
            {
                switch (enq)
                {
                    // Polling(ENQ 1)模式
                    case TransmitMode.Polling_ENQ1:
                        // 发送 ENQ(1) 字符串
                        gActiveComPortObject.Write("1");

                        // With polling_cycle 300, the thread sleeps 250 ms before checking the
                        // buffer, and the caller is blocked for that whole time.
                        Thread.Sleep(polling_cycle - 50);
                        // 读取返回数据
                        int bytesToRead = gActiveComPortObject.BytesToRead;
                        // Whatever has arrived by then is delivered as one chunk; a reply that is
                        // still arriving is picked up by a later call.
                        if (bytesToRead > 0)
                        {
                            byte[] data = new byte[bytesToRead];
                            gActiveComPortObject.Read(data, 0, bytesToRead);
                            if (PortReadEvent != null)
                            {
                                PortReadEvent(enq, data);
                            }
                        }

                        break;

                    // Polling(ENQ 9)模式
                    case TransmitMode.Polling_ENQ9:
                        // 发送 ENQ(9) 字符串
                        gActiveComPortObject.Write("9");

                        // ENQ 9 waits the full cycle, for example 300 ms when polling_cycle is
                        // 300.
                        Thread.Sleep(polling_cycle);
                        // 读取返回数据
                        int bytesToRead2 = gActiveComPortObject.BytesToRead;
                        if (bytesToRead2 > 0)
                        {
                            byte[] data = new byte[bytesToRead2];
                            gActiveComPortObject.Read(data, 0, bytesToRead2);
                            if (PortReadEvent != null)
                            {
                                PortReadEvent(enq, data);
                            }
                        }

                        break;

                    // Standard and Polling_Alternate fall through here, so nothing is sent or
                    // read.
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Wrapped here and again in RequestData, the caller sees "VirtualComPort GetData
                // Exception: VirtualComPort Polling Mode Exception: " followed by the inner
                // message.
                throw new Exception("VirtualComPort Polling Mode Exception: " + e.Message);
            }
        }

        // 发送数据
        private bool SendData(string text)
        {
            try
            {
                // This returns false rather than throwing when there is no port, the port is
                // closed, or Write fails.
                if (gActiveComPortObject == null)
                {
                    return false;
                }
                if (gActiveComPortObject.IsOpen != true)
                {
                    return false;
                }

                gActiveComPortObject.Write(text);

                return true;
            }
            catch (Exception) { }

            return false;
        }

        // 获取串口数据
        public void RequestData(TransmitMode readingMode)
        {
            try
            {
                // A null or closed port makes the request a silent no-op, so a caller can keep
                // calling through an unplug without handling errors.
                if (gActiveComPortObject == null)
                {
                    return;
                }
                if (gActiveComPortObject.IsOpen != true)
                {
                    return;
                }

                // Polling_Alternate reaches the default branch, which does nothing.
                switch (readingMode)
                {
                    // Melravel被动模式/自动采集
                    case TransmitMode.Standard:
                        StandardModeReading();
                        break;

                    // Melravel Polling(ENQ 1/ENQ 9)主动查询模式
                    case TransmitMode.Polling_ENQ1:
                    case TransmitMode.Polling_ENQ9:
                        PollingModeReading(readingMode);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors from either reading path reach the caller as one Exception whose message
                // chains the prefixes of each layer.
                throw new Exception("VirtualComPort GetData Exception: " + e.Message);
            }
        }
    }
}
