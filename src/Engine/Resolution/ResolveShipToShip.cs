/*
 * A battle step for surface gunfire between the two line groups on a location's battle board.
 * Update runs three states in order. In Calc, the host chooses a target for each firing ship and
 * computes the battles, while a network client only sets the ship lists and waits for a battle
 * list passed in through InternalSetClientBattleList. In Display, each battle plays as a queued
 * IncShipToShip substep with a skip button shown. In Complete, the step wraps up and marks itself
 * done. _bUpperStrike chooses which line fires; it is saved to XML and binary and inverted by
 * FlipSides.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class ResolveShipToShip : ResolutionStep
    {
        // call MarkComplete or ResolveSubPhase._isComplete gets set immediately

        protected enum UpdateState { Calc, Display, Complete };

        // data
        public bool _bUpperStrike;

        /// <summary>
        /// Both are filled by SetShipLists from the board's line groups, so they are unset until
        /// Calc has run.
        /// </summary>
        public SortedShipList firingShips;
        public SortedShipList targetShips;
        /// <summary>
        /// Holds the unsunk line-of-battle targets. Each entry is removed when it is picked, so
        /// through this list no two firers get the same ship.
        /// </summary>
        protected SortedShipList targetCoverage;
        protected BattleList _BattleList;
        /// <summary>
        /// Held from delivery until the Display state processes it, then nulled.
        /// </summary>
        protected BattleList _clientBattleList;

        protected UpdateState _updateState;

        #region Client Only HACK

        /// <summary>
        /// Non-null only while the skip button is installed; Set and Clear test it so each acts
        /// only once.
        /// </summary>
        private WPPXNA.Disp.CmdRouter _FastForwardClick;

        #endregion

        /// <summary>
        /// Sum of SurfaceTargetWeight over unsunk targets; the weighted target draw works against
        /// this total.
        /// </summary>
        protected UInt32 TotalTargetWeight;

        #region Constructors

        /// <summary>
        /// Every constructor starts in Calc with a fresh coverage list and battle list; the forms
        /// that take a tag let subclasses pass their own tag to the base.
        /// </summary>
        public ResolveShipToShip()
            : base("ResolveShipToShip")
        {
            _updateState = UpdateState.Calc;
            targetCoverage = new SortedShipList();
            _BattleList = new BattleList();
        }

        public ResolveShipToShip(String tagType)
            : base(tagType)
        {
            _updateState = UpdateState.Calc;
            targetCoverage = new SortedShipList();
            _BattleList = new BattleList();
        }

        public ResolveShipToShip(GameNode gameNode, Location loc, UInt32 dayOfAction, Boolean bUpperFiring)
            : base("ResolveShipToShip", gameNode, loc, dayOfAction)
        {
            _updateState = UpdateState.Calc;
            _bUpperStrike = bUpperFiring;
            targetCoverage = new SortedShipList();
            _BattleList = new BattleList();
        }

        public ResolveShipToShip(String tagType, GameNode gameNode, Location loc, UInt32 dayOfAction, Boolean bUpperFiring)
            : base(tagType, gameNode, loc, dayOfAction)
        {
            _updateState = UpdateState.Calc;
            _bUpperStrike = bUpperFiring;
            targetCoverage = new SortedShipList();
            _BattleList = new BattleList();
        }

        #endregion

        /// <summary>
        /// Base attributes are applied first; Boolean.Parse throws on any value other than true or
        /// false.
        /// </summary>
        public override void SetAttribute(String AttrName, String AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);

            if (ciCompare.Compare(AttrName, "_bUpperStrike") == 0)
                _bUpperStrike = Boolean.Parse(AttrValue);
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "_bUpperStrike", _bUpperStrike.ToString());
        }

        /// <summary>
        /// The binary write and ReadAttributes must keep the same order: base attributes first,
        /// then this one boolean.
        /// </summary>
        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write(_bUpperStrike);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            _bUpperStrike = reader.ReadBoolean();
        }

        protected override IList<Battle> GetBattleList()
        {
            return _BattleList;
        }

        public override void ClearBattleList()
        {
            this._BattleList.Clear();
        }

        /// <summary>
        /// Runs only on a net client holding a received list. Each non-null battle is
        /// post-processed and added through AddBattle, which also queues its display substep. The
        /// list is then nulled so this happens once.
        /// </summary>
        protected virtual void ProcessClientBattleList()
        {
            if (IsNetClient && _clientBattleList != null)
            {
                foreach (Battle b in _clientBattleList.battles)
                {
                    if (b != null)
                    {
                        b.PostProcess(this);
                        this.AddBattle(b);
                    }
                }
                _clientBattleList = null;
            }
        }

        public override void FlipSides()
        {
            _bUpperStrike = !_bUpperStrike;
        }


        /// <summary>
        /// Steps forward one state; Complete is left as it is.
        /// </summary>
        public override void ClientGotoNextUpdateState()
        {
            switch (_updateState)
            {
                case UpdateState.Calc:
                    _updateState = UpdateState.Display;
                    break;
                case UpdateState.Display:
                    _updateState = UpdateState.Complete;
                    break;
            }
        }

        #region Client Only HACK

        /// <summary>
        /// Installs the skip-animation command on the board once, overriding hit testing and
        /// registering this step as the board's current step.
        /// </summary>
        private void SetFastForwardButton()
        {
            if (_FastForwardClick == null)
            {
                this._FastForwardClick = new WPPXNA.Disp.CmdRouter();
                this._FastForwardClick.cmdID = WPP.CommandID.SkipAnimation;
                this._FastForwardClick.cmdTarget = this.SAB;
                this.SAB.OverrideHitTestTarget = _FastForwardClick;
                this.SAB.CurrentStep = this;
            }
        }

        private void ClearFastForwardButton()
        {
            if (_FastForwardClick != null)
            {
                this.SAB.CurrentStep = null;
                this.SAB.OverrideHitTestTarget = null;
                this._FastForwardClick = null;
            }
        }

        #endregion

        /// <summary>
        /// Clients Only for now based on a Button on the SAB
        /// Intervene Fast Forward the combat
        /// </summary>
        public override void SkipAnimation()
        {
            // Has effect only during Display: the running substep exits early and the next Update
            // wraps up.
            if (_updateState == UpdateState.Display)
            {
                if (_curSubStep != null)
                    _curSubStep.EarlyExit();

                _updateState = UpdateState.Complete;
            }
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            switch (_updateState)
            {
                case UpdateState.Calc:
                    // The board must exist before it is shown and frozen below.
                    _location.EnsureSAB(this._gameNode.theApp);

                    this.ShowBattleBoard(false);
                    this.FreezeBattleBoardInput();

                    // On the host CalcResults also sets Display itself; on a client, results come
                    // later through InternalSetClientBattleList.
                    if (!IsNetClient)
                    {
                        CalcResults(gameTime);
                    }
                    else
                    {
                        // The client needs the enemy ship lists when populating the board
                        // with animated icons.
                        SetShipLists();
                    }
                    _updateState = UpdateState.Display;
                    break;
                case UpdateState.Display:
                    // Until the battle list is set (on a client, until it arrives), each Update in
                    // this state does nothing, so the step polls frame by frame.
                    if (bBattleListSet)
                    {
                        ProcessClientBattleList();
                        
                        // Intervene Fast Forward on client
                        SetFastForwardButton();
                        
                        DisplayResults(gameTime);
                    }
                    break;
                case UpdateState.Complete:   // signal that we are done executing
                    // Skipped once IsComplete is true.
                    if (!IsComplete)
                    {
                        // Intervene Fast Forward on client
                        ClearFastForwardButton();

                        Wrapup();
                        this.UnfreezeBattleBoardInput();
                        MarkComplete();
                    }
                    break;
            }
        }

        /// <summary>
        /// With an upper strike the top line fires on the bottom line; otherwise the bottom fires
        /// on the top.
        /// </summary>
        protected void SetShipLists()
        {
            // who's gonna get fired on, and by who
            if (_bUpperStrike)
            {
                firingShips = SAB.TopLineGroup;
                targetShips = SAB.BottomLineGroup;
            }
            else
            {
                firingShips = SAB.BottomLineGroup;
                targetShips = SAB.TopLineGroup;
            }
        }

        /// <summary>
        /// Sunk ships are left out so that the total matches the ships the weighted draw can land
        /// on.
        /// </summary>
        protected void CalcTotalTargetWeight()
        {
            // calc total weights for DD detection  
            TotalTargetWeight = 0;
            foreach (Ship s in targetShips)
            {
                if (!s.IsSunk)
                {
                    TotalTargetWeight += s.SurfaceTargetWeight;
                }
            }
        }

        /// <summary>
        /// Takes the first entry of the coverage list and removes it; returns null once the list is
        /// empty.
        /// </summary>
        protected Ship SelectedHeaviestUnengagedTarget()
        {
            IList<Ship> tShips = targetCoverage;
            if (tShips.Count > 0)
            {
                Ship targetShip = tShips[0];
                tShips.Remove(targetShip);
                return targetShip;
            }

            return null;
        }

        protected virtual Ship SelectTarget(Ship sFiringShip)
        {
            Ship targetShip = null;

            // A line-of-battle firer tries the coverage list nine times in ten; other firers and
            // the remaining tenth use the weighted draw.
            if (sFiringShip != null && sFiringShip.IsLineOfBattleType && _gameNode.rand.NextDouble() < 0.9)
            {
                targetShip = this.SelectedHeaviestUnengagedTarget();
            }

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

        /// <summary>
        /// Setting the flag lets the Display state, which waits on it, start playing the received
        /// battles.
        /// </summary>
        protected override bool InternalSetClientBattleList(BattleList battleList)
        {
            _clientBattleList = battleList;
            bBattleListSet = true;  // signals that we can display the results
            return this.bBattleListSet;
        }

        protected virtual void CalcResults(Microsoft.Xna.Framework.GameTime gameTime)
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

            // If a battle list was already set, no battles are computed and only the display
            // substeps are queued.
            if (!bBattleListSet)
            {
                CalcTotalTargetWeight();

                // select targets, do combat
                foreach (Ship Firingship in firingShips)
                {
                    // Each unsunk firer gets exactly one battle.
                    if (!Firingship.IsSunk)
                    {
                        // select target
                        Ship targetShip = SelectTarget(Firingship);

                        // do battle
                        StSBattle b = new StSBattle();
                        b.FiringShip = Firingship;
                        b.TargetShip = targetShip;
                        b.DefenderTop = !_bUpperStrike;
                        b.CombatRange = _location.SurfaceCombatRange;

                        _BattleList.Add(b);
                    }

                }

                // Results are computed only after every target is chosen, so no battle's
                // CalcResults runs before target selection is done.
                foreach (StSBattle b in _BattleList)
                {
                    b.CalcResults(_gameNode);
                }

                bBattleListSet = true;  // signals that we can display the results
            }

            // add a sub_step to simulate it
            CreateResultsDisplay();
            _updateState = UpdateState.Display;
        }

        protected virtual void DisplayResults(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Plays the current substep; when GetSubStep returns null, the step moves to Complete.
            Incremental incCur = GetSubStep();
            if (incCur != null)
            {
                // if its incremental we need to be updated
                incCur.Update(gameTime);
            }
            else
            {
                _updateState = UpdateState.Complete;
            }
        }

        protected virtual void Wrapup()
        {
        }

        protected virtual void CreateResultsDisplay()
        {
            foreach (StSBattle battle in _BattleList)
            {
                IncShipToShip incST = new IncShipToShip(battle, this, _gameNode);
                _subStepQueue.Enqueue(incST);
            }
        }

        /// <summary>
        /// Only StSBattle instances are kept and queued for display; other battle types are
        /// ignored.
        /// </summary>
        public override void AddBattle(Battle battle)
        {
            if (battle is StSBattle)
            {
                StSBattle sb = battle as StSBattle;
                _BattleList.Add(sb);
                IncShipToShip incST = new IncShipToShip(sb, this, _gameNode);
                _subStepQueue.Enqueue(incST);
            }
        }


    }
}
