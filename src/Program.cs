using System;
using System.Windows.Forms;

namespace Pling
{
    public static class Program
    {
        /// <summary>
        /// One widget per process, watching the address given as the first argument. A blank or
        /// missing address makes the form close itself in its constructor; then nothing is shown.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var form = new PosixForm(args.Length > 0 ? args[0] : "");
            if (!form.IsDisposed) Application.Run(form);
        }
    }
}
