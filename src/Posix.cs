using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Pling
{
    public static class Posix
    {
        public static Screen MyScreen => Screen.PrimaryScreen;

        /// <summary>
        /// The place of this instance among the running instances, oldest first: eight to a column
        /// from the bottom-right of the working area upward, further columns to the left.
        /// </summary>
        public static Rectangle GetDesiredPosition(int height, int width)
        {
            var index = Instances().OrderBy(StartTime).ThenBy(x => x.Id)
                .Select(x => x.Id).ToList().IndexOf(Process.GetCurrentProcess().Id);
            var area = MyScreen.WorkingArea;
            return new Rectangle(area.Right - width * (index / 8 + 1), area.Bottom - height * (index % 8 + 1), width, height);
        }

        /// <summary>
        /// When the process started; MinValue for one that has exited meanwhile and can't tell.
        /// </summary>
        public static DateTime StartTime(Process process)
        {
            try
            {
                return process.StartTime;
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// The running instances of this program, this one included. Under Mono another instance
        /// bears the runtime's name (mono-sgen), so it is known by the program file it has loaded.
        /// </summary>
        public static List<Process> Instances()
        {
            var me = Process.GetCurrentProcess();
            var program = me.ProcessName + ".exe";
            var runtime = Path.GetFileNameWithoutExtension(me.MainModule.FileName);
            return Process.GetProcessesByName(runtime)
                .Where(p => p.Id != me.Id && p.Modules.Cast<ProcessModule>().Any(m => m.ModuleName == program))
                .Concat(new[] { me }).ToList();
        }
    }
}
