/*
 * Finds USB serial adapters whose Windows device ID contains a fixed vendor/product pair, opens
 * one of them, and reads bytes from it either as they arrive or after sending a one-character
 * poll. A hidden native window receives device-change messages. On each device-node change the
 * list of matching ports is rebuilt through WMI, and if the open port has vanished it is closed
 * and PortDisconnectedEvent is raised. Callers open a port with OpenComPort and then call
 * RequestData repeatedly; received bytes come back through PortReadEvent. The open port lives in a
 * static field, so all instances share it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO.Ports;
using System.Management;
using System.Threading;
using System.Windows.Forms;

namespace TorraLor
{
    public class VirtualComPort : NativeWindow
    {
		public const string Melravel_UsbDeviceName = "Melravel USB 2 Waiter Lock (serial)";
		/// <summary>
		/// Matched as a substring of the WMI PNPDeviceID, so any device whose ID contains this pair
		/// counts as a match.
		/// </summary>
		public const string Melravel_VID_PID = "VID_04D8&PID_FDD3";
		private const int WM_DEVICECHANGE = 0x0219;
		private const int DBT_DEVNODES_CHANGED = 0x0007;

		public delegate void DisconnectedEventHandler(string port);
		public delegate void ReadEventHandler(TransmitMode mode, byte[] data);

		public enum TransmitMode
		{
			Standard = 0,
			Polling_ENQ1 = 1,
			Polling_ENQ9 = 2,
			Polling_Alternate = 3,
		}

		public event ReadEventHandler PortReadEvent;
		public event DisconnectedEventHandler PortDisconnectedEvent;

		/// <summary>
		/// Static, so every instance reads and replaces the same port; opening through one instance
		/// replaces the port another instance was using.
		/// </summary>
		public static SerialPort gActiveComPortObject;
		/// <summary>
		/// Milliseconds to wait after a poll before reading. With 300, ENQ1 waits 250 ms and ENQ9
		/// waits 300 ms.
		/// </summary>
		private int polling_cycle;

		/// <summary>
		/// The base WndProc still runs for every message, device changes included.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_DEVICECHANGE)
			{
				HandleDeviceChange(ref m);
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Returns the matching names, each followed by ";", e.g. "COM3;COM7;", or "" when none
		/// match.
		/// </summary>
		public string getConnectedWaiterLockPorts()
		{
			string ports = "";
			string[] portNames = SerialPort.GetPortNames();
			if (portNames.Length > 0)
			{
				foreach (string portName in portNames)
				{
					if (isWaiterLock(portName))
					{
						ports += portName;
						ports += ";";
					}
				}
			}
			return ports;
		}

		/// <summary>
		/// Runs a fresh WMI query for each port name it checks. Any WMI failure or missing property
		/// counts as no match.
		/// </summary>
		private bool isWaiterLock(string portName)
		{
			try
			{
				string pnpDeviceId = string.Empty;
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_SerialPort"))
				using (ManagementObjectCollection serialPorts = searcher.Get())
				{
					foreach (ManagementObject serialPort in serialPorts)
					{
						if (serialPort["DeviceID"].ToString().Equals(portName))
						{
							pnpDeviceId = serialPort["PNPDeviceID"].ToString();
							if (pnpDeviceId.Contains(Melravel_VID_PID))
								return true;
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

		/// <summary>
		/// Ignores messages while no port is set or named, and only a DBT_DEVNODES_CHANGED
		/// notification triggers a rescan.
		/// </summary>
		private void HandleDeviceChange(ref Message m)
		{
			if (gActiveComPortObject == null)
				return;
			if (gActiveComPortObject.PortName == null)
				return;
			if (gActiveComPortObject.PortName.Length == 0)
				return;

			if ((int)m.WParam == DBT_DEVNODES_CHANGED)
			{
				string ports = getConnectedWaiterLockPorts();
				// Whole entries of the ";"-joined list, so "COM1" is gone even while "COM10" is present.
				if (!ports.Split(';').Contains(gActiveComPortObject.PortName))
				{
					try
					{
						// Close errors are only logged, because the device is already gone.
						gActiveComPortObject.Close();
						Thread.Sleep(200);
					}
					catch (Exception ex)
					{
						Debug.WriteLine("Dev Handler Changed: Error on Closing Com Port " + ex.Message);
					}
					// Cleared before the event, so further device changes for this unplug find no
					// port to watch and raise no second event.
					string portName = gActiveComPortObject.PortName;
					gActiveComPortObject = null;
					if (PortDisconnectedEvent != null)
						PortDisconnectedEvent(portName);
				}
			}
		}

		/// <summary>
		/// Creating a top-level native window is what lets WndProc receive device-change messages.
		/// </summary>
		public VirtualComPort(int polling_cycle)
		{
			CreateHandle(new CreateParams { Caption = "" });
			this.polling_cycle = polling_cycle;
		}

		~VirtualComPort()
		{
			// Mono's X11 driver casts every window it destroys to a control's window, so it throws here.
			try { DestroyHandle(); } catch (InvalidCastException) { }
		}

		/// <summary>
		/// Uses 115200 baud, 8 data bits, no parity and one stop bit. If Open throws, the field
		/// still holds the new, unopened SerialPort and errorMsg carries the exception text.
		/// </summary>
		public bool OpenComPort(string portName, ref string errorMsg)
		{
			try
			{
				gActiveComPortObject = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
				gActiveComPortObject.Open();
				// The timeout and DTR are set after Open succeeds.
				gActiveComPortObject.ReadTimeout = 2000;
				gActiveComPortObject.DtrEnable = true;
				errorMsg = "";
				return true;
			}
			catch (Exception ex)
			{
				Debug.WriteLine("VirtualComPort OpenComPort Exception: " + portName + " " + ex.Message);
				errorMsg = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Leaves the field set, so HandleDeviceChange keeps watching this port name after a close.
		/// </summary>
		public void CloseComPort()
		{
			if (gActiveComPortObject != null)
			{
				try
				{
					if (gActiveComPortObject.IsOpen)
					{
						gActiveComPortObject.Close();
						Thread.Sleep(200);
						Debug.WriteLine("VirtualComPort CloseComPort: " + gActiveComPortObject.PortName);
					}
				}
				catch (Exception ex)
				{
					Debug.WriteLine("VirtualComPort CloseComPort Exception: " + gActiveComPortObject.PortName + " " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Reads only bytes already buffered, without waiting; when nothing is buffered no event is
		/// raised.
		/// </summary>
		private void StandardModeReading()
		{
			try
			{
				int bytesToRead = gActiveComPortObject.BytesToRead;
				if (bytesToRead > 0)
				{
					byte[] data = new byte[bytesToRead];
					gActiveComPortObject.Read(data, 0, bytesToRead);
					if (PortReadEvent != null)
						PortReadEvent(TransmitMode.Standard, data);
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine("VirtualComPort StandardMode Exception: " + gActiveComPortObject.PortName + " " + ex.Message);
				// The original exception is wrapped, and RequestData wraps it again, so callers
				// see both prefixes.
				throw new Exception("VirtualComPort Standard Mode Exception: " + ex.Message);
			}
		}

		/// <summary>
		/// Sends an ASCII digit, sleeps, then reads whatever arrived in that window; any other mode
		/// hits the default case and does nothing.
		/// </summary>
		private void PollingModeReading(TransmitMode enq)
		{
			try
			{
				int bytesToRead;
				byte[] data;
				switch (enq)
				{
					case TransmitMode.Polling_ENQ1:
						gActiveComPortObject.Write("1");
						Thread.Sleep(polling_cycle - 50);
						bytesToRead = gActiveComPortObject.BytesToRead;
						if (bytesToRead > 0)
						{
							data = new byte[bytesToRead];
							gActiveComPortObject.Read(data, 0, bytesToRead);
							if (PortReadEvent != null)
								PortReadEvent(enq, data);
						}
						break;
					case TransmitMode.Polling_ENQ9:
						gActiveComPortObject.Write("9");
						Thread.Sleep(polling_cycle);
						bytesToRead = gActiveComPortObject.BytesToRead;
						if (bytesToRead > 0)
						{
							data = new byte[bytesToRead];
							gActiveComPortObject.Read(data, 0, bytesToRead);
							if (PortReadEvent != null)
								PortReadEvent(enq, data);
						}
						break;
					default:
						return;
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine("VirtualComPort PollingMode Exception: " + gActiveComPortObject.PortName + " " + ex.Message);
				throw new Exception("VirtualComPort Polling Mode Exception: " + ex.Message);
			}
		}

		/// <summary>
		/// Returns false instead of throwing when no port is open or the write fails.
		/// </summary>
		private bool SendData(string text)
		{
			try
			{
				if (gActiveComPortObject == null)
					return false;
				if (!gActiveComPortObject.IsOpen)
					return false;
				gActiveComPortObject.Write(text);
				return true;
			}
			catch (Exception ex)
			{
				Debug.WriteLine("VirtualComPort SendData Exception: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns quietly when no port is open; Polling_Alternate has no case here, so requesting
		/// it does nothing.
		/// </summary>
		public void RequestData(TransmitMode readingMode)
		{
			try
			{
				if (gActiveComPortObject == null)
					return;
				if (!gActiveComPortObject.IsOpen)
					return;
				switch (readingMode)
				{
					case TransmitMode.Standard:
						StandardModeReading();
						break;
					case TransmitMode.Polling_ENQ1:
					case TransmitMode.Polling_ENQ9:
						PollingModeReading(readingMode);
						break;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("VirtualComPort GetData Exception: " + ex.Message);
			}
		}
    }
}
