/*
 * Shows a small borderless window with the ping status of one address, fed by a PingGraphBox. The
 * constructor parses the address argument (address and name separated by ';', ',' or '|', with an
 * optional ':port'), sizes the form from the screen's working area and hands address, port and
 * name to the graph box. Load reveals the labels one by one and then starts SyncTimer, whose
 * 5-second timer keeps animating the form to the position Posix.GetDesiredPosition returns. Each
 * ping result recolors the form and rewrites the labels, and a change between success and failure
 * raises the form and plays a sound. The CloseMe flag is shared with the background work, which
 * checks it before touching the form.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace Pling
{
    public partial class PosixForm : Form
    {
        private System.Threading.Thread HideTimerThread;
        /// <summary>
        /// Created on a worker thread by SyncTimer, so it stays null until then; CloseMe and
        /// CloseAllOthers stop it through the null-conditional call.
        /// </summary>
        private System.Timers.Timer positionTimer;
        private bool _closeMe = false;
        private System.Diagnostics.Process _myMaster = null;
        /// <summary>
        /// Set each time HideTimer sends the form to the back; MinValue means never hidden, so the
        /// first recovery always passes the one-minute check in pgb_PingDoneEvent.
        /// </summary>
        private DateTime HideTime = DateTime.MinValue;
        /// <summary>
        /// Starts true, so a first successful ping counts as no change and only a first failure
        /// raises the form and sounds.
        /// </summary>
        private bool lastResult = true;
        /// <summary>
        /// Stays 0 when the address argument carries no usable ':port' part.
        /// </summary>
        private int port = 0;

        #region Constructor

        public PosixForm(string adress)
        {
            StartPosition = FormStartPosition.Manual;


            InitializeComponent();
            label1.Visible = false;
            label2.Visible = false;
            label3.Visible = false;
            label1.Text = "";
            label2.Text = "";
            label3.Text = "";
            pgb.Visible = false;

            // Example: a working area 1057 pixels high gives (1057 - 17) / 8 = 130 for the height,
            // a width of 260 (always twice the height) and 16-pixel labels.
            this.Height = (Posix.MyScreen.WorkingArea.Height - 17) / 8;
            this.Width = (this.Height * 16) / 8;
            label1.Height = this.Height / 8;
            label2.Height = this.Height / 8;
            label3.Height = this.Height / 8;


            StartPosition = FormStartPosition.Manual;
            // The top-left corner goes to the bottom-right corner of the working area, so the form
            // starts outside the visible area until MoveMe animates it into place.
            Top = Posix.MyScreen.WorkingArea.Bottom;
            Left = Posix.MyScreen.WorkingArea.Right;

            if (string.IsNullOrWhiteSpace(adress))
            {
                Close();
            }
            else
            {
                if (string.IsNullOrWhiteSpace(adress)) adress = "8.8.8.8";

                string DnsHostHostName = "";
                // ADRESSE Parameter prüfen und DnsHostHostName prüfen
                try
                {
                    var splitAdr = adress.Split(';', ',', '|');
                    if (splitAdr.Count() > 1)
                    {
                        if (Regex.IsMatch(splitAdr[0], @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}") | Regex.IsMatch(splitAdr[0], @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\:\d{1,5}"))
                        {
                            // splitAdr[0] Adressen & Port
                            adress = splitAdr[0];
                            DnsHostHostName = splitAdr[1];
                        }
                        else if (Regex.IsMatch(splitAdr[1], @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}") | Regex.IsMatch(splitAdr[1], @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\:\d{1,5}"))
                        {
                            // splitAdr[1] ist Adesse & Port
                            adress = splitAdr[1];
                            DnsHostHostName = splitAdr[0];
                        }
                        else
                        {
                            adress = splitAdr[0];
                            DnsHostHostName = splitAdr[1];
                        }
                    }
                }
                catch (Exception) { }

                // Port Prüfen :12345
                try
                {
                    var splitPort = adress.Split(':');
                    if (splitPort.Count() > 1)
                    {
                        if (Regex.IsMatch(splitPort[1], @"\d*"))
                        {
                            // splitPort[0] Adresse, splitPort[1] Port
                            adress = splitPort[0];
                            port = Convert.ToInt32(splitPort[1]);
                        }
                    }
                }
                catch (Exception) { }

                this.Text = adress;

                // Trim drops the trailing space left when no name was given.
                label1.Text = (adress + " " + DnsHostHostName).Trim();

                pgb.Address = adress;
                pgb.Port = port;
                // Without a name, the graph box keeps its own DnsHostHostName value.
                if (!string.IsNullOrWhiteSpace(DnsHostHostName)) pgb.DnsHostHostName = DnsHostHostName;


                ShowInTaskbar = false;
                // Setting TopMost and clearing it again lifts the window once without keeping it
                // above other windows.
                TopMost = true;
                TopMost = false;                
            }


        }



        /// <summary>
        /// Does its work on a thread-pool thread so the UI stays responsive while processes are
        /// killed and the loop sleeps.
        /// </summary>
        private void CloseAllOthers()
        {
            // Im Hintergrund alle anderen Pling Programme beenden, danach sich selbst schließen

            int myId = System.Diagnostics.Process.GetCurrentProcess().Id;

            ThreadPool.QueueUserWorkItem((state) =>
            {
                positionTimer?.Stop();

                // Instances whose Kill failed (another user's, or one that already exited).
                var refused = new List<int>();
                for (int rep = 0; rep < 2; rep++)
                {
                    // Newest processes come first. The loop repeats until no other "Pling" process
                    // remains but the refused ones, which it passes over. Two passes catch
                    // instances started meanwhile.
                    var processes = Posix.Instances();
                    processes = processes.OrderByDescending(Posix.StartTime).ToList();
                    // The form's own process is never killed and never refused, so the loop ends
                    // when it is the only process left apart from refused ones.
                    while (processes.Count(x => !refused.Contains(x.Id)) > 1)
                    {
                        foreach (var process in processes)
                        {
                            if (process.Id == myId)
                            {
                                continue;
                            }
                            try
                            {
                                process.Kill();
                                Thread.Sleep(50);
                            }
                            catch (Exception)
                            {
                                // A process that refuses again is added again; Contains still
                                // finds it, so repeats do no harm.
                                refused.Add(process.Id);
                            }
                        }
                        Thread.Sleep(50);
                        processes = Posix.Instances();
                        processes = processes.OrderByDescending(Posix.StartTime).ToList();
                    }
                    Thread.Sleep(10);
                }


                // Close must run on the form's UI thread, so the worker thread marshals it back
                // with BeginInvoke.
                this.BeginInvoke(new Action(() =>
                {
                    CloseMe = true;
                    Close();
                }));

            });


        }


        #endregion

        /// <summary>
        /// Any assignment, even false, stops the position timer, hides the form and closes it; only
        /// the getter is free of side effects.
        /// </summary>
        public bool CloseMe
        {
            get
            {
                return this._closeMe;
            }
            set
            {
                _closeMe = value;
                positionTimer?.Stop();

                try { this.Hide(); } catch (Exception) { }
                try { HideTimerThread.Abort(); } catch (Exception) { }

                try
                {
                    Close();
                }
                catch (Exception)
                {

                }
            }
        }





        #region PgbEvents

        #region VisibleTimer

        /// <summary>
        /// The reveal runs on a worker thread with 100, 100, 100 and 200 ms pauses; every UI change
        /// goes through BeginInvoke, and the timer only starts once the graph box is visible.
        /// </summary>
        private void PosixForm_Load(object sender, EventArgs e)
        {
            // Die Animationen beim Start starten
            ThreadPool.QueueUserWorkItem((state) =>
            {
                System.Threading.Thread.Sleep(100);
                this.BeginInvoke(new Action(() => label1.Visible = true));

                System.Threading.Thread.Sleep(100);
                this.BeginInvoke(new Action(() => label2.Visible = true));

                System.Threading.Thread.Sleep(100);
                this.BeginInvoke(new Action(() => label3.Visible = true));

                System.Threading.Thread.Sleep(200);
                this.BeginInvoke(new Action(() =>
                {
                    pgb.Visible = true;

                    SyncTimer();
                }));
            });

        }

        /// <summary>
        /// Does nothing when the form is hidden; otherwise, after the delay, it lowers the form and
        /// records HideTime.
        /// </summary>
        private void HideTimer()
        {
            if (this.Visible)
            {
                // A delay of half a second before the form is sent to the back
                ThreadPool.QueueUserWorkItem((state) =>
                {
                    System.Threading.Thread.Sleep(500);

                    // The form may have been closed during the half-second wait.
                    if (CloseMe) return;

                    try
                    {
                        // Invoke throws once the form's handle is gone; the catch ends the work
                        // item quietly.
                        this.Invoke(new Action(() =>
                        {
                            // To bottom
                            TopMost = false;
                            this.SendToBack();
                            // Mono's SendToBack leaves a top-level window in place; its window layer lowers it.
                            typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI")?.GetMethod("SetZOrder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.Invoke(null, new object[] { Handle, IntPtr.Zero, false, true });
                            HideTime = DateTime.Now;
                        }));
                    }
                    catch (Exception)
                    {
                        return;
                    }
                });
            }
        }
        #endregion


        #region Events
        /// <summary>
        /// Bound to single and double clicks of both the form and the graph box: right kills other
        /// instances and then closes, left closes only this form, and other buttons do nothing.
        /// </summary>
        private void pgb_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                CloseAllOthers();
            }
            else if (e.Button == MouseButtons.Left)
            {
                CloseMe = true;
                Close();
            }
        }


        private void pgb_PingDoneEvent(object sender, PingGraphBox.PingDoneEventArgs args)
        {
            if (CloseMe) return;
            // State change Well?
            if (args.Result != lastResult)
            {
                lastResult = args.Result;
                // Runs on the thread pool so that playing a sound does not hold up the UI update
                // below.
                ThreadPool.QueueUserWorkItem((state) =>
                {
                    // Der Zustand hat sich geändert => play Sound
                    // Anzeige in den Vordergrund
                    this.BeginInvoke(new Action(() =>
                    {
                        // bring to Front
                        this.TopMost = true;
                        this.BringToFront();
                        this.TopMost = false;
                    }));

                    // A good sound is skipped if the form was sent to the back within the last
                    // minute; a bad sound always plays.
                    if (args.Result)
                    {
                        // Damit das nicht so massiv ist, nur spielen, wenn in der letzten Minute nicht hide
                        if ((DateTime.Now - HideTime).TotalMinutes > 1) SoundPlay.PlayGood();
                    }
                    else
                    {
                        SoundPlay.PlayBad();
                    }
                });
            }
            try
            {
                if (CloseMe) return;

                this.BeginInvoke(new Action(() =>
                {
                    if (CloseMe)
                    {
                        return;
                    }

                    // Upper-casing first makes the suffix removal case-insensitive; example:
                    // "nas_01.fritz.box" becomes "NAS 01".
                    var Hostname = args.HostString.Trim().ToUpper().Replace(".SELNORIX.LOCAL", "").Replace(".FRITZ.BOX", "");
                    Hostname = Hostname.Replace("_", " ");


                    this.Text = Hostname;
                    label1.AutoEllipsis = true;


                    label1.Height = this.Height / 8;
                    label2.Height = this.Height / 8;
                    label3.Height = this.Height / 8;

                    label1.Text = Hostname;
                    label1.AutoEllipsis = true;

                    // "##,###" formats 0 as an empty string, so a zero round trip shows only the
                    // status; example: 1234 ms and an average of 56 give "1,234 | 56 ms   Success"
                    // with the culture's group separator.
                    if (args.Roundtriptime > 0) label2.Text = args.Roundtriptime.ToString("##,###") + " | " + args.Average.ToString("##,###") + " ms   " + args.Status.ToString();
                    else label2.Text = args.Status.ToString();




                    // Hintergrunfarbe anpassen
                    if (!args.Result)
                    {
                        // Absolut Rot
                        this.Opacity = 1;
                        // Failure makes the form fully opaque and dark red, and label3 shows when
                        // the last success was and how long ago.
                        this.BackColor = System.Drawing.Color.DarkRed;
                        if (args.LastOK == DateTime.MinValue) label3.Text = "";
                        else
                        {
                            // The span format is days.hours:minutes:seconds; a success 1 h 2 min 3
                            // s ago shows as "00.01:02:03".
                            label3.Text = "Last Success: " + args.LastOK.ToString("T") + "  [" + (DateTime.Now - args.LastOK).ToString(@"dd\.hh\:mm\:ss") + "]";
                        }
                    }
                    else if (args.Roundtriptime > 150)
                    {
                        // A round trip over 150 ms counts as slow: lighter blue and 0.9 opacity,
                        // while label3 keeps showing the last failure.
                        Opacity = 0.9;
                        this.BackColor = System.Drawing.Color.FromArgb(64, 96, 128);
                        if (args.LastFail == DateTime.MinValue) label3.Text = "";
                        else
                        {
                            label3.Text = "Last Fail: " + args.LastFail.ToString("T") + "  [" + (DateTime.Now - args.LastFail).ToString(@"dd\.hh\:mm\:ss") + "]";
                        }
                    }
                    else
                    {
                        // Normal state returns to the designer's opacity and background color, so
                        // the form recovers fully after a failure.
                        Opacity = 0.80;
                        this.BackColor = System.Drawing.Color.FromArgb(32, 48, 64);
                        if (args.LastFail == DateTime.MinValue) label3.Text = "";
                        else
                        {
                            label3.Text = "Last Fail: " + args.LastFail.ToString("T") + "  [" + (DateTime.Now - args.LastFail).ToString(@"dd\.hh\:mm\:ss") + "]";
                        }
                    }
                }));
            }
            catch (Exception)
            {
            }
        }


        private void PosixForm_MouseHover(object sender, EventArgs e)
        {
            // To Back! 
            HideTimer();
        }
        #region Timer
        /// <summary>
        /// Polls every 10 ms, up to 1000 times (about ten seconds plus sleep overhead), for a
        /// moment in the first 100 ms of a second divisible by five, so ticks land near wall-clock
        /// multiples of five seconds; if no such moment is found, no timer is created.
        /// </summary>
        public void SyncTimer()
        {
            // Mit der UI syncen
            var startTimerThread = new Thread(() =>
            {
                // The first move happens at once instead of waiting for the first tick.
                MoveMe();
                for (var rep = 0; rep < 1000; rep++)
                {
                    if ((DateTime.Now.Second % 5 == 0) && (DateTime.Now.Millisecond / 100 == 0))
                    {
                        positionTimer = new System.Timers.Timer();
                        positionTimer.Interval = 5000;
                        positionTimer.AutoReset = true;
                        positionTimer.Elapsed += positionTimer_Tick;
                        positionTimer.Enabled = true;
                        positionTimer.Start();
                        return;
                    }
                    System.Threading.Thread.Sleep(10);
                }
            });
            startTimerThread.Start();
        }

        private void MoveMe()
        {
            if (CloseMe) return;
            if (!Visible) return;
            // GetDesiredPosition receives the current size and returns the target's Left and Top.
            var target = Posix.GetDesiredPosition(Height, Width);
            MoveMe(target.Left, target.Top);
        }

        /// <summary>
        /// Skips the animation when the form is already at the target, hidden or closing.
        /// </summary>
        private void MoveMe(int left, int top)
        {
            try
            {
                if (Left == left && Top == top) return;
                if (!Visible) return;
                if (CloseMe) return;

                var t = new Thread(() =>
                {
                    // The moves are chained, so the form first glides vertically for 1000 ms and
                    // only then horizontally for 600 ms, each with ease-in/ease-out; a separate
                    // thread keeps the caller from waiting.
                    var verticalTransition = new Transitions.Transition(new Transitions.TransitionTypeEaseInEaseOut(1000));
                    verticalTransition.Add(this, "Top", top);
                    var horizontalTransition = new Transitions.Transition(new Transitions.TransitionTypeEaseInEaseOut(600));
                    horizontalTransition.Add(this, "Left", left);
                    Transitions.Transition.RunChain(verticalTransition, horizontalTransition);
                });
                t.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raised by the System.Timers.Timer every 5000 ms on a thread-pool thread, since AutoReset
        /// is on and no synchronizing object is set; the flags are checked again because the form
        /// may have closed between ticks.
        /// </summary>
        private void positionTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (CloseMe) return;
                if (!Visible) return;
                // Die Form regelmäßig auf die richtige Position bringen
                MoveMe();
            }
            catch (Exception)
            {

            }
        }
        #endregion
        #endregion
        #endregion

    }
}
