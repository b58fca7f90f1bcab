/*
 * Device subclass adding nothing beyond TgDevice's parameterless base constructor.
 */
using HidControl;

namespace BelteTor
{
    public class TgLedMouse: TgDevice
    {
        public TgLedMouse() : base()
        {

        }
    }
}
