/*
 * Displays data from a serial port picked in a combo box and polls it on a timer in one of several
 * transmit modes. The constructor wires the VirtualComPort read and disconnect events, selects
 * Standard mode and fills the port list. Picking a port opens it and starts timer1. Each tick
 * calls RequestData with the current mode, and replies arrive in OnPortData, which fills the
 * display boxes and appends timestamped lines to the log box. The radio-button handlers set
 * gReadingMode and gLastReadingMode, which the tick reads. The log can be saved to a file or
 * cleared.
 */
using System;
using System.IO.Ports;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using TorraLor;

namespace RalvoTix
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Used both as timer1's interval in milliseconds and as the VirtualComPort constructor
        /// argument.
        /// </summary>
        const int POLLING_CYCLE = 300;

        /// <summary>
        /// Mode requested on each tick; Polling_Alternate makes the tick switch between ENQ1 and
        /// ENQ9 requests.
        /// </summary>
        VirtualComPort.TransmitMode gReadingMode;
        /// <summary>
        /// In alternate mode, holds the half that was requested last; it is flipped before each
        /// request.
        /// </summary>
        VirtualComPort.TransmitMode gLastReadingMode;
        /// <summary>
        /// Mirrors rbPolling.Checked and decides in setGUI_PollingMode whether the ENQ buttons are
        /// enabled and which mode is set.
        /// </summary>
        Boolean gPolling;

        VirtualComPort vcp;


        /// <summary>
        /// Last logged ENQ1 and ENQ9 frames; a frame goes into the log only when it differs from
        /// these, so repeated identical replies are logged once.
        /// </summary>
        string oldENQ1Num = "";
        string oldENQ9Num = "";

        public MainForm()
        {
            InitializeComponent();

            // Debug output goes to Debug.txt in the working directory, which File.CreateText
            // overwrites on each start, and to the console.
            Debug.Listeners.Clear();
            TextWriterTraceListener twtl = new TextWriterTraceListener(File.CreateText("Debug.txt")); Debug.Listeners.Add(twtl);
            Debug.Listeners.Add(new TextWriterTraceListener(Console.Out));

            vcp = new VirtualComPort(POLLING_CYCLE);
            vcp.PortReadEvent += OnPortData;
            vcp.PortDisconnectedEvent += OnPortDisconnected;

            gPolling = false;
            // Checking rbStandard can fire rbStandard_CheckedChanged, which also calls
            // setGUI_PollingMode; gPolling is set false first, so either path ends in Standard
            // mode.
            rbStandard.Checked = true;
            gReadingMode = VirtualComPort.TransmitMode.Standard;
            setGUI_PollingMode();

            lbConnectState.Visible = false;

            butSaveToFile.Enabled = true;

            timer1.Interval = POLLING_CYCLE;

            // Rescanning on click lets devices plugged in after start appear in the list.
            cbComPort.Click += new EventHandler(cbComPort_Clicked);

            FormClosing += new FormClosingEventHandler(MainForm_FormClosing);

            ScanPorts();

            // Changing SelectedIndex from -1 to 0 raises SelectedIndexChanged, which opens the
            // first port and starts polling.
            if (cbComPort.Items.Count > 0)
            {
                cbComPort.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The port list comes back as one semicolon-separated string; empty pieces, such as the
        /// last one after a trailing semicolon, are skipped.
        /// </summary>
        private void ScanPorts()
        {
            Cursor.Current = Cursors.WaitCursor;
            String s = vcp.getConnectedWaiterLockPorts();
            string[] ports = s.Split(';');
            Cursor.Current = Cursors.Default;

            cbComPort.Items.Clear();
            foreach (string port in ports)
            {
                if (port.Length > 0)
                {
                    cbComPort.Items.Add(port);
                }
            }
        }


        /// <summary>
        /// Polling stops before the modal message box so no requests are sent while it is open;
        /// Close then runs MainForm_FormClosing.
        /// </summary>
        private void OnPortDisconnected(string port)
        {
            timer1.Stop();
            MessageBox.Show("Ein Stiftschloss wurde während dem Betrieb ausgezogen.\nDas Programm wird beendet", "FEHLER");
            Close();
        }

        /// <summary>
        /// In the ENQ polling modes, moves the first 26 characters of receivedText into text, keeps
        /// the rest in receivedText and returns true. For example, 30 characters leave 4 behind.
        /// With fewer than 26 characters or any other mode, nothing changes and it returns false.
        /// parsingState is not touched.
        /// </summary>
        private Boolean parseString(ref String receivedText, ref String text, VirtualComPort.TransmitMode mode, ref Int32 parsingState)
        {
            Int32 receivedTextLength;
            switch (mode)
            {
                case VirtualComPort.TransmitMode.Polling_ENQ1:
                case VirtualComPort.TransmitMode.Polling_ENQ9:
                    receivedTextLength = receivedText.Length;

                    if (receivedTextLength >= 26)
                    {
                        text = receivedText.Substring(0, 26);

                        receivedText = receivedText.Substring(26, receivedTextLength - 26);
                        return true;
                    }
                    break;

                default:
                    break;
            }
            return false;
        }

        private void OnPortData(VirtualComPort.TransmitMode mode, Byte[] buffer)
        {
            String text;
            String s;
            Int32 i;
            Int32 length = buffer.Length;
            String dateTime = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
            Byte msb, lsb;
            Int32 ENQ9num;

            switch (mode)
            {
                case VirtualComPort.TransmitMode.Standard:

                    // CR and LF become spaces and are trimmed, so a reply line shows without its
                    // line ending.
                    text = System.Text.Encoding.ASCII.GetString(buffer);
                    text = text.Replace('\r', ' ');
                    text = text.Replace('\n', ' ');
                    text = text.Trim();

                    edt_Normal.Text = text;

                    s = dateTime + "   " + text + Environment.NewLine;
                    textBox1.Text += s;
                    // Moving the caret to the end and scrolling keeps the newest log line in view.
                    textBox1.SelectionStart = textBox1.Text.Length;
                    textBox1.ScrollToCaret();


                    break;

                // Each byte becomes two uppercase hex digits followed by a space, and every 9
                // bytes form one frame. Trimmed, a frame is 26 characters (18 digits plus 8
                // spaces). Bytes after the last full group of 9 are dropped when the loop ends.
                case VirtualComPort.TransmitMode.Polling_ENQ1:
                    text = "";
                    for (i = 0; i < length; i++)
                    {
                        // "X" yields one digit for values below 16, so a leading zero is added,
                        // for example 0x0A gives "0A".
                        s = buffer[i].ToString("X");
                        text += (s.Length == 1 ? "0" + s : s);

                        text += " ";
                        if ((i + 1) % 9 == 0)
                        {
                            text = text.Trim();
                            edt_Normal.Text = text;

                            // Only a frame that differs from the previous ENQ1 frame is logged,
                            // while the display box is updated every time.
                            if (oldENQ1Num.CompareTo(text) != 0)
                            {
                                oldENQ1Num = text;
                                s = dateTime + "   " + text + Environment.NewLine;
                                textBox1.Text += s;
                                textBox1.SelectionStart = textBox1.Text.Length;
                                textBox1.ScrollToCaret();
                            }

                            text = "";
                        }
                    }
                    break;

                // Same framing as ENQ1, shown in edt_Additional and compared against oldENQ9Num.
                case VirtualComPort.TransmitMode.Polling_ENQ9:
                    text = "";
                    for (i = 0; i < length; i++)
                    {
                        s = buffer[i].ToString("X");
                        text += (s.Length == 1 ? "0" + s : s);

                        text += " ";
                        if ((i + 1) % 9 == 0)
                        {
                            text = text.Trim();
                            edt_Additional.Text = text;

                            if (oldENQ9Num.CompareTo(text) != 0)
                            {
                                oldENQ9Num = text;
                                s = dateTime + "   " + text + Environment.NewLine;
                                textBox1.Text += s;
                                textBox1.SelectionStart = textBox1.Text.Length;
                                textBox1.ScrollToCaret();
                            }

                            // A trimmed frame is 26 characters, and byte k starts at position 3k.
                            // Positions 15 and 18 therefore hold bytes 5 and 6 (zero-based), read
                            // big-endian: 01 and 2C give 256 + 44 = 300.
                            if (text.Length >= 20)
                            {
                                msb = Byte.Parse(text.Substring(15, 2), System.Globalization.NumberStyles.HexNumber);
                                lsb = Byte.Parse(text.Substring(18, 2), System.Globalization.NumberStyles.HexNumber);
                                ENQ9num = (msb * 256) + lsb;
                                edtENQ9decimal.Text = ENQ9num.ToString();
                            }
                            edt_Additional.Text = text;

                            text = "";
                        }
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Resets the display to a single box and checks rbENQ1, which can run
        /// rbENQ1_CheckedChanged. gReadingMode then ends as Polling_ENQ1 when polling and Standard
        /// otherwise, and the ENQ choices are disabled in Standard mode.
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

        /// <summary>
        /// Both this handler and rbStandard_CheckedChanged fire when the selection moves. Each
        /// reads rbPolling.Checked, so the order of the two events does not change the result.
        /// </summary>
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

        /// <summary>
        /// The handler also fires for the button being unchecked; the Checked test limits the
        /// change to the newly chosen button.
        /// </summary>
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
                // Starting at ENQ9 makes the first tick flip to ENQ1, so the alternation begins
                // with ENQ1.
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

        /// <summary>
        /// Any exception from RequestData is caught and ignored, and the timer keeps ticking.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                if (gReadingMode == VirtualComPort.TransmitMode.Polling_Alternate)
                {
                    // The sequence runs ENQ1, ENQ9, ENQ1 and so on, one request per tick.
                    if (gLastReadingMode == VirtualComPort.TransmitMode.Polling_ENQ1)
                    {
                        gLastReadingMode = VirtualComPort.TransmitMode.Polling_ENQ9;
                    }
                    else
                    {
                        gLastReadingMode = VirtualComPort.TransmitMode.Polling_ENQ1;
                    }
                    vcp.RequestData(gLastReadingMode);
                }
                else
                {
                    vcp.RequestData(gReadingMode);
                }
            }
            catch (Exception)
            {
            }
        }

        private void cbComPort_Clicked(object sender, EventArgs e)
        {
            ScanPorts();
        }

        /// <summary>
        /// Polling stops first. Pending window messages are processed and the thread pauses 500 ms
        /// both before and after CloseComPort, giving queued events a chance to run.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
				Cursor.Current = Cursors.WaitCursor;

                timer1.Stop();

                Application.DoEvents();
                Thread.Sleep(500);
                vcp.CloseComPort();
                Application.DoEvents();
                Thread.Sleep(500);

				Cursor.Current = Cursors.Default;
			}
			catch (Exception)
            {
            }
        }

        private void cbComPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The current port is closed before the new one is opened. If opening fails, the
            // method returns with the timer stopped and the status label unchanged.
            timer1.Stop();

            vcp.CloseComPort();

            String selectedPort = (String)cbComPort.SelectedItem;
            String reason = "";
            if (!vcp.OpenComPort(selectedPort, ref reason))
            {
                MessageBox.Show(selectedPort + " cannot be opened. Reason: " + reason, "Error", MessageBoxButtons.OK);
                return;
            }
            // DoEvents lets the form repaint the status label before polling starts.
            Application.DoEvents();

            lbConnectState.Text = selectedPort + " connected.";
            lbConnectState.ForeColor = System.Drawing.Color.Black;
            lbConnectState.Visible = true;
            Application.DoEvents();

            timer1.Start();
        }

        private void butSaveToFile_Click(object sender, EventArgs e)
        {
            // Polling pauses while the dialog is open and restarts afterwards, whether the dialog
            // was confirmed or cancelled.
            timer1.Stop();

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            sfd.FilterIndex = 1;
            sfd.RestoreDirectory = true;

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    String fullPath = sfd.FileName;
                    using (TextWriter tw = new StreamWriter(fullPath))
                    {
                        tw.Write(textBox1.Text);
                    }

                    // After a successful write, the last-frame memory is cleared, so the next ENQ1
                    // and ENQ9 frames are logged even if they have not changed.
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
            // Only the log text is cleared; oldENQ1Num and oldENQ9Num stay, so unchanged frames
            // are still not logged again.
            textBox1.Text = "";
        }
    }
}
