using System.Windows.Forms;

namespace RecordIt
{
    public partial class SelectionForm : Form
    {
        /// <summary>
        /// The layer the selection rectangle is drawn on. Like the crosshair layer, its red
        /// background matches TransparencyKey, so the maximized borderless form is see-through.
        /// </summary>
        public SelectionForm()
        {
            InitializeComponent();
        }
    }
}
