/*
 * Gets the executing assembly's simple name and caches it in a static field, so the getter parses
 * the full name only on first access.
 */
using System;
using System.Windows.Resources;
using System.Reflection;

namespace DraraRio.PhotoStudio
{
    public class ApplicationEnvironment
    {
        private static string assemblyname = null;

        private static int major;
        private static int minor;
        private static int build;
        private static void getdata()
        {
            string s = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            // FullName has the form "Name, Version=..., Culture=..., PublicKeyToken=...", so the
            // text before the first comma is the simple name.
            assemblyname = s.Substring(0, s.IndexOf(','));
        }

        public static string AssemblyName
        {
            get
            {
                if (assemblyname == null)
                {
                    getdata();
                }
                return assemblyname;
            }
        }
    }
}
