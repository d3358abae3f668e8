// Stand-in for the dental host program OpenDental.exe (not rebuilt here). Its start does the
// host's part for a plug-in and no more:
//   OpenDental.exe <plugin.dll> <patNum>                      the plug-in's toolbar button
//   OpenDental.exe <plugin.dll> <patNum> --hook <hookName>    HookMethod raised by the images module
//   OpenDental.exe <plugin.dll> <patNum> --addcode <hookName> HookAddCode raised by the images module
// It reads the store (OpenDentalStore.xml in the images folder, see ImageStore), loads the
// plug-in, sets its Host, calls it, prints a hook's answer and writes the store back; an exception
// out of the plug-in goes to its HookException.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OpenDentBusiness;

namespace OpenDental
{
    static class Host
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 2 && !(args.Length == 4 && (args[2] == "--hook" || args[2] == "--addcode")))
            {
                Console.Error.WriteLine("usage: OpenDental.exe <plugin.dll> <patNum> [--hook|--addcode <hookName>]");
                return 2;
            }
            Store.Load();
            Cache.Refresh(InvalidType.Defs);
            Type pluginType = Assembly.LoadFrom(args[0]).GetTypes().First(t => t.IsSubclassOf(typeof(PluginBase)) && !t.IsAbstract);
            PluginBase plugin = (PluginBase)Activator.CreateInstance(pluginType);
            plugin.Host = new FormOpenDental();
            long patNum = long.Parse(args[1]);
            try
            {
                if (args.Length == 2)
                {
                    plugin.LaunchToolbarButton(patNum);
                }
                else if (args[2] == "--hook")
                {
                    Console.WriteLine("HookMethod " + args[3] + ": " + plugin.HookMethod(new ContrImages(), args[3], Patients.GetPat(patNum)));
                }
                else
                {
                    Console.WriteLine("HookAddCode " + args[3] + ": " + plugin.HookAddCode(new ContrImages(), args[3], Patients.GetPat(patNum)));
                }
            }
            catch (Exception e)
            {
                // An exception out of the plug-in goes to its HookException, then the host says it.
                plugin.HookException(e);
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            finally
            {
                Store.Save();
            }
            return 0;
        }
    }

    /// <summary>The host's main window (the plug-in's Host); it is not shown here.</summary>
    public class FormOpenDental : Form
    {
        /// <summary>The host has no module on screen here: it says that the module was refreshed.</summary>
        public static void S_RefreshCurrentModule(bool hasForceRefresh, bool isApptRefreshDataPat, bool isClinicRefresh)
        {
            Console.WriteLine("Current module refreshed");
        }
    }

    /// <summary>The images module of older host versions, sender of the import hook.</summary>
    public class ContrImages : UserControl
    {
    }

    /// <summary>The images module of newer host versions.</summary>
    public class ControlImages : UserControl
    {
    }

    /// <summary>The floating image window of newer host versions.</summary>
    public class FormImageFloat : Form
    {
    }
}
