using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TorraLor;
using WaiterLock;
using Xunit;

namespace Melravel.Tests
{
    /// <summary>Save to File, Clear, Unplug and Close, with the stand-in reader polled for ENQ1.</summary>
    public class SessionTests : WithReader
    {
        /// <summary>
        /// The Windows device-change message and the wParam value sent when the device tree has
        /// changed.
        /// </summary>
        const int WM_DEVICECHANGE = 0x0219, DBT_DEVNODES_CHANGED = 0x0007;

        public SessionTests()
        {
            // Setting ENQ1 before polling is switched on means the first answer already carries
            // Frame; waiting for one log line gives every test the same starting log.
            reader.Enq1 = WaiterLockReader.ParseFrame(Frame);
            Check("rbPolling");
            Assert.True(Ui.WaitFor(() => LogLines().Length == 1));
        }

        void ClickSave(string fileName)
        {
            // The click runs inside SaveAs so that its timer can fill in and confirm the modal
            // save dialog while that dialog's loop runs.
            Ui.SaveAs(fileName, () => Ui.Get<Button>(form, "butSaveToFile").PerformClick());
        }

        /// <summary>WM_DEVICECHANGE never reaches a window under Mono, so it is handed to the program's WndProc.</summary>
        string DeviceChange(VirtualComPort vcp)
        {
            // The message targets the component's own handle, and lParam stays zero because no
            // device data is passed.
            Message message = Message.Create(vcp.Handle, WM_DEVICECHANGE, (IntPtr)DBT_DEVNODES_CHANGED, IntPtr.Zero);
            MethodInfo wndProc = typeof(VirtualComPort).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            // WndProc is protected, so it is called by reflection; the result is the shown message
            // box's text, or null if none appeared.
            return Ui.MessageBoxText(() => wndProc.Invoke(vcp, new object[] { message }));
        }

        [Fact]
        public void Save_to_file_writes_the_log_resumes_polling_and_logs_the_unchanged_frame_again()
        {
            string file = Path.Combine(Path.GetTempPath(), "melravel-log.txt");
            File.Delete(file);
            // The log is read before saving, because polling appends the frame again after the
            // save.
            string log = Text("textBox1");

            ClickSave(file);

            Assert.Equal(log, File.ReadAllText(file));
            Assert.True(PollTimer.Enabled);
            Assert.True(Ui.WaitFor(() => LogLines().Length == 2));
            Assert.EndsWith("   " + Frame, LogLines()[1]);
            File.Delete(file);
        }

        [Fact]
        public void Save_to_a_file_that_cannot_be_written_gives_the_reason_and_resumes_polling()
        {
            // No file can be created under /proc on Linux, so the write fails.
            string message = Ui.MessageBoxText(() => ClickSave("/proc/melravel-log.txt"));

            Assert.StartsWith("Write not possible. Reason: ", message);
            Assert.True(PollTimer.Enabled);
            // A second of pumping shows that no line is added after a failed save.
            Ui.Pump(1000);
            Assert.Single(LogLines());
        }

        [Fact]
        public void Clear_empties_the_log()
        {
            Ui.Get<Button>(form, "button1").PerformClick();
            Assert.Equal("", Text("textBox1"));
        }

        [Fact]
        public void Unplug_closes_the_port_tells_the_user_and_ends_the_program()
        {
            var vcp = Ui.Field<VirtualComPort>(form, "vcp");
            string disconnected = null;
            vcp.PortDisconnectedEvent += port => disconnected = port;
            // Kept before the unplug so that the port object's IsOpen can still be checked after
            // the form is gone.
            var active = VirtualComPort.gActiveComPortObject;
            reader.Unplug();

            string message = DeviceChange(vcp);

            Assert.Equal(reader.PortName, disconnected);
            Assert.StartsWith("Ein Stiftschloss wurde", message);
            Assert.False(active.IsOpen);
            Assert.False(PollTimer.Enabled);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void Unplug_is_noticed_while_a_port_whose_name_starts_with_the_same_name_stays()
        {
            // /dev/ttyACM10 begins with /dev/ttyACM1, so its staying listed must not hide the
            // removal of the first.
            using (var first = new WaiterLockReader("/dev/ttyACM1"))
            using (var tenth = new WaiterLockReader("/dev/ttyACM10"))
            {
                first.Plug();
                tenth.Plug();
                Ui.Click(Ports);
                Ports.SelectedItem = first.PortName;
                Assert.Equal(first.PortName + " connected.", Text("lbConnectState"));
                first.Unplug();

                Assert.StartsWith("Ein Stiftschloss wurde", DeviceChange(Ui.Field<VirtualComPort>(form, "vcp")));
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void Device_change_while_the_reader_is_plugged_changes_nothing()
        {
            var vcp = Ui.Field<VirtualComPort>(form, "vcp");

            // Null means that no message box was shown.
            Assert.Null(DeviceChange(vcp));

            Assert.True(VirtualComPort.gActiveComPortObject.IsOpen);
            Assert.True(PollTimer.Enabled);
            Assert.False(form.IsDisposed);
        }

        [Fact]
        public void Close_stops_polling_and_closes_the_port()
        {
            var vcp = Ui.Field<VirtualComPort>(form, "vcp");
            form.Close();

            Assert.False(PollTimer.Enabled);
            Assert.False(VirtualComPort.gActiveComPortObject.IsOpen);
            Assert.True(form.IsDisposed);
            // The finalizer runs as the program ends; under Mono its DestroyHandle threw there.
            typeof(VirtualComPort).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vcp, null);
        }
    }
}
