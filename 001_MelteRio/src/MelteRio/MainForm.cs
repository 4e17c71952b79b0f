using System;
using System.Data;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TorraLor;

/*! \mainpage 

  Melravel USB2 COM Test V08
  This program can read USB2 CDC COM ports to get data from a Waiter Lock (Melravel). 
  
  - All USB2 serial interfaces are scanned and the found waiter lock ports are listed. 
  - Once a waiter lock port is selected it opens the port and requests data 
  - Polling mode: 
	 - sends ENQ1 or ENQ9 or alternates 

  It is a Windows Form application. 
*/


namespace MelteRio
{
    public partial class MainForm : Form
    {
        private const int POLLING_CYCLE = 300;
        private string oldENQ1Num = "";
        private string oldENQ9Num = "";
        private VirtualComPort.TransmitMode gReadingMode;
        private VirtualComPort.TransmitMode gLastReadingMode;
        private bool gPolling;
        private VirtualComPort vcp;

        public MainForm()
        {
            InitializeComponent();
#if DEBUG
            //Setup debug 
            Debug.Listeners.Clear();
            //create data file for Trace output.
            TextWriterTraceListener tr2 = new TextWriterTraceListener(System.IO.File.CreateText("Debug.txt"));
            Debug.Listeners.Add(tr2);
            Debug.Listeners.Add(new TextWriterTraceListener(Console.Out));
            Debug.WriteLine("-------------------------------------");
#endif

            vcp = new VirtualComPort(POLLING_CYCLE);
            vcp.PortReadEvent += OnPortData;
            vcp.PortDisconnectedEvent += OnPortDisconnected;

            gPolling = false;
            rbStandard.Checked = true;
            gReadingMode = VirtualComPort.TransmitMode.Standard;

            setGUI_PollingMode();
            lbConnectState.Visible = false;

            butSaveToFile.Enabled = true;

            timer1.Interval = POLLING_CYCLE;
            cbComPort.Click += new System.EventHandler(cbComPort_Clicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);

            //scan for ports
            ScanPorts();
            if (cbComPort.Items.Count > 0)
            {
                cbComPort.SelectedIndex = 0;
            }
        }

        private void ScanPorts()
        {
            cbComPort.Items.Clear();
#if DEBUG
            Debug.WriteLine("Scan Ports: Melravel USB 2 Waiter Lock (serial)");
#endif
            string comPorts = vcp.getConnectedWaiterLockPorts();
            Debug.WriteLine("Scan Ports: " + comPorts);
            string[] res = comPorts.Split(';');
            foreach (string port in res)
            {
                if (port.Length > 0)
                {
                    cbComPort.Items.Add(port);
                }
            }
        }

        private void OnPortDisconnected(string port)
        {
            timer1.Stop();
            System.Windows.Forms.MessageBox.Show("Ein Stiftschloss wurde während dem Betrieb ausgezogen.\n" +
                                                 "Das Programm wird beendet", "FEHLER");
            Close();
        }

        private bool parseString(ref string receivedText, ref string text, VirtualComPort.TransmitMode mode, ref int parsingState)
        {
            switch (mode)
            {
                case VirtualComPort.TransmitMode.Standard:
                    break;
                case VirtualComPort.TransmitMode.Polling_ENQ1:
                case VirtualComPort.TransmitMode.Polling_ENQ9:
                    {
                        int len = receivedText.Length;
                        if (len >= 26)
                        {
                            text = receivedText.Substring(0, 26);
                            receivedText = receivedText.Substring(26, len - 26);
                            return true;
                        }
                        break;
                    }
            }
            return false;
        }

