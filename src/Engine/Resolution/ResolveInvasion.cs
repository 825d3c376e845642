/*
 * Resolves one day of an amphibious invasion or a raid at a location. The constructor draws the
 * random rolls once, so the day's outcome is fixed when the step is created and can be saved. XML
 * saves store only those rolls, while binary saves also carry the computed results. OnFirstUpdate
 * runs the day in order: bombardment, then either landing troops and testing for capture or
 * counting raid days, then losses of weak defending air. A network client does not roll or compute
 * outcomes; it uses the host's results read in through ReadAttributes. The step then waits for
 * "Continue" on the battle board, or completes at once through MarkComplete, which wraps up the
 * board.
 */
using System;
using System.IO;
using System.Xml;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class ResolveInvasion : ResolveWithStateChange
    {
        protected double _raidDurationCheck;
        protected bool _bMoreCombatTomorrow;
		/// <summary>
		/// Bombardment damage computed by the host; a client reads it back and applies the same
		/// amount.
		/// </summary>
		protected uint _bombardmentDamage;
        protected double _invasionCheck;
        protected double _portReductionFromInvasion;
        private bool _bResultsToDisplay;
        private bool _bInvasionSuccessful;

        public ResolveInvasion()
            : base("ResolveInvasion")
        {
        }

        public ResolveInvasion(GameNode gameNode, Location loc, uint dayOfAction)
            : base("ResolveInvasion", gameNode, loc, dayOfAction)
        {
            // Random rolls are drawn here, once per step. The invasion roll and raid roll are
            // compared later against thresholds, and the port factor scales PortValue on capture.
            _invasionCheck = gameNode.rand.NextDouble();
            _portReductionFromInvasion = gameNode.BellCurve2Dice();
            _raidDurationCheck = gameNode.rand.NextDouble();
            // _bInvasionSuccessful set in OnFirstUpdate()
        }

        // reading from an xml file.
        public override void  SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            if (ciCompare.Compare(AttrName, "_invasionCheck") == 0)
            {
                // Double.Parse here and ToString in WriteAttributes both use the current culture.
                _invasionCheck = Double.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "_portReductionFromInvasion") == 0)
            {
                _portReductionFromInvasion = Double.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "_raidDurationCheck") == 0)
            {
                _raidDurationCheck = Double.Parse(AttrValue);
            }
            // We do not need to (and cannot) _bInvasionSuccessful here

        }

        protected override	void  WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue ( writer, "_invasionCheck", _invasionCheck.ToString());
            WriteAttributeNameValue ( writer, "_portReductionFromInvasion", _portReductionFromInvasion.ToString());
            WriteAttributeNameValue ( writer, "_raidDurationCheck", _raidDurationCheck.ToString());
            // We do not need to (and cannot) write or read _bInvasionSuccessful here
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            // Write order must exactly match the read order in ReadAttributes(BinaryReader).
            // Unlike XML, this format carries the computed flags and damage so a network client
            // can reuse the host's outcome.
            writer.Write(_invasionCheck); 
            writer.Write(_portReductionFromInvasion); 
            writer.Write(_raidDurationCheck);
            writer.Write(_bResultsToDisplay);
            writer.Write(_bMoreCombatTomorrow);
            writer.Write(_bInvasionSuccessful);
            writer.Write(_bombardmentDamage);
        }
        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            _invasionCheck= reader.ReadDouble();
            _portReductionFromInvasion = reader.ReadDouble();
            _raidDurationCheck = reader.ReadDouble();
            _bResultsToDisplay = reader.ReadBoolean();
            _bMoreCombatTomorrow = reader.ReadBoolean();
            _bInvasionSuccessful = reader.ReadBoolean();
            _bombardmentDamage = reader.ReadUInt32();
        }
        protected double RaidDurationCheck { get { return _raidDurationCheck; } }
		

        /// <summary>
        /// Unloads troops from afloat LSTs on an invade mission. Normally each LST lands at most 15
        /// troops per call. With bGetAll, or when fewer than 15 remain, it lands everything it has.
        /// Landed troops are scaled by combat efficiency and cast to UInt32. Example: 40 troops at
        /// efficiency 0.8 adds 12, leaving 25 aboard; 10 troops adds 8, leaving 0. A null list
        /// yields 0.
        /// </summary>
        protected UInt32	GetTroopsFromLSTs(SortedShipList attackers, bool bGetAll)
        {
            UInt32 totalTroops = 0;
            if (attackers != null)
            {
                foreach (Ship s in attackers)
                {
                    if (s.Type == Ship.type.LST &&
                        s.Mission == ShipGroup.MissionType.Invade &&
                        !s.IsSunk)
                    {
                        if (bGetAll || (s.TroopStrength < 15))
                        {
                            totalTroops += (UInt32)(s.TroopStrength * s.CombatEfficiency);
                            s.TroopStrength = 0;
                        }
                        else
                        {
                            totalTroops += (UInt32)(15 * s.CombatEfficiency);
                            s.TroopStrength -= 15;
                        }
                    }
                }
            }
            return totalTroops;
        }

        /// <summary>
        /// True while any afloat invading LST still has troops aboard.
        /// </summary>
        private Boolean AreTransportStillPresent(SortedShipList attackers)
        {
            if (attackers != null)
            {
                foreach (Ship s in attackers)
                {
                    if (s.Type == Ship.type.LST &&
                        s.Mission == ShipGroup.MissionType.Invade &&
                        !s.IsSunk   &&
                        (s.TroopStrength > 0))
                        return true;
                }
            }
            return false;
        }

        private Boolean AreAttackersStillPresent()
        {
            return (_location.AttackerForcesPresent() != Location.ForcesPresent.none);
        }

        /// <summary>
        /// On the host or in a local game, the answer is recomputed and stored for serialization; a
        /// client returns the stored value.
        /// </summary>
        private Boolean MoreCombat()
        {
            if (!IsNetClient) // LocalGame or NetHost
            {
                _bMoreCombatTomorrow = MoreCombatTomorrow();
            }
            return _bMoreCombatTomorrow;
        }

        /// <summary>
        /// Capture chance is InvasionProgress / (50 + 2 × PortValue), minus 0.4 at a major base,
        /// and succeeds when the roll is below it. Example: progress 60, port 5 gives 60/60 = 1.0,
        /// which is 0.6 at a major base, so a roll of 0.55 succeeds.
        /// </summary>
        protected Boolean IsInvasionForSuccessful()
        {
            if (IsNetClient)
            {
                return _bInvasionSuccessful;
            }

            double chance = _location.InvasionProgress / (50 + 2.0 * _location.PortValue);
            if (_location.IsMajorBase)
            {
                chance -= 0.4;
            }
            _bInvasionSuccessful = _invasionCheck < chance;

            return _bInvasionSuccessful;
        }

        private Boolean ResultsToDisplay 
		{ 
			get { return _bResultsToDisplay; }
			// Writes are ignored on a network client, so there the value read from the host
			// stands, including through the |= below.
			set { if (!IsNetClient ) // LocalGame or NetHost
                  {  _bResultsToDisplay = value;  }    
                }	
		}


        /// <summary>
        /// On success, the action is cut to end the next day: days 2 of max 6 gives max 3.
        /// Land-based air is cleared. Port value is scaled by the port roll, then all remaining
        /// troops are landed, adding a tenth of them. Example: port 20 at factor 0.5 becomes 10,
        /// and 45 troops add 4, giving 14. The side then changes. On failure, only the final
        /// all-troops landing turns the invasion into a raid on its first day. Both branches return
        /// true.
        /// </summary>
        protected Boolean HandleInvasionResult(Boolean bSuccess, SortedShipList attackers, Boolean bGetAll)
        {
            Boolean bComplete = false ;
            if (bSuccess)
            {
                if (_location.DaysOfAction < _location.MaxDaysOfAction )
                {   
                    _location.MaxDaysOfAction = _location.DaysOfAction+1;
                }

                _location.ClearAllLBA();

                _location.PortValue = (uint)(_location.PortValue * _portReductionFromInvasion);

                _location.PortValue += GetTroopsFromLSTs(attackers, true) / 10;
                _location.ChangeSidesAfterRound();
                _gameNode.CalcIJNControlVectors();
                _location.RaidComplete = true;
                bComplete = true;
            }
            else
            {
                if (bGetAll)
                {
                    _location.ConvertInvadingTFToRaiding();
                    _location.RaidComplete = false;
                    _location.DaysOfRaiding = 1;  
                    _location.InvasionFailedThisTurn = true;
                }
                bComplete = true;
            }
            return bComplete;
        }

        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
            // The battle board must exist and point back to this step before anything updates or
            // displays on it.
            _location.EnsureBattleBoard(_gameNode.theApp);
            _location._battleBoard.InvokingStep = this;
            SetOddsMessage();

            Boolean bComplete = true;

            SortedShipList attackers = _location.AttackingShipsPresent();
            Boolean bInvaderStillThere = false;
            Location.ForcesPresent defender = _location.DefenderForcesPresent();
            if (defender == Location.ForcesPresent.CBA ||
                defender == Location.ForcesPresent.Surface)
            {
                // A defender that chose to close ends the step here by setting IsComplete
                // directly, so MarkComplete's board wrap-up is not run.
                if (_location.DefenderActionDecision == Location.ActionDecision.close)
                {
                    IsComplete = true;
                    return; // Exit OnFirstUpdate() here if we don't need to hassle over combat bombardment
                }
            }

            if (_location.InvadingTFPresent())
            {
                if (AreTransportStillPresent(attackers))
                {
                    bInvaderStillThere = true;
                }
                else if (_location.NewSide == _location.side) // last turn was a successful invasion
                {
                    // The invasion force has no troops left to land, so it carries on as a raid.
                    _location.ConvertInvadingTFToRaiding();
                    _location.RaidComplete = false;
                    bInvaderStillThere = false;
                    _location.InvasionFailedThisTurn = true;
                }
            }

            if (AreAttackersStillPresent())
            {
                ResultsToDisplay = true;
                if (!IsNetClient) // LocalGame or NetHost
                {
                    _bInvasionSuccessful = false;
                    _bombardmentDamage = 0;
                    // Bombardment happens only while the raid is unfinished and the attackers are
                    // at distance 0. The client's overload applies the host's stored damage
                    // instead of rolling new damage.
                    if (!_location.RaidComplete && (_location.CurrentDistanceOfAttackers == 0) )
                    {
                        _bombardmentDamage = _location.TakeBombardment();
						ResultsToDisplay = true;
                    }
                }
                else // network game and we are a client
                {
					_location.TakeBombardment(_bombardmentDamage);
                }

                if (bInvaderStillThere)
                {
                    if (_location.InvadingTFPresent() && (_location.CurrentDistanceOfAttackers == 0))
                    {
                        // From the fifth day of action onward, every LST lands all its remaining
                        // troops in one go.
                        Boolean bGetAll = (_location.DaysOfAction > 4);
                        _location.InvasionProgress += GetTroopsFromLSTs(attackers, bGetAll);
                        _bInvasionSuccessful = IsInvasionForSuccessful();
                        ResultsToDisplay |= HandleInvasionResult(_bInvasionSuccessful, attackers, bGetAll);
                    }
                }
                else // Raid
                {
                    _location.DaysOfRaiding += 1;
                    if (_location.FreezeForces)
                    {
                        if (_location.DaysOfRaiding == 2)
                        {
                            _location.RaidComplete = true;
                            ResultsToDisplay = true;
                        }
                    }
                    else if (RaidDurationCheck < 0.3 + (0.2 * _location.DaysOfRaiding))
                    {
                        _location.RaidComplete = true;
                        ResultsToDisplay = true;
                    }
                }

                if (defender == Location.ForcesPresent.LBAOnly || 
                    defender == Location.ForcesPresent.none)                    
                {
                    // Against a defender with only land-based air or no forces, fewer than 30
                    // airplanes are wiped out.
                    if (_location.Airplanes < 30)
                    {
                        _location.Airplanes = 0;
                    }
                }
                // MoreCombat() is only evaluated when there are results to show. If there is no
                // more combat tomorrow, the step stays open until the player presses Continue;
                // otherwise it completes now.
                if (ResultsToDisplay && !MoreCombat())
                {
                    bComplete = false;
                    _location._battleBoard.SetGoButtonDisplay("Continue", true);
                    if (_bInvasionSuccessful)
                    {
                        // After a capture, ships in the port are added to the arrivals.
                        _location.AddShipsInPortToArrivals();
                    }
                    if ((_bombardmentDamage > 0) && (_location._battleBoard != null))
                    {
                        _location._battleBoard.DisplayBombardmentDamage();
                    }
                }
                else 
                {
                    bComplete = true;
                }
            }
            if (bComplete)
            {
                MarkComplete();
            }
        }
        public override void ChangeState()
        {
            base.ChangeState();
            // Refreshes the location info box after the state changes and keeps the Continue
            // button shown.
            _location._battleBoard.UpdateLocationInfoBox();
            _location._battleBoard.SetGoButtonDisplay("Continue", true);
        }

        public override	void	MarkComplete()
        {
            // The guard makes repeated calls harmless, so the battle board is wrapped up and its
            // Go button hidden only once.
            if (!IsComplete)
            {
                // Clean up battle board
                if (_location._battleBoard != null)
                {
                    _location._battleBoard.WrapUp();
                    _location._battleBoard.SetGoButtonDisplay("", false) ;
                }
                base.MarkComplete();
            }
        }
    }
}
