/*
 * Element of type "airgroup" that carries one AircraftGrid reference.
 */
using WPPXNA.Engine;

namespace WPPXNA.Elements 
{
    public class AirGroup : Element
    {
        public AircraftGrid _airGrid;

        public AirGroup() : base("airgroup")
        {
        }
    }
}
