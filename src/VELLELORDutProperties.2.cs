/*
 * Adds a nested delegate type that takes no arguments and returns nothing, for change handlers.
 */
using System.Windows.Forms;

namespace BravoNix
{
    public partial class VELLELORDutProperties
    {
        public delegate void DutPropertyChangeEventHandler();
    }
}
