/*
 * Resolves Address, then repeatedly times either an ICMP echo or a TCP connect to it on a
 * background thread, keeps a rolling history of round trips, and paints that history as vertical
 * bars. Each Check appends one sample to _roundtrips, recomputes Average from the newest
 * successes, renders a new bitmap and then raises PingDoneEvent with the outcome. The loop thread
 * starts once the control has a handle and stops when the control is disposed. _roundtrips,
 * _lastOK, _lastFail and _dnsName are touched only by that thread; only the Image swap runs on the
 * UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace Pling
{
    /// <summary>
    /// Checks Address every WaitMsec (an ICMP ping, or a TCP connect where Port is set), draws the
    /// round trips as a graph and raises PingDoneEvent after each check.
    /// </summary>
    public class PingGraphBox : PictureBox
    {
        /// <summary>
        /// Bounds both the ping and the TCP connect wait; a host slower than this counts as
        /// TimedOut.
        /// </summary>
        private const int TimeoutMsec = 2000;
        private Thread _pingThread;
        // Round trips in ms, oldest first; -1 for a failed check.
        private readonly List<long> _roundtrips = new List<long>();
        /// <summary>
        /// MinValue means no check has succeeded (or, below, failed) yet.
        /// </summary>
        private DateTime _lastOK = DateTime.MinValue;
        private DateTime _lastFail = DateTime.MinValue;
        /// <summary>
        /// Reverse-lookup name cached by HostString after the first successful lookup; while
        /// lookups fail it stays null and is retried on every check.
        /// </summary>
        private string _dnsName;

        public string Address { get; set; }
        public int Port { get; set; }
        public string DnsHostHostName { get; set; }
        public IPAddress HostIp { get; set; }
        public long Average { get; set; }
        /// <summary>
        /// Number of newest successful round trips averaged into Average; the history also keeps at
        /// least this many samples even when the box is narrower.
        /// </summary>
        public int AvgMesspunkte { get; set; }
        /// <summary>
        /// Round trip in ms that fills the full height; longer trips are clipped to it.
        /// </summary>
        public double Max { get; set; }
        public string TextLeft { get; set; }
        public int WaitMsec { get; set; }

        public delegate void PingDoneEventDelegate(object sender, PingDoneEventArgs args);

        public event PingDoneEventDelegate PingDoneEvent;

        public class PingDoneEventArgs : EventArgs
        {
            public bool Result { get; set; }
            public string HostString { get; set; }
            public long Roundtriptime { get; set; }
            public long Average { get; set; }
            public IPStatus Status { get; set; }
            public DateTime LastOK { get; set; }
            public DateTime LastFail { get; set; }
        }

        // The box gets its handle when it is shown; the checks run from then until it is disposed.
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // A handle can be recreated during the control's life; this guard keeps a single loop
            // thread.
            if (_pingThread != null) return;
            _pingThread = new Thread(PingLoop) { IsBackground = true };
            _pingThread.Start();
        }

        private void PingLoop()
        {
            while (!IsDisposed)
            {
                try
                {
                    // ObjectDisposedException derives from InvalidOperationException, so a
                    // disposal racing the Invoke in Draw lands in the catch below instead of
                    // killing the thread.
                    if (!string.IsNullOrWhiteSpace(Address)) Check();
                }
                catch (InvalidOperationException)
                {
                    // Disposed between the check and the drawing.
                }
                // The pause follows the check, so the period is the check's own duration plus
                // WaitMsec.
                Thread.Sleep(WaitMsec);
            }
        }

        private void Check()
        {
            // Unknown stays in place when resolving or sending throws, which makes Result false
            // below.
            var args = new PingDoneEventArgs { Status = IPStatus.Unknown };
            try
            {
                // Sorting on "not IPv4" puts IPv4 addresses first (false before true), falling
                // back to IPv6; an empty result makes First throw, which counts as a failed check.
                HostIp = Dns.GetHostAddresses(Address).OrderBy(ip => ip.AddressFamily != AddressFamily.InterNetwork).First();
                if (Port > 0)
                {
                    using (var client = new TcpClient(HostIp.AddressFamily))
                    {
                        var watch = Stopwatch.StartNew();
                        try
                        {
                            // A Wait that runs out returns false, giving TimedOut; a refused
                            // connection surfaces as an AggregateException, caught below.
                            args.Status = client.ConnectAsync(HostIp, Port).Wait(TimeoutMsec) ? IPStatus.Success : IPStatus.TimedOut;
                        }
                        catch (AggregateException)
                        {
                            args.Status = IPStatus.DestinationPortUnreachable;
                        }
                        // For TCP the round trip is the wall time of the connect attempt,
                        // including a refusal or timeout.
                        args.Roundtriptime = watch.ElapsedMilliseconds;
                    }
                }
                else
                {
                    using (var ping = new Ping())
                    {
                        var reply = ping.Send(HostIp, TimeoutMsec);
                        args.Status = reply.Status;
                        args.Roundtriptime = reply.RoundtripTime;
                    }
                }
            }
            catch (Exception)
            {
                // A name that doesn't resolve, or a ping that can't be sent: a failed check.
            }

            args.Result = args.Status == IPStatus.Success;
            if (args.Result) _lastOK = DateTime.Now;
            else
            {
                _lastFail = DateTime.Now;
                // A failed check reports a round trip of 0 and is stored as -1, which Draw turns
                // into a red line and the average skips.
                args.Roundtriptime = 0;
            }
            _roundtrips.Add(args.Result ? args.Roundtriptime : -1);
            // Removes at most one sample per check, so the history stays at max(Width,
            // AvgMesspunkte) once full.
            if (_roundtrips.Count > Math.Max(Width, AvgMesspunkte)) _roundtrips.RemoveAt(0);
            // Example: history [10, -1, 20, 30] with AvgMesspunkte 2 gives successes [30, 20] and
            // Average 25; with no successes Average is 0.
            var successes = _roundtrips.Where(x => x >= 0).Reverse().Take(AvgMesspunkte).ToList();
            Average = successes.Count > 0 ? (long)successes.Average() : 0;

            args.Average = Average;
            args.HostString = HostString();
            args.LastOK = _lastOK;
            args.LastFail = _lastFail;

            Draw();
            PingDoneEvent?.Invoke(this, args);
        }

        private string HostString()
        {
            if (!string.IsNullOrWhiteSpace(DnsHostHostName)) return DnsHostHostName;
            try
            {
                return _dnsName ?? (_dnsName = Dns.GetHostEntry(HostIp).HostName);
            }
            catch (Exception)
            {
                return Address;
            }
        }

        // Newest round trip at the right; Max ms is the full height, a failed check a full red line.
        private void Draw()
        {
            var width = Math.Max(1, Width);
            var height = Math.Max(1, Height);
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(BackColor);
                // Only the newest width samples fit; sample i from the end goes to column
                // width-1-i.
                for (var i = 0; i < _roundtrips.Count && i < width; i++)
                {
                    var x = width - 1 - i;
                    var roundtrip = _roundtrips[_roundtrips.Count - 1 - i];
                    // Example: height 40, Max 100, round trip 50 gives 50/100*40 = 20, so the
                    // green bar runs from y 40 up to y 19.
                    if (roundtrip < 0) g.DrawLine(Pens.Red, x, 0, x, height);
                    else g.DrawLine(Pens.LightGreen, x, height, x, height - 1 - (int)Math.Min(height, roundtrip / Max * height));
                }
                g.DrawString(TextLeft, Font, Brushes.White, 0, 0);
            }
            // The bitmap is built on the loop thread, but Image is set on the UI thread, and the
            // previous image is disposed only after it has been replaced.
            Invoke(new Action(() =>
            {
                var old = Image;
                Image = bitmap;
                old?.Dispose();
            }));
        }
    }
}
