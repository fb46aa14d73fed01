/*
 * Drives PosixForm and PingGraphBox end to end against loopback, reading private fields and
 * calling private handlers through reflection. Each form is shown on the test thread, and Pump
 * runs its message loop until a condition holds, so the box's Invoke calls and the form's
 * reactions can complete. FirstCheck hooks PingDoneEvent before showing the form, so the first
 * result is captured. Further tests cover argument parsing, window placement, hover, click and
 * blank-address behaviour.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Pling.Tests
{
    public class PlingTests
    {
        private static T Field<T>(PosixForm form, string name)
        {
            return (T)typeof(PosixForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Polls the condition while pumping messages, giving up after 15 seconds so that a hung
        /// check fails its asserts instead of blocking the run.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 15000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // Shows the widget as Main does and waits for its first check and for the form to show it.
        private static PingGraphBox.PingDoneEventArgs FirstCheck(PosixForm form)
        {
            PingGraphBox.PingDoneEventArgs result = null;
            // Subscribing before Show matters, because showing creates the handle that starts the
            // loop thread.
            Field<PingGraphBox>(form, "pgb").PingDoneEvent += (sender, args) => result = args;
            form.Show();
            Pump(() => result != null);
            var shown = Stopwatch.StartNew();
            // The extra half second of pumping lets the form apply the captured result to its
            // labels and colours before the asserts read them.
            Pump(() => shown.ElapsedMilliseconds > 500);
            return result;
        }

        private static int ClosedPort()
        {
            // Port 0 lets the system pick a free port; once the listener stops, nothing listens
            // there, so connects to it are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void WatchedHostIsPingedAndShown()
        {
            // The part after the semicolon is expected to appear upper-cased in label1.
            var form = new PosixForm("127.0.0.1;Loopback");
            var result = FirstCheck(form);
            Assert.True(result.Result);
            Assert.Equal(System.Net.NetworkInformation.IPStatus.Success, result.Status);
            Assert.NotEqual(DateTime.MinValue, result.LastOK);
            Assert.Equal("LOOPBACK", Field<Label>(form, "label1").Text);
            Assert.EndsWith("Success", Field<Label>(form, "label2").Text);
            form.CloseMe = true;
        }

        /// <summary>
        /// The data expects ";", "," and "|" to split address from name in either order, a colon to
        /// give the port, and no separator to leave the name empty.
        /// </summary>
        [Theory]
        [InlineData("Router;127.0.0.1:8080", "127.0.0.1", 8080, "Router")]
        [InlineData("Box,127.0.0.1", "127.0.0.1", 0, "Box")]
        [InlineData("a|b", "a", 0, "b")]
        [InlineData("host.invalid", "host.invalid", 0, "")]
        public void AddressFormsGiveAddressPortAndName(string argument, string address, int port, string name)
        {
            var form = new PosixForm(argument);
            var pgb = Field<PingGraphBox>(form, "pgb");
            Assert.Equal(address, pgb.Address);
            Assert.Equal(port, pgb.Port);
            Assert.Equal(name, pgb.DnsHostHostName);
            form.Dispose();
        }

        [Fact]
        public void ClosedPortTurnsRedAndAnsweringAgainRecovers()
        {
            var port = ClosedPort();
            var form = new PosixForm("127.0.0.1:" + port);
            // A short wait keeps retries frequent enough for the recovery below to show within
            // Pump's limit.
            Field<PingGraphBox>(form, "pgb").WaitMsec = 300;
            var result = FirstCheck(form);
            Assert.False(result.Result);
            Assert.NotEqual(DateTime.MinValue, result.LastFail);
            // LastOK still MinValue shows that no check has succeeded yet on the closed port.
            Assert.Equal(DateTime.MinValue, result.LastOK);
            Assert.Equal(Color.DarkRed, form.BackColor);
            Assert.Equal(1, form.Opacity);
            Assert.Equal("", Field<Label>(form, "label3").Text);

            // Listening on the same port makes later connects succeed, which should restore the
            // normal background and record the earlier failure in label3.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Pump(() => form.BackColor != Color.DarkRed);
            listener.Stop();
            Assert.Equal(Color.FromArgb(32, 48, 64), form.BackColor);
            Assert.StartsWith("Last Fail: ", Field<Label>(form, "label3").Text);
            form.CloseMe = true;
        }

        [Fact]
        public void NameThatDoesNotResolveIsAFailedCheck()
        {
            var form = new PosixForm("nohost.invalid");
            var result = FirstCheck(form);
            Assert.False(result.Result);
            // With resolution failing, HostIp stays unset, so HostString falls back to Address.
            Assert.Equal("nohost.invalid", result.HostString);
            form.CloseMe = true;
        }

        [Fact]
        public void OnlyInstanceStandsAtTheBottomRight()
        {
            var area = Posix.MyScreen.WorkingArea;
            // With no other instance running, the index is 0, giving one width left of Right and
            // one height above Bottom.
            var place = Posix.GetDesiredPosition(100, 200);
            Assert.Equal(new Rectangle(area.Right - 200, area.Bottom - 100, 200, 100), place);
        }

        [Fact]
        public void HoverSendsTheWidgetBack()
        {
            var form = new PosixForm("127.0.0.1");
            FirstCheck(form);
            // The hover handler is called directly; the test then waits for HideTime to leave
            // MinValue.
            typeof(PosixForm).GetMethod("PosixForm_MouseHover", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
            Pump(() => Field<DateTime>(form, "HideTime") != DateTime.MinValue);
            Assert.NotEqual(DateTime.MinValue, Field<DateTime>(form, "HideTime"));
            form.CloseMe = true;
        }

        [Fact]
        public void LeftClickClosesTheWidget()
        {
            var form = new PosixForm("127.0.0.1");
            FirstCheck(form);
            typeof(PosixForm).GetMethod("pgb_MouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
            // The form is expected to be disposed as soon as the click handler returns.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void BlankAddressEndsQuietly()
        {
            // A blank address disposes the form in its constructor, and Main then returns without
            // running a message loop, both for no argument and for whitespace.
            Assert.True(new PosixForm("").IsDisposed);
            Program.Main(new string[0]);
            Program.Main(new[] { " " });
        }
    }
}
