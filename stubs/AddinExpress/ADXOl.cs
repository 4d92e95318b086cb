// Stand-in for Add-in Express (AddinExpress.MSO / AddinExpress.OL): the Outlook form base and the forms manager that lists the add-in's forms.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using AddinExpress.MSO;

namespace AddinExpress.OL
{
    /// <summary>A form Add-in Express would embed in Outlook's window; here a plain Form.</summary>
    public class ADXOlForm : Form
    {
    }

    /// <summary>The forms an add-in registers (Items); the host creates and shows them.</summary>
    public class ADXOlFormsManager : Component
    {
        private readonly List<ADXOlFormsCollectionItem> m_items = new List<ADXOlFormsCollectionItem>();

        public ADXOlFormsManager()
        {
        }

        public ADXOlFormsManager(IContainer container)
        {
            container.Add(this);
        }

        public List<ADXOlFormsCollectionItem> Items
        {
            get { return m_items; }
        }

        /// <summary>Attaches the manager to the module: it joins module.FormsManagers (once).</summary>
        public void SetComponent(ADXAddinModule module)
        {
            if (!module.FormsManagers.Contains(this))
            {
                module.FormsManagers.Add(this);
            }
        }
    }

    public class ADXOlFormsCollectionItem
    {
        private string m_formClassName;

        /// <summary>Full name of the form's class (an ADXOlForm), e.g. "Namespace.VOSMainForm".</summary>
        public string FormClassName
        {
            get { return m_formClassName; }
            set { m_formClassName = value; }
        }
    }
}
