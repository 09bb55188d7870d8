/*
 * Opens the main form with no device process and checks its title and that the port list, once its
 * DropDown handler fills it, offers "None".
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace OPC3.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOpensWithItsTitleAndPortList()
        {
            Session.Run(null, session =>
            {
                Assert.Equal("OPC R1", session.Form.Text);
                ComboBox ports = session.Form.Get<ComboBox>("comboBox_USBISS");
                Assert.True(ports.Visible);
                session.Form.Call("comboBox_USBISS_DropDown", ports, EventArgs.Empty);
                Assert.Contains("None", ports.Items.Cast<object>().Select(item => item.ToString()));
            });
        }
    }
}
