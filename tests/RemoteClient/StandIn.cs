/*
 * Starts RemoteServer.exe on a loopback port and waits for its first line of output before
 * building a connection profile for it. Tests then call Connect for a shown RemoteClientControl,
 * or Client for a bare RemoteClient. Either way the test thread stays in Until, which pumps
 * WinForms messages while it polls. Field and Invoke reach the control's private members by
 * reflection and need Control to be set. Dispose disconnects, kills the server and keeps pumping
 * for a moment before it disposes the form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VRage.Tests.RemoteClient
{
    using VRage.RemoteClient.Core;

    /// <summary>
    /// Starts the server stand-in on a free 127.0.0.1 port and can show a RemoteClientControl in a
    /// form; waits pump the message loop, so the control's Invoke calls get through.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Given to the server on its command line and used as the profile's SecurityKey and as
        /// Client's default key, so client and server hold the same key unless a test passes
        /// another one.
        /// </summary>
        public const string Key = "c3RhbmQtaW4ga2V5";
        readonly Process m_server;
        Form m_form;
        public readonly RemoteClientConfiguration.ConnectionProfile Profile;
        public RemoteClientControl Control;

        public StandIn()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again so that the
            // server process can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemoteServer.exe");
            // Under Mono the launcher is started with the quoted exe path before the port and key,
            // giving arguments like "\"…RemoteServer.exe\" 50123 <key>"; elsewhere the exe runs
            // directly with "50123 <key>".
            bool mono = Type.GetType("Mono.Runtime") != null;
            m_server = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, string.Format("{0}{1} {2}", mono ? "\"" + exe + "\" " : "", port, Key))
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Any line on standard output counts as ready. The handler is attached before
            // BeginOutputReadLine so no early line is missed, and if nothing arrives within 10 s
            // the constructor fails the test.
            var listening = new ManualResetEventSlim();
            m_server.OutputDataReceived += (s, e) => listening.Set();
            m_server.BeginOutputReadLine();
            Assert.True(listening.Wait(10000));
            // Url carries no port; the Uri property appends it.
            Profile = new RemoteClientConfiguration.ConnectionProfile { Name = "Stand-in", Url = "http://127.0.0.1", Port = port, SecurityKey = Key };
        }

        public Uri Uri { get { return new Uri(Profile.Url + ":" + Profile.Port); } }

        /// <summary>
        /// Shows a control with fast timers and connects it with the profile.
        /// </summary>
        public RemoteClientControl Connect(RemoteClientConfiguration.ConnectionProfile profile)
        {
            // The form is shown before Connect, so the control has a window handle when its Invoke
            // calls run.
            m_form = new Form { ClientSize = new Size(800, 610) };
            Control = new RemoteClientControl { Dock = DockStyle.Fill };
            m_form.Controls.Add(Control);
            m_form.Show();
            // Field reads from Control, so it works only after Control is assigned above; the 100
            // ms intervals make data updates and keep-alives come fast enough for the test waits.
            Field<System.Windows.Forms.Timer>("timerDataUpdate").Interval = 100;
            Field<System.Windows.Forms.Timer>("timerAlive").Interval = 100;
            Control.Connect(profile);
            // Waits up to Until's 20 s for IsConnected, pumping messages meanwhile.
            Until(() => Control.IsConnected);
            return Control;
        }

        /// <summary>
        /// A RemoteClient once its connect ping has been answered, connected or not.
        /// </summary>
        public RemoteClient Client(string key = Key)
        {
            var client = new RemoteClient();
            bool answered = false;
            // Both outcomes set the flag, so a wrong key still returns a client, just not a
            // connected one.
            client.Connected += (s, e) => answered = true;
            client.ConnectFailed += (s, e) => answered = true;
            client.Connect(Uri, key);
            Until(() => answered);
            return client;
        }

        public T Field<T>(string name)
        {
            // Looks up a non-public instance field of RemoteClientControl by name and reads it
            // from Control; a misspelt name makes GetField return null and the call throw.
            return (T)typeof(RemoteClientControl).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Control);
        }

        public void Invoke(string method, params object[] args)
        {
            typeof(RemoteClientControl).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Control, args);
        }

        public static void Until(Func<bool> condition)
        {
            // The condition is checked before any pumping, so one that is already true returns at
            // once; otherwise each pass pumps messages and sleeps 10 ms until the 20 s deadline
            // fails the assertion.
            var end = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "Timed out.");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Call<T>(Action<Action<T>> call) where T : class
        {
            // null is the "not yet answered" marker, which is why T must be a class; a callback
            // that delivers null therefore runs into Until's time-out.
            T result = null;
            call(r => result = r);
            Until(() => result != null);
            return result;
        }

        /// <summary>
        /// Requests still on their way when the server goes fail at once and are let through
        /// before the form goes.
        /// </summary>
        public void Dispose()
        {
            // Disconnect is called only when the control got as far as connecting.
            if (Control != null && Control.IsConnected)
                Control.Disconnect();
            m_server.Kill();
            m_server.Dispose();
            if (m_form == null)
                return;
            // Pumps for 500 ms after the kill so the requests that fail with it can run their
            // callbacks while the form and control still exist.
            var end = DateTime.UtcNow.AddMilliseconds(500);
            Until(() => DateTime.UtcNow > end);
            m_form.Dispose();
        }
    }
}
