/*
 * Drives DOCtrl panels against a Device listening on a loopback port, then checks both the panel's
 * controls and the Device's recorded commands and stored words. xUnit builds a fresh instance for
 * each test, so every test gets its own Device, port and form, and Dispose stops the Device
 * afterwards. Controls are found by name, and channels are switched through the protected OnClick
 * so that they behave as if clicked.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using EldaNix;
using LANNOTRA;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The panel's jobs, each through a DOCtrl joined to the stand-in module as Program joins it.
    /// </summary>
    public class DOCtrlTests : IDisposable
    {
        /// <summary>
        /// Address 0x01 matches the address Show gives each module; the Device answers any other
        /// address with a refusal.
        /// </summary>
        private Device device = new Device(0x01, 0);
        private int port;
        private Form form = new Form();

        public DOCtrlTests()
        {
            // Port 0 lets the system pick a free port, which Show then connects to.
            this.port = this.device.Start(0);
        }

        public void Dispose()
        {
            this.form.Dispose();
            // Stop closes the listener and every accepted connection, so a panel's later exchange
            // fails and gets null.
            this.device.Stop();
        }

        private DOCtrl Show(string id, short doCh, int useProtocol = 0, bool autoConfig = false, bool remote8K = false, bool offline = false)
        {
            CModule module = new CModule();
            module.ID = id;
            module.doCh = doCh;
            module.address = 0x01;
            module.autoConfig = autoConfig;
            module.remote8K = remote8K;
            CIO io = new CIO();
            io.module = module;
            io.useProtocol = useProtocol;
            io.isOffline = offline;
            // The connection is opened even offline; with isOffline set, Exchange returns null
            // without using it, so no command reaches the Device.
            io.Open("127.0.0.1", this.port);
            DOCtrl panel = new DOCtrl(io, io.isOffline);
            // Panels pile up on one form, which LayoutsFollowTheModule relies on when it shows
            // four of them.
            this.form.Controls.Add(panel);
            this.form.Show();
            return panel;
        }

        private static string Text(DOCtrl panel, string name)
        {
            return panel.Controls[name].Text;
        }

        private static CheckBox Channel(DOCtrl panel, int i)
        {
            return (CheckBox)panel.Controls["DO" + i];
        }

        // As a user's click: toggles the box and raises Click.
        private static void Click(CheckBox box)
        {
            // OnClick is protected and CheckBox offers no PerformClick, so reflection is used to
            // run a click.
            typeof(CheckBox).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void StatusShowsTheModuleWordAndItsChannels()
        {
            // 9 is binary 1001, so channels 0 and 3 are on and the rest are off.
            this.device.doWord = 9;
            DOCtrl panel = this.Show("7060", 8);
            panel.UpdateDO();

            Assert.Equal("9", Text(panel, "lbDODeci"));
            Assert.Equal("00000009h", Text(panel, "lbDOHex"));
            for (int i = 0; i < 8; i++)
            {
                Assert.Equal(i == 0 || i == 3, Channel(panel, i).Checked);
            }
        }

        [Fact]
        public void AutoConfigStatusShowsHexWithPrefixAndTurnsTheButtonsOff()
        {
            this.device.doWord = 9;
            DOCtrl panel = this.Show("7060", 8, autoConfig: true);
            panel.UpdateDO();

            // With autoConfig the same word is shown with a 0x prefix instead of a trailing h.
            Assert.Equal("0x00000009", Text(panel, "lbDOHex"));
            Assert.True(Channel(panel, 3).Checked);
            Assert.False(panel.Controls["btnPowerOn"].Enabled);
            Assert.False(panel.Controls["btnSafeValue"].Enabled);
        }

        [Fact]
        public void SwitchingAChannelWritesTheWholeWord()
        {
            DOCtrl panel = this.Show("7060", 8);
            panel.UpdateDO();
            // Each click writes the whole word: 1 after channel 0, then 9 after channel 3, which
            // is the last command sent.
            Click(Channel(panel, 0));
            Click(Channel(panel, 3));

            Assert.Equal(9u, this.device.doWord);
            Assert.Equal("@0100000009", this.device.commands[this.device.commands.Count - 1]);
        }

        [Fact]
        public void SwitchingAChannelWithAProtocolWritesThatChannel()
        {
            this.device.doWord = 1;
            DOCtrl panel = this.Show("7060", 8, useProtocol: 1);
            panel.UpdateDO();
            // With useProtocol set, only channel 2 is written as "#01" + "1" + "02" + "01", and
            // the Device ORs bit 2 into 1, giving 5.
            Click(Channel(panel, 2));

            Assert.Equal(5u, this.device.doWord);
            Assert.Equal("#0110201", this.device.commands[this.device.commands.Count - 1]);
        }

        [Fact]
        public void SwitchingAChannelOfflineKeepsTheWordLocally()
        {
            DOCtrl panel = this.Show("7060", 8, offline: true);
            // Offline, the click only changes the panel's own word, to 2.
            Click(Channel(panel, 1));
            // Setting Checked raises no Click, so the panel's word stays 2 and the refresh below
            // checks the box again.
            Channel(panel, 1).Checked = false;
            panel.UpdateDO();

            Assert.Empty(this.device.commands);
            Assert.Equal("2", Text(panel, "lbDODeci"));
            Assert.True(Channel(panel, 1).Checked);
        }

        [Fact]
        public void AFailedStartIsReported()
        {
            string title = null;
            Action<string, string> listen = (message, caption) => title = caption;
            EventCenter.Raised += listen;
            try
            {
                // Module ID "7" makes the panel's start fail and report through EventCenter during
                // construction.
                this.Show("7", 8);
            }
            finally
            {
                // The event is static, so the handler must be removed or it would outlive this
                // test.
                EventCenter.Raised -= listen;
            }

            // The title is matched exactly, including its trailing space.
            Assert.Equal("Init DO failed ", title);
        }

        [Fact]
        public void ARefreshWithoutTheModuleKeepsTheDisplay()
        {
            this.device.doWord = 9;
            DOCtrl panel = this.Show("7060", 8);
            panel.UpdateDO();
            // After Stop, the new doWord of 2 cannot reach the panel; the refresh fails and the
            // display keeps 9.
            this.device.Stop();
            this.device.doWord = 2;
            panel.UpdateDO();

            Assert.Equal("9", Text(panel, "lbDODeci"));
            Assert.True(Channel(panel, 3).Checked);
        }

        [Fact]
        public void PowerOnAndSafeValuesAreSetFromTheCurrentDO()
        {
            this.device.powerOnWord = 3;
            this.device.safeWord = 6;
            DOCtrl panel = this.Show("7060", 8);
            // The constructor reads the stored power-on and safe words and shows them in decimal
            // and hex.
            Assert.Equal("3", Text(panel, "lbPowerDeci"));
            Assert.Equal("00000006h", Text(panel, "lbSafeHex"));

            this.device.doWord = 5;
            panel.UpdateDO();
            ((Button)panel.Controls["btnPowerOn"]).PerformClick();
            // The button copies the current DO word, 5, into the power-on value, and the labels
            // follow.
            Assert.Equal(5u, this.device.powerOnWord);
            Assert.Equal("5", Text(panel, "lbPowerDeci"));
            Assert.Equal("00000005h", Text(panel, "lbPowerHex"));

            this.device.doWord = 4;
            panel.UpdateDO();
            ((Button)panel.Controls["btnSafeValue"]).PerformClick();
            // Likewise, the safe button stores the current word, 4.
            Assert.Equal(4u, this.device.safeWord);
            Assert.Equal("4", Text(panel, "lbSafeDeci"));
            Assert.Equal("00000004h", Text(panel, "lbSafeHex"));
        }

        [Fact]
        public void SettingOneValueOfA7024UKeepsTheOther()
        {
            this.device.safeWord = 5;
            DOCtrl panel = this.Show("7024U", 4);
            Assert.Equal("5", Text(panel, "lbSafeDeci"));

            this.device.doWord = 3;
            panel.UpdateDO();
            ((Button)panel.Controls["btnPowerOn"]).PerformClick();

            // Setting the power-on value to the DO word 3 must leave the safe value of 5 read at
            // start, both on the module and on screen.
            Assert.Equal(3u, this.device.powerOnWord);
            Assert.Equal(5u, this.device.safeWord);
            Assert.Equal("3", Text(panel, "lbPowerDeci"));
            Assert.Equal("5", Text(panel, "lbSafeDeci"));
        }

        [Fact]
        public void EnablePowerOnValueFollowsTheRemote8KModule()
        {
            this.device.powerOnEnabled = true;
            DOCtrl panel = this.Show("7060", 8, remote8K: true);
            CheckBox enable = (CheckBox)panel.Controls["ckEnablePowerON"];
            Control powerOn = panel.Controls["btnPowerOn"];
            Assert.True(enable.Checked);
            // Starting with power-on enabled sends no set command (any "~015" prefix) and no
            // disable.
            Assert.DoesNotContain(this.device.commands, command => command.StartsWith("~015") || command == "~0160");

            Click(enable);
            Assert.False(this.device.powerOnEnabled);
            // Unchecking sends "~0160" with one more command after it, and the Device clears its
            // flag.
            Assert.Equal("~0160", this.device.commands[this.device.commands.Count - 2]);
            panel.UpdateDO();
            Assert.False(enable.Checked);
            // After a refresh the box follows the module, and the power-on button turns off with
            // it.
            Assert.False(powerOn.Enabled);

            this.device.doWord = 6;
            panel.UpdateDO();
            Click(enable);
            Assert.True(this.device.powerOnEnabled);
            // Checking again with a DO word of 6 stores 6 as the power-on value, which in the
            // Device also enables it.
            Assert.Equal(6u, this.device.powerOnWord);
            panel.UpdateDO();
            Assert.True(enable.Checked);
            Assert.True(powerOn.Enabled);
        }

        [Fact]
        public void ValuesStayWhenTheModuleDoesNotAnswer()
        {
            this.device.powerOnWord = 3;
            this.device.safeWord = 6;
            DOCtrl panel = this.Show("7060", 8);
            this.device.Stop();
            ((Button)panel.Controls["btnPowerOn"]).PerformClick();
            ((Button)panel.Controls["btnSafeValue"]).PerformClick();

            // With the Device stopped, both button presses fail and the labels keep 3 and 6.
            Assert.Equal("3", Text(panel, "lbPowerDeci"));
            Assert.Equal("00000006h", Text(panel, "lbSafeHex"));
        }

        [Fact]
        public void A7046ShowsItsPWMModesAndWiring()
        {
            this.device.pwmGroup0 = 3;
            this.device.pwmGroup1 = 5;
            this.device.wiringWord = 0x8001;
            DOCtrl panel = this.Show("7046", 16);
            ComboBox group0 = (ComboBox)panel.Controls["cboGroup0"];
            ComboBox group1 = (ComboBox)panel.Controls["cboGroup1"];
            Assert.True(panel.Controls["lbPWMMode"].Visible);
            Assert.Equal(3, group0.SelectedIndex);
            Assert.Equal(5, group1.SelectedIndex);
            // Start-up sends exactly these three reads in this order, so it reads neither the DO
            // word nor the wiring.
            Assert.Equal(new[] { "$01P", "~014P", "~014S" }, this.device.commands);

            group0.SelectedIndex = 2;
            Assert.Equal(2, this.device.pwmGroup0);
            Assert.Equal(5, this.device.pwmGroup1);
            // Choosing index 2 writes both groups, keeping group 1 at 5, and then reads them back,
            // so that read is the last command.
            Assert.Equal("$01P", this.device.commands[this.device.commands.Count - 1]);

            panel.UpdateDO();
            Label[] wiring = new Label[16];
            for (int i = 0; i < 16; i++)
            {
                // Each channel has a check box and a wiring label under the same name; Find
                // returns them in collection order, with the label second.
                wiring[i] = (Label)panel.Controls.Find("DO" + i, false)[1];
            }
            // Wiring word 0x8001 has bits 0 and 15 set, so those channels read Open, in red, while
            // channel 1 reads Close.
            Assert.Equal("Open", wiring[0].Text);
            Assert.Equal(Color.Red, wiring[0].BackColor);
            Assert.Equal("Close", wiring[1].Text);
            Assert.Equal("Open", wiring[15].Text);
        }

        [Fact]
        public void AClearedPWMListIsRefused()
        {
            this.device.pwmGroup0 = 3;
            DOCtrl panel = this.Show("7046", 16);
            ComboBox group0 = (ComboBox)panel.Controls["cboGroup0"];
            group0.SelectedIndex = -1;

            // A cleared list goes out as FF, which the Device refuses because it rejects PWM
            // indexes above 7; its group 0 stays 3, and with no read afterwards the list stays
            // cleared.
            Assert.Equal("$01PFF00", this.device.commands[this.device.commands.Count - 1]);
            Assert.Equal(3, this.device.pwmGroup0);
            Assert.Equal(-1, group0.SelectedIndex);
        }

        [Fact]
        public void AlarmLockGreysLockedChannelsAndTurnsTheButtonsOff()
        {
            DOCtrl panel = this.Show("7060", 8);
            byte[] lockBit = new byte[8];
            lockBit[0] = 1;
            // Only the channel marked 1 in lockBit is greyed out.
            panel.EnableAlarmLock(lockBit);
            Assert.False(Channel(panel, 0).Enabled);
            Assert.True(Channel(panel, 1).Enabled);

            panel.UpdateDO();
            // After a refresh the power-on and safe buttons are off as well.
            Assert.False(panel.Controls["btnPowerOn"].Enabled);
            Assert.False(panel.Controls["btnSafeValue"].Enabled);
        }

        [Fact]
        public void LayoutsFollowTheModule()
        {
            DOCtrl relay = this.Show("PIR130", 8);
            // A PIR130 is labelled as a relay, hides both value buttons and disables its channel
            // boxes.
            Assert.Equal("Relay Status", Text(relay, "lbDOStatus"));
            Assert.False(relay.Controls["btnPowerOn"].Visible);
            Assert.False(relay.Controls["btnSafeValue"].Visible);
            Assert.False(Channel(relay, 0).Enabled);

            DOCtrl lc101 = this.Show("LC101", 8);
            // LC101 keeps the power-on button but hides the safe one, as XV107 does, while 7060
            // shows it.
            Assert.True(lc101.Controls["btnPowerOn"].Visible);
            Assert.False(lc101.Controls["btnSafeValue"].Visible);
            Assert.False(this.Show("XV107", 8).Controls["btnSafeValue"].Visible);
            Assert.True(this.Show("7060", 8).Controls["btnSafeValue"].Visible);
        }
    }
}
