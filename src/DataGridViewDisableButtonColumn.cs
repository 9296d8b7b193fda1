using System.Windows.Forms;

namespace BravoNix
{
    /// <summary>
    /// A grid button column whose cells are DataGridViewDisableButtonCell.
    /// </summary>
    public class DataGridViewDisableButtonColumn : DataGridViewButtonColumn
    {
        public DataGridViewDisableButtonColumn()
        {
            CellTemplate = new DataGridViewDisableButtonCell();
        }
    }
}
