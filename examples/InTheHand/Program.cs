/*
 * Example of InTheHand.dll: calls its public entry points in turn, on the stand-in phone of
 * stubs/device, and prints what comes back. Run: mono examples/InTheHand/bin/Debug/net48/InTheHandExample.exe
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using InTheHand;
using InTheHand.Configuration;
using InTheHand.Diagnostics;
using InTheHand.Media;
using InTheHand.Reflection;
using InTheHand.Runtime.InteropServices;
using VarEnum = InTheHand.Runtime.InteropServices.VarEnum;

namespace InTheHand.Examples
{
    /// <summary>
    /// The Pocket Outlook application object, called late-bound by v-table offset.
    /// </summary>
    class OutlookApplication : ComObject
    {
        public OutlookApplication()
            : base(new Guid("05058F23-20BE-11d2-8F18-0000F87A4335"))
        {
        }

        public void Logon()
        {
            Invoke(28, IntPtr.Zero);
        }

        public void Logoff()
        {
            Invoke(32);
        }

        // GetDefaultFolder(folder, out IFolder)
        public OutlookFolder GetDefaultFolder(int folder)
        {
            GCHandle handle = GCHandleHelper.Alloc(IntPtr.Zero);
            try
            {
                Invoke(40, folder, handle);
                return (OutlookFolder)Marshal2.GetTypedObjectForIUnknown((IntPtr)handle.Target, typeof(OutlookFolder));
            }
            finally
            {
                handle.Free();
            }
        }
    }

    /// <summary>
    /// A Pocket Outlook folder: its default item type is a property read through PropertyGet.
    /// </summary>
    class OutlookFolder : ComObject
    {
        public int DefaultItemType
        {
            get { return (int)PropertyGet(32, VarEnum.VT_I4); }
        }
    }

    static class Program
    {
        static void Main()
        {
            Run("late-bound COM call", LateBoundCom);
            Run("BSTR and VARIANT marshalling", Marshalling);
            Run("OLE date and currency", OleConversions);
            Run("new GUID", delegate { Console.WriteLine("  Guid2.NewGuid() = " + Guid2.NewGuid()); });
            Run("entry assembly and app settings", EntryAssembly);
            Run("system sounds", Sounds);
            Run("start and end a process", StartAndEndProcess);
        }

        static void Run(string job, Action action)
        {
            Console.WriteLine(job + ":");
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("  failed: " + e.GetType().Name + ": " + e.Message);
            }
        }

        static void LateBoundCom()
        {
            using (OutlookApplication app = new OutlookApplication())
            {
                app.Logon();
                using (OutlookFolder tasks = app.GetDefaultFolder(13))
                {
                    Console.WriteLine("  Tasks folder (13): default item type = " + tasks.DefaultItemType);
                }
                app.Logoff();
            }
        }

        static void Marshalling()
        {
            IntPtr bstr = Marshal2.StringToBSTR("Telvonex");
            Console.WriteLine("  BSTR round trip: \"" + Marshal2.PtrToStringBSTR(bstr) + "\"");
            Marshal2.FreeBSTR(bstr);

            IntPtr variant = Marshal2.AllocHGlobal(16);
            try
            {
                object[] values = { 42, "text", 2.5, true, new DateTime(2026, 12, 18, 12, 0, 0), 12.3456m, new byte[] { 1, 2, 3 } };
                foreach (object value in values)
                {
                    Marshal2.GetNativeVariantForObject(value, variant);
                    object back = Marshal2.GetObjectForNativeVariant(variant);
                    Console.WriteLine("  VARIANT " + (VarEnum)Marshal.ReadInt16(variant) + ": " + Show(value) + " -> " + Show(back));
                }
            }
            finally
            {
                Marshal2.FreeHGlobal(variant);
            }
        }

        static string Show(object value)
        {
            byte[] bytes = value as byte[];
            return bytes == null ? value.ToString() : BitConverter.ToString(bytes);
        }

        static void OleConversions()
        {
            DateTime noon = new DateTime(2026, 12, 18, 12, 0, 0);
            Console.WriteLine("  DateTime2.ToOADate(" + noon.ToString("s") + ") = " + DateTime2.ToOADate(noon));
            Console.WriteLine("  DateTime2.FromOADate(2.5) = " + DateTime2.FromOADate(2.5).ToString("s"));
            Console.WriteLine("  Decimal2.ToOACurrency(12.3456) = " + Decimal2.ToOACurrency(12.3456m));
            Console.WriteLine("  Decimal2.FromOACurrency(123456) = " + Decimal2.FromOACurrency(123456));
        }

        static void EntryAssembly()
        {
            Assembly entry = Assembly2.GetEntryAssembly();
            Console.WriteLine("  entry assembly: " + (entry == null ? "(none)" : entry.GetName().Name));
            Console.WriteLine("  AppSettings[\"greeting\"] = " + ConfigurationManager.AppSettings["greeting"]);
        }

        static void Sounds()
        {
            SystemSounds.Beep.Play();
            SystemSounds.Asterisk.Play();
            SystemSounds.Exclamation.Play();
            SystemSounds.Question.Play();
            SystemSounds.Hand.Play();
            Console.WriteLine("  played Beep, Asterisk, Exclamation, Question and Hand");
        }

        static void StartAndEndProcess()
        {
            Process process = Process.Start(@"\Windows\calc.exe", "");
            if (process == null)
            {
                Console.WriteLine("  started \\Windows\\calc.exe; the shell gave no process handle to end it by");
                return;
            }
            Console.WriteLine("  started \\Windows\\calc.exe");
            process.Kill();
            process.Close();
            Console.WriteLine("  ended it");
        }
    }
}
