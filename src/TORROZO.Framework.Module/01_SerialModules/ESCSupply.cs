/*
 * Declares an internal class with no members; it stores no state and sends nothing to a port.
 */
using System.IO.Ports;
using log4net;

namespace TORROZO.Framework.Module._01_SerialModules
{
    class ESCSupply
    {
    }
}
