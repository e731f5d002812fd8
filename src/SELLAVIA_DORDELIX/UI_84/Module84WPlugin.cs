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
                ModuleSettingsForm frm = new ModuleSettingsForm(io, ifOffline);
                if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                }
                frm.Dispose();

            }
            catch (Exception e)
            {
                EventCenter.Raise(io.module.ID + "Load Form Failed", e.Message);
            }
        }
    }
}
