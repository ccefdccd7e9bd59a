/*
 * Borderless, maximized form kept off the taskbar; red is both its background and transparency
 * key.
 */
using System.Windows.Forms;

namespace RecordIt
{
    public partial class CrosshairForm : Form
    {
        public CrosshairForm()
        {
            InitializeComponent();
        }
    }
}
