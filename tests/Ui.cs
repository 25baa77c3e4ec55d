using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs test code on one UI thread with a message loop, as the program runs, so that the
    /// Windows Forms timers of the code under test tick while Pump runs.
    /// </summary>
    static class Ui
    {
        static Control invoker;
        static Thread loop;
        static readonly object startLock = new object();

        static Control Invoker
        {
            get
            {
                lock (startLock)
                {
                    if (invoker == null)
                    {
                        Control control = null;
                        ManualResetEvent ready = new ManualResetEvent(false);
                        loop = new Thread(delegate ()
                        {
                            control = new Control();
                            control.CreateControl();
                            ready.Set();
                            Application.Run();
                        });
                        loop.IsBackground = true;
                        loop.Start();
                        ready.WaitOne();
                        invoker = control;
                    }
                    return invoker;
                }
            }
        }

        public static void Run(Action action)
        {
            Exception error = null;
            IAsyncResult done = Invoker.BeginInvoke((MethodInvoker)delegate
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            });
            if (!done.AsyncWaitHandle.WaitOne(60000))
                throw new TimeoutException("the UI thread did not run the test within a minute");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Waits for the message loop to end (after Application.Exit); the next Run starts another.
        /// </summary>
        public static bool LoopEnded()
        {
            lock (startLock)
            {
                bool ended = loop.Join(5000);
                if (ended)
                    invoker = null;
                return ended;
            }
        }

        /// <summary>Lets the message loop run until the condition holds or the time is up.</summary>
        public static bool PumpUntil(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return true;
        }

        public static void Pump(int milliseconds)
        {
            PumpUntil(() => false, milliseconds);
        }

        /// <summary>A private field of the object, as the program holds it.</summary>
        public static T Field<T>(object obj, string name)
        {
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(obj);
            }
            throw new MissingFieldException(obj.GetType().Name, name);
        }

        /// <summary>Calls a private method of the object.</summary>
        public static object Call(object obj, string name, params object[] args)
        {
            return obj.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(obj, args);
        }

        /// <summary>The folder of the program (brariZa's mcTools.ExecutablePath).</summary>
        public static string ProgramPath
        {
            get { return brariZa.mcTools.ExecutablePath; }
        }
    }
}
