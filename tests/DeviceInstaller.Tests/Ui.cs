using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Lormerio.Common;

namespace DeviceInstaller.Tests
{
    /// <summary>
    /// Runs the program's windows inside a test as Program.Main sets them up (string table, FormDiag),
    /// with a message loop pumped by hand and
    /// a settings folder of the test's own that points the program at loopback.
    /// </summary>
    static class Ui
    {
        public static void Start()
        {
            EvletixResource.ResourceManager = new ResourceManager("DeviceInstaller.Strings", typeof(Form1).Assembly);
            if (Lormerio.Windows.Forms.Mediator.GetForm("FormDiag") == null)
                Lormerio.Windows.Forms.Mediator.Add("FormDiag", new Lormerio.Platforms.FormDiag());
            if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        /// <summary>Writes the program's settings file under a new XDG_CONFIG_HOME.</summary>
        public static void Settings(string extra = "")
        {
            string home = Path.Combine(Path.GetTempPath(), "di-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "DeviceInstaller"));
            File.WriteAllText(Path.Combine(home, "DeviceInstaller", "DeviceInstaller.ini"),
                "AdapterAddress=127.0.0.1\nBroadcastAddress=127.255.255.255\nPromptNoComports=False\nPromptFirewall=False\nPromptPIB=False\n" + extra);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        }

        /// <summary>Pumps messages until the condition holds; false after the time is up.</summary>
        public static bool Until(Func<bool> condition, int seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                if (condition())
                    return true;
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>
        /// Runs the thread's message loop as Application.Run does, waiting in it for each message,
        /// until the condition holds; false after the time is up.
        /// </summary>
        public static bool Run(Func<bool> condition, int seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            var context = new ApplicationContext();
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    if (condition() || watch.Elapsed.TotalSeconds >= seconds)
                        context.ExitThread();
                };
                timer.Start();
                Application.Run(context);
            }
            return condition();
        }

        /// <summary>
        /// Once a window of the given kind is open (a modal one included), does the action with it once;
        /// disposing the returned timer stops the watch.
        /// </summary>
        public static IDisposable WhenOpen(Func<Form, bool> kind, Action<Form> action)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (kind(open))
                    {
                        timer.Stop();
                        action(open);
                        return;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Lets the main window finish loading the selected node: the details' loading circle stops
        /// and the window is no longer busy. Left running, that work would end in a later test.
        /// </summary>
        public static void Settle(Form1 form)
        {
            Until(() => false, 1);
            Until(() => !Field<MRG.Controls.UI.LoadingCircle>(form, "loadingCircle2").Active && !Field<bool>(form, "m_busy"), 40);
        }

        /// <summary>Waits for the named device in the main window's tree and selects it, as a click does.</summary>
        public static DeviceTreeNode SelectDevice(Form1 form, string name)
        {
            TreeView tree = Field<DeviceTreeView>(form, "deviceTreeView").DeviceTree;
            DeviceTreeNode node = null;
            Xunit.Assert.True(Until(() => (node = DeviceTreeView.DeviceNodes(tree.Nodes).FirstOrDefault(n => n.Device.Name == name)) != null));
            tree.SelectedNode = node;
            return node;
        }

        public static object Call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, args);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }
    }
}
