/*
 * Starts the editor on an STA thread, runs it until its loop returns, then ends the process.
 * Before anything else it installs an assembly resolver that looks, in order, for an already
 * loaded assembly with the same full name, a .dll or .exe beside the executable, one beside the
 * requesting assembly, and finally asks the editor itself.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using VRage;
using VRage.Game;
using VRage.Utils;
using VRageEditor.Managers.Logger;
using VRageMath;

namespace VRageEditor
{
    static class Program
    {
        private static VRageEditor m_editor;

        [STAThread]
        private static void Main(string[] args)
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            MyFinalBuildConstants.APP_VERSION = new MyVersion(1);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            MyFinalBuildConstants.APP_VERSION = new MyVersion(1);
            // m_editor is assigned only after the constructor returns, so while the editor is
            // being built the resolver cannot delegate to it.
            using (m_editor = new VRageEditor(args))
            {
                m_editor.Show();
                m_editor.Run();
            }

            // Kill ends the process at once after disposal, without a normal shutdown of any
            // threads still running.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }


        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string assemblyName = new AssemblyName(args.Name).Name;

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // The match is on full name including version, so a loaded copy with a different
                // version is passed over and the file search below, which uses the simple name
                // only, is tried instead.
                if (assembly.GetName().FullName == new AssemblyName(args.Name).FullName)
                {
                    return assembly;
                }
            }

            var tempPath = Path.Combine(ExePath, assemblyName + ".dll");
            if (File.Exists(tempPath))
                return Assembly.LoadFile(tempPath);

            tempPath = Path.Combine(ExePath, assemblyName + ".exe");
            if (File.Exists(tempPath))
                return Assembly.LoadFile(tempPath);

            if (args.RequestingAssembly != null &&
                !string.IsNullOrEmpty(args.RequestingAssembly.Location))
            {
                var directory = Path.GetDirectoryName(args.RequestingAssembly.Location);
                string dllFilePath = Path.Combine(directory, assemblyName + ".dll");
                if (File.Exists(dllFilePath))
                    return Assembly.LoadFile(dllFilePath);

                string exeFilePath = Path.Combine(directory, assemblyName + ".exe");
                if (File.Exists(exeFilePath))
                    return Assembly.LoadFile(exeFilePath);
            }

            if (m_editor != null)
            {
                Assembly assembly = m_editor.OnAssemblyResolve(sender, args);
                if (assembly != null)
                    return assembly;
            }

            // Returning null lets the runtime report the load failure to the code that requested
            // the assembly.
            return null;
        }

        /// <summary>
        /// When there is no entry assembly, the calling assembly's location is used instead to find
        /// the executable's directory.
        /// </summary>
        public static readonly Assembly MainAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
        public static readonly string ExePath = new FileInfo(MainAssembly.Location).DirectoryName;

    }
}
