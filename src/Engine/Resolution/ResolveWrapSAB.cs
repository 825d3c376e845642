/*
 * Resolution step that closes one round of a surface battle at a location and decides whether
 * another round, an IJN torpedo attack or the battle board comes next. Update does its work once,
 * and a network client first waits for SetMoreCombatTomorrow to deliver the server's decision.
 * WrapSAB applies pending damage, checks both sides for sunk ships, and on the server lets
 * withdrawing sides pull ships into new task forces. It then completes the step or shows the
 * battle board again. MarkComplete queues follow-on steps while the round number is below 3 and
 * both sides remain, and clears ship hit flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class ResolveWrapSAB : ResolutionStep
    {
        /// <summary>
        /// Saved by both the XML and binary writers; the binary form stores it as Int16.
        /// </summary>
        protected int _roundNumber;
        protected bool _IJNTorpedoesFired;
        /// <summary>
        /// Server's more-combat decision on a client, and whether it has arrived; only
        /// SetMoreCombatTomorrow sets them and neither is saved.
        /// </summary>
        private bool _bNetSetMoreCombat;
        private bool _hasNetSetMoreCombat;


        public ResolveWrapSAB()
            : base("ResolveWrapSAB")
        {
        }

        public ResolveWrapSAB(GameNode gameNode, Location loc, uint dayOfAction, int roundNumber, bool torpFired)
            : base("ResolveWrapSAB", gameNode, loc, dayOfAction)
        {
            this._roundNumber = roundNumber;
            this._IJNTorpedoesFired = torpFired;
        }

        // for using XML to save data
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);

            // Names are matched through ciCompare; other attribute names are left to the base
            // class.
            if (ciCompare.Compare(AttrName, "_roundNumber") == 0)
                _roundNumber = int.Parse(AttrValue);
            else
            if (ciCompare.Compare(AttrName, "_IJNTorpedoesFired") == 0)
                _IJNTorpedoesFired = bool.Parse(AttrValue);
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "_roundNumber", _roundNumber.ToString());
            WriteAttributeNameValue(writer, "_IJNTorpedoesFired", _IJNTorpedoesFired.ToString());
        }

        // for using Binary Read/Write to save data
        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            // ReadAttributes reads these back in the same order after the base fields, so the two
            // methods must stay aligned; a round number outside the Int16 range would not survive.
            writer.Write((Int16) _roundNumber);
            writer.Write(_IJNTorpedoesFired);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            _roundNumber = reader.ReadInt16();
            _IJNTorpedoesFired = reader.ReadBoolean();
        }

        private bool AreShipsStillPresent()
        {
            bool defender, attacker;

            // True only when each side has CBA or Surface forces present; any other presence value
            // on either side makes it false.
            defender = (_location.DefenderForcesPresent() == Location.ForcesPresent.CBA || _location.DefenderForcesPresent() == Location.ForcesPresent.Surface);
            attacker = (_location.AttackerForcesPresent() == Location.ForcesPresent.CBA || _location.AttackerForcesPresent() == Location.ForcesPresent.Surface);


            if (defender && attacker)         // both sides have carriers or surface ships; we can set new battleBoard
                return true;
            return false;
        }


        private bool MoreCombat()
        {
            bool bMoreCombat;

            // A client uses the server's value and never evaluates the rules below.
            if (IsNetClient)  // tomorrow represents tonight, rememeber!
                return _bNetSetMoreCombat;  // this really means set a new battleBoard or not

            bMoreCombat = true;
	        // While the round number is below 3 and both sides remain, the answer is yes;
	        // otherwise a following WrapDay step decides, and with none queued the answer is still
	        // yes.
	        if (_roundNumber < 3 && AreShipsStillPresent())
		        return true;

            // find out if the next event was a wrapDay,
            ResolutionStep nextStep = _gameNode.PeekNextStep();
            if ((nextStep != null) && (nextStep is WrapDay))  {
                WrapDay wrap = (nextStep as WrapDay);
                bMoreCombat = wrap.MoreCombatTomorrow();
            }
            return bMoreCombat;
        }

        public override void SetMoreCombatTomorrow(bool bMore)
        {
            _bNetSetMoreCombat = bMore;
            _hasNetSetMoreCombat = true;
        }



        // WrapSAB
        protected void WrapSAB()
        {

	        if (_location._battleBoard!=null)
	        {
		        // apply pending ships damage
                foreach (Ship s in _location.AlliedShipsPresent)
                {
                    s.ApplyAllPendingDamage();
                }

                foreach (Ship s in _location.JapaneseShipsPresent)
                {
                    s.ApplyAllPendingDamage();
                }

                // Damage is applied to both sides first so the sunk checks see this round's full
                // results.
                CheckForSunkenShips(sides.Allies);
                CheckForSunkenShips(sides.Japan);

                if (!IsNetClient) {  // do this on server now, wait for client to re-battleboard
                    CheckForWithdrawlOfScreenedShips();
                }
                // True completes the step at once, queuing any further round; false reopens the
                // battle board with this step as its invoking step and a Continue button.
                if (MoreCombat())
                {
                    MarkComplete();
                }
                else
                {

                    _location.EnsureSAB(_gameNode.theApp);
                    ShowBattleBoard(false);
                    _location._battleBoard.InvokingStep = this;
                    _location._battleBoard.SetGoButtonDisplay("Continue", true);
                }
	        }


        }

        /// <summary>
        /// Needs every ship in the list on one side: side, origin and mission come from the first
        /// ship, taking its task force's location and mission when it has one, otherwise this
        /// location and Patrol. The new task force gets this battle location as destination, and
        /// each ship moves from the location's present list into it. If no order of battle or task
        /// force is available, the ships stay in the present list.
        /// </summary>
        protected void FormListIntoWithdrawingTF(IList<Ship> shipList)
        {
            if (shipList != null && shipList.Count > 0)  {
                Ship ship = shipList[0];
                sides side = ship.side;
                Location loc = _location;
                ShipGroup.MissionType mission = ShipGroup.MissionType.Patrol;
                if (ship.currentGroup is TaskForce) {
                    loc = ship.currentGroup.location;
                    mission = ship.currentGroup.Mission;
                }
                IList<Ship> shipsPresentList = null;
                if (side == sides.Allies) {
                    shipsPresentList = _location.AlliedShipsPresent;
                }
                else {
                    shipsPresentList = _location.JapaneseShipsPresent;
                }

                OOB oob = _gameNode.GetOOB(side);
                if (oob != null) {
                    TaskForce tf = oob.CreateTF(loc, null);  // destination is handled below
                    if (tf != null)  {
                        tf.destination = _location;
                        tf.Mission = mission;
                        IList<Ship> addList = tf;
                        foreach (Ship s in shipList)  {
                            addList.Add(s);
                            shipsPresentList.Remove(s);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Non-sunk ships are taken all at once when automatic, or otherwise each with chance
        /// FunctionalSpeed/50, so speed 30 gives 60% and 50 or more always. Removal runs after the
        /// loop because changing the list while enumerating it would break the foreach, and it
        /// removes everything in withdrawls.
        /// </summary>
        protected void MoveShipsToWithdraw(SortedShipList shipList, List<Ship> withdrawls, bool bAutomatic)
        {
            if (shipList != null)  {
                IList<Ship> curShipList = shipList;
                foreach (Ship s in curShipList)  {
                    if (!s.IsSunk)  {
                        if (bAutomatic || (_gameNode.rand.NextDouble() * 50) < s.FunctionalSpeed) {
                            withdrawls.Add(s);
                        }
                    }
                }

                // remove from the original lists
                foreach (Ship s in withdrawls) {
                    curShipList.Remove(s);
                }
            }
        }

        protected void CheckForWithdrawlOfScreenedShips()
        {
            List<Ship> withdrawls = new List<Ship>();
            SurfaceActionBoard sab = _location.SAB;

            if (sab != null)  {
                // A withdrawing side sends its whole screen; only when the screen gives no ships
                // does each line ship roll on its speed. The list is cleared between sides so each
                // task force holds one side's ships.
                if (_location.DefenderActionDecision == Location.ActionDecision.withdraw) {
                    MoveShipsToWithdraw(sab.defenderScreen, withdrawls, true);
                    if (withdrawls.Count == 0) {
                        MoveShipsToWithdraw(sab.defenderLine, withdrawls, false);
                    }
                    if (withdrawls.Count > 0) {
                        FormListIntoWithdrawingTF(withdrawls);
                    }
                    withdrawls.Clear();
                }

                if (_location.AttackerActionDecision == Location.ActionDecision.withdraw) {
                    MoveShipsToWithdraw(sab.attackerScreen, withdrawls, true);
                    if (withdrawls.Count == 0) {
                        MoveShipsToWithdraw(sab.attackerLine, withdrawls, false);
                    }
                    if (withdrawls.Count > 0) {
                        FormListIntoWithdrawingTF(withdrawls);
                    }
                    withdrawls.Clear();
                }
            }
        }


        // Update()
        public override void Update(GameTime gameTime)
        {
            TimerUpdate();

	        // bFirstUpdate is cleared only when the work runs, so a waiting client tries again on
	        // each Update.
	        if (bFirstUpdate) {
                if (!IsNetClient  ||   // if client, must wait for server to send battleboard message
                    this._hasNetSetMoreCombat) {
                   
                    bFirstUpdate = false;

                    if (_location._battleBoard != null) {
                        WrapSAB();
                    }
                    else {
                        // With no battle board there is nothing to wrap, and the step completes
                        // without MarkComplete's follow-ups.
                        IsComplete = true;
                    }
                }
	        }
        }

        // MarkComplete()
        public override void MarkComplete()
        {
	        // Guarded so a second call queues nothing more.
	        if (!IsComplete)  {
                // Same round cap and presence test as MoreCombat, so a battle has at most three
                // rounds.
                if (_roundNumber < 3 && AreShipsStillPresent())  {
                    //insert another SAB round
                    ResolveSurfaceAction newStep = new ResolveSurfaceAction(
                        _gameNode, _location, _dayOfAction, _roundNumber + 1, _IJNTorpedoesFired);

                    // Steps are pushed, so the last pushed runs first. When the IJN torpedoes are
                    // fired here, the torpedo attack runs, then its wrap step, which queues the next
                    // surface round itself; otherwise this step pushes the next surface round.
                    bool bTorpsFiredBefore = _IJNTorpedoesFired;

                    // maybe fire IJN TP's if haven't as yet
                    if (!_IJNTorpedoesFired && _location.SAB!=null) {
                        // Torpedo chance rises with the round: round 1 gives 80%, round 2 and
                        // later always.
                        if (_gameNode.rand.NextDouble() < (_roundNumber + 1) * 0.4) {  // maybe add new TP's
                            //push TP bombardment
                            ResolveWrapSAB wrapStep = new ResolveWrapSAB(
                                _gameNode, _location, _dayOfAction, _roundNumber, true);

                            _gameNode.PushResolutionStep(wrapStep);
                            _IJNTorpedoesFired = true;
                            // The torpedo step's flag is true when the player plays the Allies.
                            bool bUpperFiring = (_gameNode.PlayingSide == sides.Allies);
                            ResolveSurfaceTorpedoAttack torpStep =
                                new ResolveSurfaceTorpedoAttack(_gameNode, _location, _dayOfAction, bUpperFiring);

                            _gameNode.PushResolutionStep(torpStep);
                        }
                    }
                    // No torpedo attack was queued here, so this step queues the next round.
                    if (_IJNTorpedoesFired == bTorpsFiredBefore)
                    {
                        _gameNode.PushResolutionStep(newStep);
                    }
                }

                // clear out hit flags on all ships
                if (_location.SAB != null && _location.SAB._AlliedShips != null) {
                    foreach (Ship s in _location.SAB._AlliedShips) {
                         s.ResetHits();
                         s.ShowDamageRecap = false;
                    }

                }
                if (_location.SAB != null && _location.SAB._JapaneseShips != null) {
                    foreach (Ship s in _location.SAB._JapaneseShips) {
                        s.ResetHits();
                        s.ShowDamageRecap = false;
                    }
                }


                
                base.MarkComplete();

	        }
        }
    }
}
