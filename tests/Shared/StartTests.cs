/*
 * Starts MainForm with no reader plugged in and checks its title, empty port list, hidden
 * connection state and the trace file it creates.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Melravel.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_without_reader_opens_the_window_with_no_port_and_no_connection()
        {
            // Deleted first, so the later Exists check proves that this start created the file.
            File.Delete("Debug.txt");
            var form = Ui.Start();
            try
            {
                Assert.Equal(Ui.Title, form.Text);
                Assert.True(form.Visible);
                Assert.Empty(Ui.Get<ComboBox>(form, "cbComPort").Items);
                Assert.False(Ui.Get<Label>(form, "lbConnectState").Visible);
                Assert.True(File.Exists("Debug.txt"));
            }
            finally
            {
                Ui.Close(form);
            }
        }
    }
}
