// Stand-in for Add-in Express (AddinExpress.MSO / AddinExpress.OL): the add-in module base the host starts and clicks context menu buttons on.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using AddinExpress.OL;

namespace AddinExpress.MSO
{
    /// <summary>
    /// The host sets HostApplication, then calls RaiseAddinStartupComplete(); forms managers
    /// register themselves in FormsManagers through SetComponent.
    /// </summary>
    public class ADXAddinModule : Component
    {
        private object m_hostApplication;
        private readonly List<ADXOlFormsManager> m_formsManagers = new List<ADXOlFormsManager>();

        public event EventHandler AddinStartupComplete;

        public object HostApplication
        {
            get { return m_hostApplication; }
            set { m_hostApplication = value; }
        }

        public List<ADXOlFormsManager> FormsManagers
        {
            get { return m_formsManagers; }
        }

        /// <summary>What the host calls once it has set HostApplication.</summary>
        public void RaiseAddinStartupComplete()
        {
            EventHandler handler = AddinStartupComplete;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// What the host calls when the user picks the button with this caption on the named
        /// context menu; selection is what was right-clicked. The module's context menus are its
        /// ADXRibbonContextMenu fields.
        /// </summary>
        public void RaiseContextMenuClick(string contextMenuName, string caption, object selection)
        {
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                ADXRibbonContextMenu menu = field.GetValue(this) as ADXRibbonContextMenu;
                if (menu != null && menu.ContextMenuNames.Contains(contextMenuName))
                {
                    foreach (ADXRibbonButton button in menu.Controls)
                    {
                        if (button.Caption == caption)
                        {
                            button.RaiseClick(selection);
                        }
                    }
                }
            }
        }
    }
}
