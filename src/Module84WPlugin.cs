/*
 * Opens a modal settings form for the given module, passing the offline flag, and reports any
 * exception as an event instead of rethrowing it.
 */
using System;
using Automation;


namespace LANNOTRA
{
    public class Module84WPlugin:IPlugin
    {
        public void Execute(CIO io, bool ifOffline)
        {
            try
            {
                using (ModuleSettingsForm frm = new ModuleSettingsForm(io, ifOffline))
                if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                }

            }
            catch (Exception e)
            {
                // The event name is the module ID with the suffix appended directly, with no
                // separator.
                EventCenter.Raise(io.module.ID + "Load Form Failed", e.Message);
            }
        }
    }
}
