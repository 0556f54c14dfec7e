/*
 * Windows Forms window whose constructor only builds its designer-defined components.
 */
using System.Windows.Forms;

namespace SystemTrayApp
{
    public partial class printerSettings : Form
    {
        public printerSettings()
        {
            InitializeComponent();
        }
    }
}
