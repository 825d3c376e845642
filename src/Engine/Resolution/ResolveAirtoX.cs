/*
 * Base resolution step for an air strike at a location, driven by Update through a Calc, Display,
 * Complete state machine. In Calc it prepares the battle board, then runs CalcResults on the host,
 * while a network client only picks its strike squadrons. Display waits until a battle list has
 * been set. It then post-processes any client battles into the list, installs a click handler that
 * skips animation, and plays incrementals until none are left. Complete removes the handler, calls
 * Wrapup, unfreezes input and marks the step complete once. _bUpperStrike selects which strike
 * half of ASP supplies _Strike, and it is serialized in both XML and binary form.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml;
using System.IO;
using static WPPXNA.WPP;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class ResolveAirtoX : ResolutionStep
    {
        /// <summary>
        /// GetBattleList returns this list and ClearBattleList empties it.
        /// </summary>
        protected BattleList _BattleList;

        // this is a place to put a clients BattleList results
        protected BattleList _clientBattleList;

        public bool _bUpperStrike;	//  set to true if to use the upper strike portion of the Task Forces
        public IList<AirSquadron> _Strike;   //  the strike from attacker

        protected enum UpdateState
        {
            Calc,
            Display,
            Complete
        }

        /// <summary>
        /// Both constructors start in Calc.
        /// </summary>
        protected UpdateState _updateState;

        public ResolveAirtoX(string tagType)
            : base(tagType)
        {
            _updateState = UpdateState.Calc;
            _BattleList = new BattleList();
        }

        public ResolveAirtoX(string tagType, GameNode gameNode, Location loc, uint dayOfAction, bool bUpperStrike)
            : base(tagType, gameNode, loc, dayOfAction)
        {
            _updateState = UpdateState.Calc;
            _bUpperStrike = bUpperStrike;
            _BattleList = new BattleList();
        }

        protected override IList<Battle> GetBattleList()
        {
            return _BattleList;
        }

        public override void ClearBattleList()
        {
            _BattleList.Clear();
        }

        protected bool HaveBattleList()
        {
            return bBattleListSet;
        }

        // Given the set of client battles returned from the server, this routine
        // does the following:
        //
        // - reads the elements inside the right side battles, putting them into
        //   the BattleList object
        protected virtual void ProcessClientBattleList()
        {
            // The client list is set to null after one pass; because this runs on every Display
            // frame, that keeps battles from being added twice.
            if (IsNetClient && _clientBattleList != null)
            {
                foreach (Battle battle in _clientBattleList.battles)
                {
                    if (battle != null)
                    {
                        // PostProcess resolves each battle's IDs against this step's strike and
                        // targets before the battle is stored.
                        battle.PostProcess(this);

                        AddBattle(battle);
                    }
                }
                _clientBattleList = null;
            }
        }

        public override void FlipSides()
        {
            // Swapping sides toggles which strike half SetSquadronLists will read.
            _bUpperStrike = !_bUpperStrike;
        }


        // ********************************************************************************
        // Serialization/Deserialization routines
        // ********************************************************************************
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);

            if (ciCompare.Compare(AttrName, "_bUpperStrike") == 0)
            {
                _bUpperStrike = Boolean.Parse(AttrValue);
            }
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "_bUpperStrike", _bUpperStrike.ToString());
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            // The flag is written after the base attributes; ReadAttributes reads it back in the
            // same order.
            writer.Write(_bUpperStrike);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            _bUpperStrike = reader.ReadBoolean();
        }

        protected virtual void SetSquadronLists()
        {
            // Without an ASP, _Strike keeps its previous value.
            if (ASP != null)
            {
                if (_bUpperStrike)
                {
                    _Strike = ASP.UpperStrike.SquadronList;
                }
                else
                {
                    _Strike = ASP.LowerStrike.SquadronList;
                }
            }
        }

        // ResolveTask related routines
        // -------------------------------
        private CmdRouter _FastForwardClick;

        private void SetFastForwardButton()
        {
            // The null guard lets this run every Display frame while installing the handler only
            // once; clicks on ASP are then routed as SkipAnimation to ASP itself.
            if (_FastForwardClick == null)
            {
                _FastForwardClick = new CmdRouter();
                _FastForwardClick.cmdID = CommandID.SkipAnimation;
                _FastForwardClick.cmdTarget = ASP;

                ASP.OverrideHitTestTarget = _FastForwardClick;
                ASP.CurrentStep = this;
            }
        }

        private void ClearFastForwardButton()
        {
            // Only undoes what SetFastForwardButton installed, restoring ASP's hit testing and
            // current step.
            if (_FastForwardClick != null)
            {
                ASP.CurrentStep = null;
                ASP.OverrideHitTestTarget = null;
                _FastForwardClick = null;
            }
        }

        public override void SkipAnimation()
        {
            AnimationOn = false;
            // Animation is always turned off, but the current substep exits early only while in
            // Display.
            if (_updateState == UpdateState.Display && _curSubStep != null)
            {
                _curSubStep.EarlyExit();
            }
        }

        protected void Initialize()
        {
            _location.EnsureASP(_gameNode.theApp);

            ShowBattleBoard(false);
            FreezeBattleBoardInput();
        }

        public override void ClientGotoNextUpdateState()
        {
            switch (_updateState)
            {
                case UpdateState.Calc:
                    // Each call advances one state; Complete stays put.
                    _updateState = UpdateState.Display;
                    break;

                case UpdateState.Display:
                    _updateState = UpdateState.Complete;
                    break;

                default:
                    break;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The timer updates on every frame, whatever the state.
            TimerUpdate();

            switch (_updateState)
            {
                case UpdateState.Calc:
                    // set up for display
                    Initialize();

                    // do the calcs ( unless a netClient)
                    if (!IsNetClient)
                    {
                        CalcResults();
                    }
                    else // update the squadron lists we will need
                    {
                        SetSquadronLists();
                    }
                    _updateState = UpdateState.Display;
                    break;

                case UpdateState.Display:

                    // Until a battle list is set, Display does nothing each frame and the step
                    // never reaches Complete.
                    if (bBattleListSet) // we set the BattleList from the client
                    {
                        ProcessClientBattleList();

                        SetFastForwardButton();

                        // display the results...
                        DisplayResults(gameTime);
                    }
                    break;

                case UpdateState.Complete:
                    // The IsComplete guard makes the wrap-up sequence run only once even if Update
                    // keeps being called.
                    if (!IsComplete)
                    {
                        ClearFastForwardButton();

                        Wrapup();

                        UnfreezeBattleBoardInput();

                        MarkComplete();
                    }
                    break;

                default:
                    break;
            }
        }

        // should be overriden by subclasses to do their calcs
        protected virtual void CalcResults()
        {
            _gameNode.theApp.NetLogInfo("ResolveAirToX.CalcResults calling SetSquadronLists");
            SetSquadronLists();
        }

        protected virtual void DisplayResults(GameTime gameTime)
        {
            // Each frame advances the current incremental; when none remain, the state changes to
            // Complete, and that work runs on the next Update.
            Incremental incr = GetSubStep();
            if (incr != null)
            {
                incr.Update(gameTime);
            }
            else
            {
                _updateState = UpdateState.Complete;
            }
        }


        protected virtual void Wrapup()
        {
        }
    }
}
