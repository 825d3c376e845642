/*
 * A surface step that reuses the gunfire step's state machine but replaces gun duels with torpedo
 * attacks. Each unsunk line-of-battle firer adds a random number of attacks, each aimed by a
 * weighted draw. Results are regrouped by target, and playback starts 2.5 seconds after a klaxon
 * and a board flash.
 */
using System;
using System.Collections.Generic;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class ResolveSurfaceTorpedoAttack : ResolveShipToShip
    {
        /// <summary>
        /// Zero until the first DisplayResults call; after that, the game time at which the queued
        /// attacks begin to play.
        /// </summary>
        private TimeSpan startDisplayTime;

        public ResolveSurfaceTorpedoAttack()
            : base("ResolveSurfaceTorpedoAttack")
        {
            // Replaces the battle list the base constructor created.
            _BattleList = new BattleList();
        }

        public ResolveSurfaceTorpedoAttack(GameNode gameNode, Location loc, UInt32 dayOfAction, Boolean bUpperFiring)
            : base("ResolveSurfaceTorpedoAttack", gameNode, loc, dayOfAction, bUpperFiring)
        {
            _BattleList = new BattleList();
        }

        /// <summary>
        /// Rebuilds the list target by target in targetShips order, keeping the original order
        /// within each target. Every target comes from targetShips, so no attack is dropped.
        /// </summary>
        protected void SortBattleList()
        {
            // HACK
            // Groups the torpedo attacks by target ship, in the order
            // of the target list.
            if (_BattleList.Count > 0)
            {
                BattleList tBattleList = this._BattleList;
                this._BattleList = new BattleList();

                foreach (Ship target in this.targetShips)
                {
                    foreach (StSBattle b in tBattleList)
                    {
                        if (b.TargetShip == target)
                            this._BattleList.Add(b);
                    }
                }
            }
        }
        
        /// <summary>
        /// Ignores the firer and the coverage list and always uses the weighted draw; a zero or
        /// fully sunk total falls back to the first target.
        /// </summary>
        protected override Ship SelectTarget(Ship sFiringShip)
        {
            Ship targetShip = null;

            if (targetShip == null)
            {
                // select target
                int targetWt = (int)(_gameNode.rand.NextDouble() * TotalTargetWeight);
                foreach (Ship s in targetShips)
                {
                    if (!s.IsSunk)
                    {
                        targetWt -= (int)s.SurfaceTargetWeight;
                        if (targetWt < 0)
                        {
                            targetShip = s;
                            break;
                        }
                    }
                }

                // didn't pick anyone from the list, pick first target
                if (targetShip == null)
                    targetShip = targetShips[0];
            }

            return targetShip;
        }

        protected override void CalcResults(Microsoft.Xna.Framework.GameTime gameTime)
        {
            SetShipLists();

            IList<Ship> targetCoverage = this.targetCoverage;

            foreach (Ship s in targetShips)
            {
                if (s.IsLineOfBattleType && !s.IsSunk)
                {
                    targetCoverage.Add(s);
                }
            }

            CalcTotalTargetWeight();

            // select # of torpedo attacks
            {
                uint attackNum = 0;
                foreach (Ship firingship in firingShips)
                {

                    if (!firingship.IsSunk && firingship.IsLineOfBattleType)
                    {
                        // Example: if BellCurve2Dice returns 0.5, this adds 1 + (uint)1.5 = 2
                        // attacks.
                        attackNum += 1 + (uint)(_gameNode.BellCurve2Dice() * 3);
                    }

                }

                for (uint i = 0; i < attackNum; ++i)
                {

                    //********************************************
                    // Torpedo Attack
                    {
                        // select target
                        Ship targetShip = SelectTarget(null);

                        // do battle
                        StSTorpedoAttack t = new StSTorpedoAttack();
                        t.TargetShip = targetShip;
                        t.DefenderTop = !_bUpperStrike;
                        t.CombatRange = _location.SurfaceCombatRange;

                        _BattleList.Add(t);

                    }
                    //********************************************

                }//for

                foreach (StSBattle b in _BattleList)
                {
                    b.CalcResults(_gameNode);
                }

                // Sorting runs after the results are computed and before the substeps are queued,
                // so playback is grouped by target.
                SortBattleList();

                // add a sub_step to simulate it
                this.CreateResultsDisplay();
                this._updateState = UpdateState.Display;
                // Unlike the base, there is no check for an already set list here; the attacks are
                // always computed.
                bBattleListSet = true;  // signals that we can display the results
            }
        }

        protected override void DisplayResults(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // The first call only sets the start time: 2.5 seconds ahead when there are attacks,
            // otherwise now. Either way, playback starts on a later frame.
            if (startDisplayTime == TimeSpan.Zero)
            {
                if (_BattleList.Count > 0)
                {
                    _gameNode.theApp.PlayCue(WPP.AudioCues.Klaxon);

                    _battleBoard.FlashTorpedoAttack();

                    this.startDisplayTime = gameTime.TotalGameTime + new TimeSpan(0, 0, 0, 0, 2500);
                }
                else
                {
                    this.startDisplayTime = gameTime.TotalGameTime;
                }
            }
            else if (startDisplayTime < gameTime.TotalGameTime)
            {
                base.DisplayResults(gameTime);
            }
        }

        /// <summary>
        /// Only torpedo attacks are queued, as IncTorpedoAttack; other battles in the list get no
        /// display.
        /// </summary>
        protected override void CreateResultsDisplay()
        {
            // add a sub_step to simulate it
            foreach (StSBattle battle in _BattleList)
            {
                if (battle is StSTorpedoAttack)
                {
                    StSTorpedoAttack ta = (StSTorpedoAttack)battle;
                    IncTorpedoAttack incST = new IncTorpedoAttack(ta, this, _gameNode);
                    _subStepQueue.Enqueue(incST);
                }
            }
        }

        public override void AddBattle(Battle battle)
        {
            if (battle is StSTorpedoAttack)
            {
                StSTorpedoAttack ta = battle as StSTorpedoAttack;
                _BattleList.Add(ta);
                IncTorpedoAttack incST = new IncTorpedoAttack(ta, this, _gameNode);
                _subStepQueue.Enqueue(incST);
            }
        }
    }
}