        /// <summary>
        /// get timestamp + data and display it
        /// </summary>
        /// <param name="mode">indicates what was returned: standard mode data or the answer to an ENQ1 or ENQ9 request in polling mode</param>
        /// <param name="buffer">buffer with the received data.</param>
        /// 
        private void OnPortData(VirtualComPort.TransmitMode mode, byte[] buffer)
        {
            /********* TIMESTAMP
             * Load current time into a DateTime object and convert it*/
            /*set date to europe style*/
            string Timestamp = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
            switch (mode)
            {
                case VirtualComPort.TransmitMode.Standard:
                    {
                        string res = Encoding.ASCII.GetString(buffer);
                        res = res.Replace('\r', ' ');
                        res = res.Replace('\n', ' ');
                        res = res.Trim();
                        /*add the read data to the screen*/
                        edt_Normal.Text = res;
                        string msg = Timestamp + "   " + res + Environment.NewLine;
                        textBox1.Text += msg;
                        textBox1.SelectionStart = textBox1.Text.Length;
                        textBox1.ScrollToCaret();
                        break;
                    }
                case VirtualComPort.TransmitMode.Polling_ENQ1:
                    {
                        string Buf = "";
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            string s = buffer[i].ToString("X");
                            Buf = Buf + (s.Length == 1 ? "0" + s : s) + " ";
                            if ((i + 1) % 9 == 0)
                            {
                                Buf = Buf.Trim();

                                edt_Normal.Text = Buf;

                                if (oldENQ1Num.CompareTo(Buf) != 0)
                                {
                                    oldENQ1Num = Buf;
                                    string Message = Timestamp + "   " + Buf + Environment.NewLine;
                                    textBox1.Text += Message;
                                    textBox1.SelectionStart = textBox1.Text.Length;
                                    textBox1.ScrollToCaret();
                                }

                                Buf = "";
                            }
                        }
                        break;
                    }
                case VirtualComPort.TransmitMode.Polling_ENQ9:
                    {
                        string Buf = "";
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            string s = buffer[i].ToString("X");
                            Buf = Buf + (s.Length == 1 ? "0" + s : s) + " ";
                            if ((i + 1) % 9 == 0)
                            {
                                Buf = Buf.Trim();

                                edt_Additional.Text = Buf;

                                if (oldENQ9Num.CompareTo(Buf) != 0)
                                {
                                    oldENQ9Num = Buf;
                                    string Message = Timestamp + "   " + Buf + Environment.NewLine;
                                    textBox1.Text += Message;
                                    textBox1.SelectionStart = textBox1.Text.Length;
                                    textBox1.ScrollToCaret();
                                }

                                if (Buf.Length >= 20)
                                {
                                    byte HighByte = byte.Parse(Buf.Substring(15, 2), System.Globalization.NumberStyles.HexNumber);
                                    byte LowByte = byte.Parse(Buf.Substring(18, 2), System.Globalization.NumberStyles.HexNumber);
                                    int Value = HighByte * 256 + LowByte;
                                    edtENQ9decimal.Text = Value.ToString();
                                }

                                edt_Additional.Text = Buf;
                                Buf = "";
                            }

                        }
                        break;
                    }
            }

        }


        /// <summary>
        /// display controls for polling mode
        /// </summary>
        private void setGUI_PollingMode()
        {
            rbENQ1.Checked = true;
            lbNormal.Visible = true;
            edt_Normal.Visible = true;
            edt_Normal.Text = "";
            edt_Additional.Visible = false;
            edtENQ9decimal.Visible = false;
            lbAdditional.Visible = false;
            lbAdditional.Visible = false;
            gReadingMode = VirtualComPort.TransmitMode.Polling_ENQ1;
            if (gPolling)
            {
                gReadingMode = VirtualComPort.TransmitMode.Polling_ENQ1;
                rbENQ1.Enabled = true;
                rbENQ9.Enabled = true;
                rbENQ1_ENQ9.Enabled = true;
                lbNormal.Text = "ENQ1";
            }
            else
            {
                gReadingMode = VirtualComPort.TransmitMode.Standard;
                rbENQ1.Enabled = false;
                rbENQ9.Enabled = false;
                rbENQ1_ENQ9.Enabled = false;
                lbNormal.Text = "Standard";
            }
        }


        private void rbPolling_CheckedChanged(object sender, EventArgs e)
        {
            gPolling = rbPolling.Checked;
            setGUI_PollingMode();
        }

        private void rbStandard_CheckedChanged(object sender, EventArgs e)
        {
            gPolling = rbPolling.Checked;
            setGUI_PollingMode();
        }


        private void rbENQ1_CheckedChanged(object sender, EventArgs e)
        {
            if (rbENQ1.Checked)
            {
                gReadingMode = VirtualComPort.TransmitMode.Polling_ENQ1;
                edt_Normal.Visible = true;
                edt_Normal.Text = "";
                lbNormal.Visible = true;
                lbNormal.Text = "ENQ1";
                edt_Additional.Visible = false;
                edtENQ9decimal.Visible = false;
                lbAdditional.Visible = false;
            }
        }

        private void rbENQ9_CheckedChanged(object sender, EventArgs e)
        {
            if (rbENQ9.Checked)
            {
                gReadingMode = VirtualComPort.TransmitMode.Polling_ENQ9;
                edt_Additional.Visible = true;
                edt_Additional.Text = "";
                edtENQ9decimal.Visible = true;
                edtENQ9decimal.Text = "";
                edt_Additional.Text = "";
                lbAdditional.Visible = true;
                lbAdditional.Text = "ENQ9";
                edt_Normal.Visible = false;
                lbNormal.Visible = false;
            }
        }

        private void rbENQ1_ENQ9_CheckedChanged(object sender, EventArgs e)
        {
            if (rbENQ1_ENQ9.Checked)
            {
                gReadingMode = VirtualComPort.TransmitMode.Polling_Alternate;
                gLastReadingMode = VirtualComPort.TransmitMode.Polling_ENQ9;
                edt_Normal.Visible = true;
                edt_Normal.Text = "";
                lbNormal.Visible = true;
                lbNormal.Text = "ENQ1";
                edt_Additional.Visible = true;
                edt_Additional.Text = "";
                edtENQ9decimal.Visible = true;
                edtENQ9decimal.Text = "";
                lbAdditional.Visible = true;
                lbAdditional.Text = "ENQ9";
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                if (gReadingMode == VirtualComPort.TransmitMode.Polling_Alternate)
                {
                    if (gLastReadingMode == VirtualComPort.TransmitMode.Polling_ENQ1)
                        gLastReadingMode = VirtualComPort.TransmitMode.Polling_ENQ9;
                    else
                        gLastReadingMode = VirtualComPort.TransmitMode.Polling_ENQ1;

                    vcp.RequestData(gLastReadingMode);
                }
                else
                {
                    vcp.RequestData(gReadingMode);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("MainForm: Timer1_tick Exception: " + ex.Message);
            }
        }


        private void cbComPort_Clicked(object sender, EventArgs e)
        {
            ScanPorts();
        }

        /// <summary>
        /// called when the form is closed
        /// stops polling and closes the port
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // stop all actions
                Cursor.Current = Cursors.WaitCursor;
                timer1.Stop();
                Application.DoEvents();
                System.Threading.Thread.Sleep(500);
                vcp.CloseComPort();
                Application.DoEvents();
                System.Threading.Thread.Sleep(500);
                Cursor.Current = Cursors.Default;
                Debug.Flush();
                Debug.Close();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("MainForm FormClosing Exception: " + ex.Message);
            }
        }

        private void cbComPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            timer1.Stop();
            vcp.CloseComPort();

            string port = (string)cbComPort.SelectedItem;
            string StatusInfo = "";
            if (!vcp.OpenComPort(port, ref StatusInfo))
            {
                MessageBox.Show(port + " cannot be opened. Reason: " + StatusInfo, "Error", MessageBoxButtons.OK);
            }
            else
            {
                Application.DoEvents();
                lbConnectState.Text = port + " connected.";
                lbConnectState.ForeColor = Color.Black;
                lbConnectState.Visible = true;
                Application.DoEvents();
                timer1.Start();
            }
        }

        private void butSaveToFile_Click(object sender, EventArgs e)
        {
            timer1.Stop();

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    using (TextWriter writer = new StreamWriter(saveFileDialog1.FileName))
                    {
                        writer.Write(textBox1.Text);
                    }
                    oldENQ1Num = "";
                    oldENQ9Num = "";
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Write not possible. Reason: " + ex.Message, "Error", MessageBoxButtons.OK);
                }
            }
            timer1.Start();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            textBox1.Text = "";
        }

    }
}
