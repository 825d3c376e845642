using Microsoft.Xna.Framework;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// The part of a squadron that flies one attack: a copy of the parent's combat values with
    /// numAC planes, so the attack's losses can be taken here and then passed on to the parent
    /// without disturbing the squadrons the model keeps.
    /// </summary>
    public class AirSquadronElement : AirSquadron
    {
        public AirSquadron _parentAirSquadron;
        /// <summary>Where the attacker is drawn.</summary>
        public Point _ScreenPos;

        public AirSquadronElement(AirSquadron squadron, uint numAC)
        {
            _parentAirSquadron = squadron;
            ID = squadron.ID;
            name = squadron.name;
            _side = squadron._side;
            _nationality = squadron._nationality;
            _type = squadron._type;
            _attack = squadron._attack;
            _defense = squadron._defense;
            _maxRange = squadron._maxRange;
            _strikeRange = squadron._strikeRange;
            _CombatEfficiency = squadron._CombatEfficiency;
            _Name = squadron._Name;
            _Image = squadron._Image;
            IsLandBased = squadron.IsLandBased;
            _numAttacking = numAC;
            _numPlanes = numAC;
        }

        /// <summary>Takes the losses the last TakeLosses applied off the parent as well.</summary>
        public void ApplyLosesToParent()
        {
            _parentAirSquadron._numPlanes -= System.Math.Min(_lastLosses, _parentAirSquadron._numPlanes);
            _parentAirSquadron._numAttacking -= System.Math.Min(_lastLosses, _parentAirSquadron._numAttacking);
        }
    }
}
