/*
 * Sets up one day of action at a location: it brings arriving task forces in, decides which
 * resolution steps follow, and sets the withdraw or hold options each side gets. On a standalone
 * game or network host, Update pushes a WrapDay step and classifies attacker and defender forces.
 * It then picks a Handle routine by defender type, attacker type and projected distance from the
 * base; those routines push invasion, ASP battle and surface action steps onto the game node. A
 * network client instead rebuilds the task-force lists and distances that the host wrote through
 * the binary attributes, and skips the decision logic. Update does its work on its first call and
 * marks the step complete on the next.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;
using ForcesPresent = WPPXNA.Elements.Location.ForcesPresent;
using ActionOptions = WPPXNA.Elements.Location.ActionOptions;
using ActionDecision = WPPXNA.Elements.Location.ActionDecision;
using System.Xml;

namespace WPPXNA.Engine.Resolution
{
    public class PrepDay : ResolutionStep
    {
        //SEMI-PERSISTENT dynamic members used between states
        //  (must be set back when done)
        //  e.g., not saved for game save between times
        ForcesPresent _attackingForceType;
        /// <summary>
        /// Force classes are computed on the host in Update and read by the Handle routines and
        /// QueueBombAndInvasion. Neither attribute writer stores them.
        /// </summary>
        ForcesPresent _defendingForceType;

        //PERSISTENT member values
        //  (internal states that persist)
        protected ushort    _maxDaysOfAction;
        /// <summary>
        /// Distances recorded on the host after the day's decisions and copied back onto the
        /// location on a client. The binary form stores them as ushort, so only values up to 65535
        /// round-trip.
        /// </summary>
        protected uint      initDistanceOfAttackers;
        protected uint      initDistanceOfDefenders;
        /// <summary>
        /// Task-force numbers present. The host fills them through ListTFsPresent; a client reads
        /// them from the binary stream. A null list and an empty list are both written as count 0.
        /// </summary>
        protected List<uint> _alliedTFsPresent;
        protected List<uint> _japaneseTFsPresent;
        /// <summary>
        /// Set when the host added in-port ships to the arrivals for an ASP battle, so the client's
        /// Update repeats AddShipsInPortToArrivals.
        /// </summary>
        protected bool      _addShipsInPort;
        /// <summary>
        /// Cleared at the start of each Update and set by the branches that decide the day. On the
        /// host it causes a new NetSeqID to be taken.
        /// </summary>
        protected bool      _bNetUpdateNeeded;
        
        public PrepDay() : base("PrepDay")
        {
        }


        public PrepDay(GameNode gameNode, Location loc, uint dayOfAction)
            : base("PrepDay", gameNode, loc, dayOfAction)
        {
        }       


        /// <summary>
        /// After the base has seen every attribute, the two distance names are matched
        /// case-insensitively. uint.Parse throws on text that is non-numeric, negative or out of
        /// range.
        /// </summary>
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);

            if (ciCompare.Compare(AttrName, "initDistanceOfAttackers")==0)
            {
                initDistanceOfAttackers = uint.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "initDistanceOfDefenders")==0)
            {
                initDistanceOfDefenders = uint.Parse(AttrValue);
            }
        }


        /// <summary>
        /// XML carries only the two distances from this class. Max days, the ships-in-port flag and
        /// the TF lists exist only in the binary form.
        /// </summary>
        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);

            WriteAttributeNameValue(writer, "initDistanceOfAttackers", initDistanceOfAttackers.ToString());
            WriteAttributeNameValue(writer, "initDistanceOfDefenders", initDistanceOfDefenders.ToString());
        }

        /// <summary>
        /// Binary layout after the base fields: attacker distance (ushort), defender distance
        /// (ushort), max days (ushort), ships-in-port (bool), allied count (ushort) followed by
        /// that many uint32, then Japanese count (ushort) followed by its uint32s. ReadAttributes
        /// reads back in exactly this order.
        /// </summary>
        protected override void WriteAttributes(System.IO.BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write((ushort)(initDistanceOfAttackers));
            writer.Write((ushort)(initDistanceOfDefenders));
            writer.Write(_maxDaysOfAction);

            writer.Write(_addShipsInPort);

            if (_alliedTFsPresent != null)
            {
                writer.Write((ushort)(_alliedTFsPresent.Count));

                foreach (uint TFNum in _alliedTFsPresent)
                {
                    writer.Write(TFNum);
                }
            }
            else writer.Write((ushort)(0));

            if (_japaneseTFsPresent != null)
            {
                writer.Write((ushort)(_japaneseTFsPresent.Count));

                foreach (uint TFNum in _japaneseTFsPresent)
                {
                    writer.Write(TFNum);
                }
            }
            else writer.Write((ushort)(0));
        }


        /// <summary>
        /// Mirrors the binary writer field for field. A count of 0 leaves the corresponding list
        /// field as it was, and no list is created.
        /// </summary>
        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            uint TFNum;
            ushort len;

            initDistanceOfAttackers = reader.ReadUInt16();
            initDistanceOfDefenders = reader.ReadUInt16();
            _maxDaysOfAction = reader.ReadUInt16();
            _addShipsInPort = reader.ReadBoolean();

            len = reader.ReadUInt16();
            if (len>0)
            {
                _alliedTFsPresent = new List<uint>(len);
                for (int iter=0; iter<len; iter++)
                {
                    TFNum = reader.ReadUInt32();
                    _alliedTFsPresent.Add(TFNum);
                }
            }

            len = reader.ReadUInt16();
            if (len > 0)
            {
                _japaneseTFsPresent = new List<uint>(len);
                for (int iter = 0; iter < len; iter++)
                {
                    TFNum = reader.ReadUInt32();
                    _japaneseTFsPresent.Add(TFNum);
                }
            }
        }


        /// <summary>
        /// Always pushes an invasion step. When carriers attack a base that is neither captured nor
        /// already raided, and only land-based air or nothing defends, in-port ships are added to
        /// arrivals and an ASP battle is pushed as well.
        /// </summary>
        void QueueBombAndInvasion()
        {
            ResolveInvasion invasion = new ResolveInvasion(_gameNode, _location, _dayOfAction);
            _gameNode.PushResolutionStep(invasion);

            // Check and see if we need to resolve ASP battle after the bombing & Invasions
            // penultimate else covers RaidOnly/InvadeOnly cases
            if (_attackingForceType == ForcesPresent.CBA && !(_location.Captured) && !(_location.RaidComplete))
            {
                if ((_defendingForceType == ForcesPresent.LBAOnly) || (_defendingForceType == ForcesPresent.none))
                {
                    _location.AddShipsInPortToArrivals();
                    _addShipsInPort = true;
                    ResolveASPBattle ASPStep = new ResolveASPBattle(_gameNode, _location, _dayOfAction);
                    _gameNode.PushResolutionStep(ASPStep);
                }
            }
        }


        /// <summary>
        /// Pushes an ASP battle only if _location.LBAStrike reports a strike for this day.
        /// </summary>
        void QueueLBAStrike()
        {
            // If we can strike, resolve the strike
            // note that PrepASPBattle does not call this rtn
            if (_location.LBAStrike(_dayOfAction))
            {
                ResolveASPBattle ASPStep = new ResolveASPBattle(_gameNode, _location, _dayOfAction);
                _gameNode.PushResolutionStep(ASPStep);
            }
        }

        void QueueCarrierBattle()
        {
            // called iff one or both forces are present
            ResolveASPBattle resolveStep = new ResolveASPBattle(_gameNode, _location, _dayOfAction);
            _gameNode.PushResolutionStep(resolveStep);
        }

        void QueueSurfaceAction()
        {
            ResolveSurfaceAction resolveStep = new ResolveSurfaceAction(_gameNode, _location, _dayOfAction, 1, false);
            _gameNode.PushResolutionStep(resolveStep);
        }

        /// <summary>
        /// Each Handle routine queues its steps and then sets the options offered to each side.
        /// Their callers treat a projected distance above 300 as out of range and exactly 0 as at
        /// the base.
        /// </summary>
        void HandleCBAvsLBA_outRange()
        {
            QueueLBAStrike();

            _location.DefenderActionOptions = ActionOptions.none;
            _location.AttackerActionOptions = ActionOptions.withdraw;
        }

        void HandleCBAvsLBA_inRange()
        {
            QueueCarrierBattle();

            _location.DefenderActionOptions = ActionOptions.none;

            // In range, attackers farther than 300 away may only withdraw; at 300 or less they may
            // hold. For example, 350 gives withdraw and 250 gives hold.
            if (_location.CurrentDistanceOfAttackers > 300)
            {
                _location.AttackerActionOptions = ActionOptions.withdraw;
            }
            else
            {
                _location.AttackerActionOptions = ActionOptions.hold;
            }
        }

        /// <summary>
        /// At the base, bombing and invasion are queued before the carrier battle.
        /// </summary>
        void HandleCBAvsLBA_atBase()
        {
            QueueBombAndInvasion();
            QueueCarrierBattle();

            _location.DefenderActionOptions = ActionOptions.none;
            _location.AttackerActionOptions = ActionOptions.withdraw;
        }

        void HandleCBAvsCBA_outRange()
        {
            QueueLBAStrike();

            _location.DefenderActionOptions = ActionOptions.hold;
            _location.AttackerActionOptions = ActionOptions.withdraw;
        }

        void HandleCBAvsCBA_inRange()
        {
            QueueCarrierBattle();

            _location.DefenderActionOptions = ActionOptions.hold;

            if (_location.CurrentDistanceOfAttackers > 300)
            {
                _location.AttackerActionOptions = ActionOptions.withdraw;
            }
            else
            {
                _location.AttackerActionOptions = ActionOptions.hold;
            }
        }

        void HandleCBAvsCBA_atBase()
        {
            // Assume all FS there will jump in to fight CBs
            QueueBombAndInvasion();
            QueueCarrierBattle();

            _location.DefenderActionOptions = ActionOptions.hold;

            // Attackers already at distance 0 are offered withdraw; any remaining distance offers
            // hold.
            if (_location.CurrentDistanceOfAttackers == 0)
            {
                _location.AttackerActionOptions = ActionOptions.withdraw;
            }
            else
            {
                _location.AttackerActionOptions = ActionOptions.hold;
            }
        }

        void HandleCBAvsSURF_outRange()
        {
            QueueLBAStrike();

            _location.DefenderActionOptions = ActionOptions.withdraw;
            _location.AttackerActionOptions = ActionOptions.withdraw;
        }

        void HandleCBAvsSURF_inRange()
        {
            QueueCarrierBattle();

            // Defender must withdraw
            _location.DefenderActionOptions = ActionOptions.withdraw;

            if (_location.CurrentDistanceOfAttackers > 300)
            {
                _location.AttackerActionOptions = ActionOptions.withdraw;
            }
            else
            {
                _location.AttackerActionOptions = ActionOptions.hold;
            }
        }

        /// <summary>
        /// HandleCarriersDefending passes true when the defending carriers did not decide to hold.
        /// In that case the defender keeps hold while either side still has distance, and gets
        /// withdraw once both are 0. With false, the defender always gets withdraw.
        /// </summary>
        void HandleCBAvsSURF_atBase(bool bCarriersDefending)
        {
            QueueSurfaceAction();
            QueueCarrierBattle();

            if (bCarriersDefending)
            {
                if (_location.CurrentDistanceOfAttackers > 0 ||
                    _location.CurrentDistanceOfDefenders > 0)
                {
                    _location.DefenderActionOptions = ActionOptions.hold;
                }
                else
                {
                    _location.DefenderActionOptions = ActionOptions.withdraw;
                }
            }
            else
            {
                _location.DefenderActionOptions = ActionOptions.withdraw;
            }

            if (_location.CurrentDistanceOfAttackers == 0)
            {
                _location.AttackerActionOptions = ActionOptions.withdraw;
            }
            else
            {
                _location.AttackerActionOptions = ActionOptions.hold;
            }
        }

        void HandleSURFvsLBA_outRange()
        {
            QueueLBAStrike();

            _location.DefenderActionOptions = ActionOptions.none;
            _location.AttackerActionOptions = ActionOptions.withdraw;
        }

        void HandleSURFvsLBA_atBase()
        {
            QueueBombAndInvasion();
            QueueLBAStrike();

            _location.DefenderActionOptions = ActionOptions.none;
            _location.AttackerActionOptions = ActionOptions.withdraw;
        }

        void HandleSURFvsCBA_outRange()
        {
            QueueLBAStrike();

            _location.DefenderActionOptions = ActionOptions.hold;
            _location.AttackerActionOptions = ActionOptions.withdraw;
        }

        void HandleSURFvsCBA_inRange()
        {
            QueueCarrierBattle();

            _location.DefenderActionOptions = ActionOptions.hold;
            _location.AttackerActionOptions = ActionOptions.withdraw;
        }

        void HandleSURFvsCBA_atBase()
        {
            QueueBombAndInvasion();
            QueueCarrierBattle();

            _location.DefenderActionOptions = ActionOptions.withdraw;
            _location.AttackerActionOptions = ActionOptions.withdraw;
        }

        void HandleSURFvsSURF_outRange()
        {
            QueueLBAStrike();

            _location.DefenderActionOptions = ActionOptions.withdraw;
            _location.AttackerActionOptions = ActionOptions.withdraw;
        }

        void HandleSURFvsSURF_atBase(bool bCarriersDefending)
        {
            // Both sides are placed at the base before the surface action is queued.
            _location.CurrentDistanceOfAttackers = 0;
            _location.CurrentDistanceOfDefenders = 0;

            QueueSurfaceAction();
            // if bomb hit destroys more planes, this will be no-op due to no active carriers
            if (_location.DefendingAircraftPresent())
            {
                QueueCarrierBattle();

                if (bCarriersDefending)
                {
                    if (_location.CurrentDistanceOfAttackers > 0 ||
                        _location.CurrentDistanceOfDefenders > 0)
                    {
                        _location.DefenderActionOptions = ActionOptions.hold;
                    }
                    else
                    {
                        _location.DefenderActionOptions = ActionOptions.withdraw;
                    }
                }
                else
                {
                    _location.DefenderActionOptions = ActionOptions.withdraw;
                }

                _location.AttackerActionOptions = ActionOptions.withdraw;
            }
        }


        /// <summary>
        /// Surface attackers have only an at-base case and an out-of-range case against land-based
        /// air. An attacker type other than CBA or Surface queues nothing.
        /// </summary>
        void HandleLBADefending()
        {
            _bNetUpdateNeeded = true;

            switch (_attackingForceType)
            {
                case ForcesPresent.CBA:
                    if (_location.ProjectedDistanceOfActionFromBase > 300)
                    {
                        HandleCBAvsLBA_outRange();
                    }
                    else if (_location.ProjectedDistanceOfActionFromBase == 0)
                    {
                        HandleCBAvsLBA_atBase();
                    }
                    else
                    {
                        HandleCBAvsLBA_inRange();
                    }
                    break;

                case ForcesPresent.Surface:
                    if (_location.ProjectedDistanceOfActionFromBase == 0)
                    {
                        HandleSURFvsLBA_atBase();
                    }
                    else
                    {
                        HandleSURFvsLBA_outRange();
                    }
                    break;
            }
        }

        void HandleCarriersDefending()
        {
            _bNetUpdateNeeded = true;

            switch (_attackingForceType)
            {
                case ForcesPresent.CBA:
                    if (_location.ProjectedDistanceOfActionFromBase > 300)
                    {
                        HandleCBAvsCBA_outRange();
                    }
                    else if (_location.ProjectedDistanceOfActionFromBase == 0)
                    {
                        // At the base, the defender's earlier decision picks the path. Hold leads
                        // to a carrier fight with bombing and invasion; any other decision is
                        // routed through the surface-defender handlers with bCarriersDefending
                        // set.
                        if (_location.DefenderActionDecision == ActionDecision.hold)
                        {
                            HandleCBAvsCBA_atBase();
                        }
                        else
                        {
                            HandleCBAvsSURF_atBase(true);
                        }
                    }
                    else
                    {
                        HandleCBAvsCBA_inRange();
                    }
                    break;

                case ForcesPresent.Surface:
                    if (_location.ProjectedDistanceOfActionFromBase > 300)
                    {
                        HandleSURFvsCBA_outRange();
                    }
                    else if (_location.ProjectedDistanceOfActionFromBase == 0)
                    {
                        if (_location.DefenderActionDecision == ActionDecision.hold)
                        {
                            HandleSURFvsCBA_atBase();
                        }
                        else
                        {
                            HandleSURFvsSURF_atBase(true);
                        }
                    }
                    else
                    {
                        HandleSURFvsCBA_inRange();
                    }
                    break;
            }
        }

        /// <summary>
        /// Same distance split as the other defender handlers, except that the at-base handlers get
        /// bCarriersDefending false, so the defender is always offered withdraw there.
        /// </summary>
        void HandleSurfaceShipsDefending()
        {
            _bNetUpdateNeeded = true;

            //TF moves depending on defender at distance
            switch (_attackingForceType)
            {
                case ForcesPresent.CBA:
                    if (_location.ProjectedDistanceOfActionFromBase > 300)
                    {
                        HandleCBAvsSURF_outRange();
                    }
                    else if (_location.ProjectedDistanceOfActionFromBase == 0)
                    {
                        HandleCBAvsSURF_atBase(false);
                    }
                    else
                    {
                        HandleCBAvsSURF_inRange();
                    }
                    break;

                case ForcesPresent.Surface:
                    if (_location.ProjectedDistanceOfActionFromBase == 0)
                    {
                        HandleSURFvsSURF_atBase(false);
                    }
                    else
                    {
                        HandleSURFvsSURF_outRange();
                    }
                    break;
            }
        }

        /// <summary>
        /// At the base, attackers are set to distance 0 and bombing and invasion are queued.
        /// Elsewhere nothing is queued: both decisions are set and the location moves the distance
        /// immediately. This branch does not set _bNetUpdateNeeded.
        /// </summary>
        void HandleNothingDefending()
        {
            if (_location.ProjectedDistanceOfActionFromBase == 0)
            {
                _location.CurrentDistanceOfAttackers = 0;
                QueueBombAndInvasion();

                _location.AttackerActionOptions = ActionOptions.withdraw;
                _location.DefenderActionOptions = ActionOptions.none;

                _bNetUpdateNeeded = true;
            }
            else
            {
                // Attacker retreats if forced
                if (_location.AttackerActionOptions == ActionOptions.mustWithdraw)
                {
                    _location.AttackerActionDecision = ActionDecision.withdraw;
                    _location._bDeferUpdateDistance = false;
                }
                else
                {
                    // Unless forced to withdraw, the attacker closes. The defender also closes.
                    _location.AttackerActionDecision = ActionDecision.close;
                }

                _location.DefenderActionDecision = ActionDecision.close;
                _location.UpdateDistanceOfAction();
                // Checked in Update's client branch to mark the distance as already updated this
                // day.
                _setDistanceOfAttackers = true;
            }
        }

        /// <summary>
        /// On the host, 5 days are set when an invading TF is present and 2 otherwise. A client
        /// keeps the value read from the stream and only copies it to the location.
        /// </summary>
        protected void SetMaxDaysOfAction()
        {
            // Invasion forces can stay for 5 days
            if (!IsNetClient)
            {
                if (_location.InvadingTFPresent())
                {
                    _maxDaysOfAction = 5;
                }
                else
                {
                    _maxDaysOfAction = 2;
                }
            }

            _location.MaxDaysOfAction = _maxDaysOfAction;
        }


        /// <summary>
        /// For a frozen-forces "Hawaiian Is" location, attackers start at distance 200 when no day
        /// of action or raiding has passed, and the action is capped at 4 days, replacing the
        /// SetMaxDaysOfAction value.
        /// </summary>
        protected void SpecialHandlePearlHarborRaid()
        {
            if (_location.FreezeForces && _location.name == "Hawaiian Is")
            {
                if (_location.DaysOfAction == 0 && _location.DaysOfRaiding == 0)
                {
                    _location.CurrentDistanceOfAttackers = 200;
                }

                _location.MaxDaysOfAction = 4;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The timer advances on every call. The body below runs only on the first call; any
            // later call just marks the step complete.
            TimerUpdate();
            if (!bFirstUpdate)
            {
                IsComplete = true;
                return;
            }

            _bNetUpdateNeeded = false;

            // Zero damages
            _location.BombHits = 0;
            // The day's damage counters start from zero before any step is queued.
            _location.BaseDamage = 0;

            // Momentarily zero out _bUpdatedDistanceThisDay so that we can
            // use accurate RolledLess10% in immediate reporting.
            _location._bUpdatedDistanceThisDay = false;

            // A net client takes the TFs present from the host's lists
            // Else, just add any arrivals
            if (IsNetClient)
            {
                // Clear out all arrivals up through Current DOA
                _location.AddTFsPresentFromList(_alliedTFsPresent, _japaneseTFsPresent);
                // After the host's lists are applied, arrivals through this day are cleared, and
                // in-port ships are added if the host recorded that it did so.
                _location.ClearArrivalsThroughDay(_dayOfAction);
                if (_addShipsInPort)
                {
                    _location.AddShipsInPortToArrivals();
                }
            }
            else
            {
                // Adds arrivals for each day after the last processed one, up to this day. For
                // example, a current day of 2 and a day of action of 4 adds days 3 and 4. If this
                // day is not later, nothing is added.
                for (uint day = _location.CurrentDayOfAction + 1; day <= _dayOfAction; day++)
                {
                    _location.AddArrivals(day);
                }

                // Fresh lists are built here, so what the binary writer sends reflects the forces
                // present this day.
                _alliedTFsPresent = new List<uint>();
                _japaneseTFsPresent = new List<uint>();

                // Initialize the QueueTFsPresent and arrivals
                // do this here, since gets used if we skip the rest of the queueing
                _location.ListTFsPresent(_alliedTFsPresent, _japaneseTFsPresent);
            }

            _location.CurrentDayOfAction = _dayOfAction;

            // Figure out who can do what                
            if (IsNetClient)
            {
                SetMaxDaysOfAction();
                SpecialHandlePearlHarborRaid();
                //Skip attack force type, distances, and other things that the host has computed
            }
            else
            {
                // WrapDay is pushed before any step the handlers push in this call.
                WrapDay WrapStep = new WrapDay(_gameNode, _location, _dayOfAction);
                _gameNode.PushResolutionStep(WrapStep);

                _attackingForceType = _location.AttackerForcesPresent();
                _defendingForceType = _location.DefenderForcesPresent();

                SetMaxDaysOfAction();
                SpecialHandlePearlHarborRaid();

                // LBA alone at the base itself counts as no defenders
                if (_defendingForceType == ForcesPresent.LBAOnly && _location.ProjectedDistanceOfActionFromBase == 0)
                {
                    // Land-based air alone, with the action at the base itself, is handled as no
                    // defenders.
                    _defendingForceType = ForcesPresent.none;
                }

                // A defender type not listed here queues nothing and leaves the options unchanged.
                switch (_defendingForceType)
                {
                    // If defending LBA
                    case ForcesPresent.LBAOnly:
                        HandleLBADefending();
                        break;

                    // If defending CBA
                    case ForcesPresent.CBA:
                        HandleCarriersDefending();
                        break;

                    // If defending Surface
                    case ForcesPresent.Surface:
                        HandleSurfaceShipsDefending();
                        break;

                    // No defenders
                    case ForcesPresent.none:
                        HandleNothingDefending();
                        break;
                }
                // Runs again after the handlers, so on a raid's first day their change to the
                // attacker distance is reset to 200, and the 4-day cap replaces any change to
                // MaxDaysOfAction.
                SpecialHandlePearlHarborRaid();
            }

            if (IsNetHost)
            {
                // The host records the distances after all decisions so the binary attributes can
                // carry them to clients.
                initDistanceOfAttackers = _location.CurrentDistanceOfAttackers;
                initDistanceOfDefenders = _location.CurrentDistanceOfDefenders;
            }
            else if (IsNetClient)
            {
                // The client replaces its location distances with the host's values.
                _location.CurrentDistanceOfAttackers = initDistanceOfAttackers;
                _location.CurrentDistanceOfDefenders = initDistanceOfDefenders;

                if (_setDistanceOfAttackers == true)
                {
                    // Reverses the reset of _bUpdatedDistanceThisDay made earlier in this call.
                    _location._bUpdatedDistanceThisDay = true;
                }
            }

            //Start net send after figuring out state and before executing rest of it on the host.
            if (IsNetHost && _bNetUpdateNeeded)
            {
                // A sequence number is taken only on the host, and only when a branch decided the
                // day's state.
                NetSeqID = _gameNode.NextNetSeqID;
            }
            // Clearing the flag makes the next call mark the step complete.
            bFirstUpdate = false;
        }
    }
}
