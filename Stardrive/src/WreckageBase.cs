using Microsoft.Xna.Framework;

namespace Stardrive
{
    // Wreckage Base class
    public class WreckageBase : ShipBase
    {
        
    }
}
