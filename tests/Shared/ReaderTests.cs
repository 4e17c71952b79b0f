using System;
using System.Linq;
using System.Windows.Forms;
using WaiterLock;
using Xunit;
#if MELTERIO
using MelteRio;
#else
using RalvoTix;
#endif

namespace Melravel.Tests
{
    /// <summary>For the tests that need a reader: the stand-in is plugged in before MainForm starts.</summary>
    public abstract class WithReader : IDisposable
    {
        protected const string Frame = "01 02 03 04 05 0A 1B 08 09";
        protected const string OtherFrame = "11 12 13 14 15 00 FF 18 19";

        protected readonly WaiterLockReader reader = new WaiterLockReader();
        protected readonly MainForm form;

        protected WithReader()
        {
            reader.Plug();
            try
            {
                form = Ui.Start();
            }
            catch
            {
                reader.Unplug();
                throw;
            }
        }

        public void Dispose()
        {
            Ui.Close(form);
            reader.Unplug();
        }

        protected string Text(string name)
        {
            return Ui.Get<Control>(form, name).Text;
        }

        protected string[] LogLines()
        {
            return Text("textBox1").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        protected ComboBox Ports
        {
            get { return Ui.Get<ComboBox>(form, "cbComPort"); }
        }

        protected Timer PollTimer
        {
            get { return Ui.Field<Timer>(form, "timer1"); }
        }

        protected void Check(string radioButton)
        {
            Ui.Get<RadioButton>(form, radioButton).Checked = true;
        }
    }

    public class ReaderTests : WithReader
    {
        [Fact]
        public void Start_lists_the_reader_connects_to_it_and_starts_polling()
        {
            Assert.Equal(new object[] { reader.PortName }, Ports.Items.Cast<object>());
            Assert.Equal(reader.PortName, Ports.SelectedItem);
            Assert.Equal(reader.PortName + " connected.", Text("lbConnectState"));
            Assert.True(Ui.Get<Label>(form, "lbConnectState").Visible);
            Assert.True(PollTimer.Enabled);
        }

        [Fact]
        public void Standard_mode_shows_the_reading_and_logs_it_with_a_timestamp()
        {
            reader.Send("4711 AB");

            Assert.True(Ui.WaitFor(() => Text("edt_Normal") == "4711 AB"));
            Assert.Matches(@"^\d{4}\.\d\d\.\d\d \d\d:\d\d:\d\d   4711 AB$", Assert.Single(LogLines()));
        }

        [Fact]
        public void Polling_ENQ1_shows_the_frame_and_logs_it_once_until_it_changes()
        {
            reader.Enq1 = WaiterLockReader.ParseFrame(Frame);
            Check("rbPolling");

            Assert.True(Ui.WaitFor(() => Text("edt_Normal") == Frame));
            Ui.Pump(1000);
            Assert.EndsWith("   " + Frame, Assert.Single(LogLines()));

            reader.Enq1 = WaiterLockReader.ParseFrame(OtherFrame);
            Assert.True(Ui.WaitFor(() => LogLines().Length == 2));
            Assert.EndsWith("   " + OtherFrame, LogLines()[1]);
            Assert.Equal(OtherFrame, Text("edt_Normal"));
        }

        [Fact]
        public void Polling_ENQ9_shows_the_frame_and_bytes_5_and_6_as_one_number()
        {
            reader.Enq9 = WaiterLockReader.ParseFrame(Frame);
            Check("rbPolling");
            Check("rbENQ9");

            Assert.True(Ui.WaitFor(() => Text("edt_Additional") == Frame));
            Assert.Equal("2587", Text("edtENQ9decimal"));
            Assert.EndsWith("   " + Frame, Assert.Single(LogLines()));
        }

        [Fact]
        public void Polling_ENQ1_and_ENQ9_fills_both_boxes()
        {
            reader.Enq1 = WaiterLockReader.ParseFrame(Frame);
            reader.Enq9 = WaiterLockReader.ParseFrame(OtherFrame);
            Check("rbPolling");
            Check("rbENQ1_ENQ9");

            Assert.True(Ui.WaitFor(() => Text("edt_Normal") == Frame && Text("edt_Additional") == OtherFrame));
            Assert.Equal("255", Text("edtENQ9decimal"));
            Assert.Equal(2, LogLines().Length);
        }

        [Fact]
        public void Rescan_lists_a_second_reader_and_choosing_it_connects_to_it()
        {
            using (var second = new WaiterLockReader("/dev/ttyACM1"))
            {
                second.Plug();
                Ui.Click(Ports);
                Assert.Equal(new[] { reader.PortName, second.PortName }, Ports.Items.Cast<string>().OrderBy(port => port));

                Ports.SelectedItem = second.PortName;
                Assert.Equal(second.PortName + " connected.", Text("lbConnectState"));
                second.Send("from the second");
                Assert.True(Ui.WaitFor(() => Text("edt_Normal") == "from the second"));
            }
        }

        [Fact]
        public void Connect_to_a_port_that_cannot_be_opened_shows_the_reason_and_stops_polling()
        {
            Ports.Items.Add("/dev/ttyACM9");

            string message = Ui.MessageBoxText(() => Ports.SelectedItem = "/dev/ttyACM9");

            Assert.StartsWith("/dev/ttyACM9 cannot be opened. Reason: ", message);
            Assert.False(PollTimer.Enabled);
            Assert.Equal(reader.PortName + " connected.", Text("lbConnectState"));
        }

        [Fact]
        public void Rescan_after_unplug_empties_the_list()
        {
            reader.Unplug();
            Ui.Click(Ports);
            Assert.Empty(Ports.Items);
        }
    }
}
