// Stand-in for Add-in Express (AddinExpress.MSO): a context menu component of Outlook's ribbon and its button.
using System.Collections.Generic;
using System.ComponentModel;

namespace AddinExpress.MSO
{
    /// <summary>What a button's click hands the add-in: Context is what the user right-clicked.</summary>
    public interface IRibbonControl
    {
        object Context { get; }
    }

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    /// <summary>
    /// Buttons (Controls) shown on the named context menus (ContextMenuNames, e.g.
    /// "Outlook.Explorer.ContextMenuMailItem"). The host finds it among the module's fields, see
    /// ADXAddinModule.RaiseContextMenuClick.
    /// </summary>
    public class ADXRibbonContextMenu : Component
    {
        private readonly List<ADXRibbonButton> m_controls = new List<ADXRibbonButton>();
        private readonly List<string> m_contextMenuNames = new List<string>();

        public ADXRibbonContextMenu(IContainer container)
        {
            container.Add(this);
        }

        public List<ADXRibbonButton> Controls
        {
            get { return m_controls; }
        }

        public List<string> ContextMenuNames
        {
            get { return m_contextMenuNames; }
        }
    }

    public class ADXRibbonButton : Component
    {
        private string m_caption;

        public event ADXRibbonOnAction_EventHandler OnClick;

        public ADXRibbonButton(IContainer container)
        {
            container.Add(this);
        }

        public string Caption
        {
            get { return m_caption; }
            set { m_caption = value; }
        }

        internal void RaiseClick(object context)
        {
            ADXRibbonOnAction_EventHandler handler = OnClick;
            if (handler != null)
            {
                handler(this, new RibbonControl(context), false);
            }
        }

        private class RibbonControl : IRibbonControl
        {
            private readonly object m_context;

            public RibbonControl(object context)
            {
                m_context = context;
            }

            public object Context
            {
                get { return m_context; }
            }
        }
    }
}
