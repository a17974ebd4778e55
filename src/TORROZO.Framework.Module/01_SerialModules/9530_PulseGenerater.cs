/*
 * Declares an internal class with no members, so it holds no state and has no behavior.
 */
using System.IO.Ports;

namespace TORROZO.Framework.Module._01_SerialModules
{
    class _9530_PulseGenerater
    {

    }
}
