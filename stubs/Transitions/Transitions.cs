// Stand-in for the Transitions animation library, which no package registry reachable here serves.
// It holds only the members that PosixForm calls and moves int properties for real.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Transitions
{
    public class TransitionTypeEaseInEaseOut
    {
        public TransitionTypeEaseInEaseOut(int milliseconds)
        {
            Milliseconds = milliseconds;
        }

        public int Milliseconds { get; }

        // Eased share of the way (0..1) after the share t (0..1) of the time.
        public double Ease(double t) => (1 - Math.Cos(Math.PI * t)) / 2;
    }

    public class Transition
    {
        private const int StepMsec = 15;
        private readonly TransitionTypeEaseInEaseOut _type;
        private readonly List<Tuple<object, PropertyInfo, int>> _moves = new List<Tuple<object, PropertyInfo, int>>();

        public Transition(TransitionTypeEaseInEaseOut type)
        {
            _type = type;
        }

        public void Add(object target, string propertyName, int destination)
        {
            _moves.Add(Tuple.Create(target, target.GetType().GetProperty(propertyName), destination));
        }

        /// <summary>
        /// Plays the transitions one after the other on the calling thread; ends quietly once a
        /// target is disposed.
        /// </summary>
        public static void RunChain(params Transition[] transitions)
        {
            try
            {
                foreach (var transition in transitions) transition.Run();
            }
            catch (InvalidOperationException) { }
            catch (TargetInvocationException) { }
        }

        private void Run()
        {
            var starts = _moves.ConvertAll(m => (int)OnUiThread(m.Item1, () => m.Item2.GetValue(m.Item1)));
            var steps = Math.Max(1, _type.Milliseconds / StepMsec);
            for (var step = 1; step <= steps; step++)
            {
                var share = _type.Ease((double)step / steps);
                for (var i = 0; i < _moves.Count; i++)
                {
                    var m = _moves[i];
                    var value = (int)Math.Round(starts[i] + (m.Item3 - starts[i]) * share);
                    OnUiThread(m.Item1, () => { m.Item2.SetValue(m.Item1, value); return null; });
                }
                Thread.Sleep(StepMsec);
            }
        }

        private static object OnUiThread(object target, Func<object> action)
        {
            var control = target as Control;
            if (control != null && control.IsDisposed) throw new ObjectDisposedException(control.Name);
            return control != null && control.InvokeRequired ? control.Invoke(action) : action();
        }
    }
}
