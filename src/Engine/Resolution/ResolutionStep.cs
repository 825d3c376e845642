using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// Base of every turn-resolution step. GameNode keeps the pending steps on a stack and polls
    /// the current one every frame until IsComplete is set.
    /// </summary>
    public class ResolutionStep : Element
    {
        protected GameNode _gameNode;
        /// <summary>The location the step resolves; null for WrapTurn.</summary>
        public Location _location;
        protected uint _dayOfAction;
        protected bool bFirstUpdate = true;
        protected bool _setDistanceOfAttackers;
        protected bool bBattleListSet;
        /// <summary>Animation sub-steps, played in the order they are queued.</summary>
        protected Queue<Incremental> _subStepQueue = new Queue<Incremental>();
        protected Incremental _curSubStep;
        private string _locName;
        private bool _isComplete;
        private bool _isWaiting;
        private uint _netSeqID;
        private bool _animationOn = true;

        public ResolutionStep(string tagType) : base(tagType)
        {
        }

        public ResolutionStep(string tagType, GameNode gameNode, Location loc, uint dayOfAction) : base(tagType)
        {
            _gameNode = gameNode;
            _location = loc;
            _dayOfAction = dayOfAction;
        }

        /// <summary>Set once the step has finished; GameNode then moves on to the next step.</summary>
        public bool IsComplete
        {
            get { return _isComplete; }
            protected set { _isComplete = value; }
        }

        /// <summary>A waiting step is not updated (net pause).</summary>
        public bool IsWaiting
        {
            get { return _isWaiting; }
            set { _isWaiting = value; }
        }

        /// <summary>Sequence id of a step sent to a net client.</summary>
        public uint NetSeqID
        {
            get { return _netSeqID; }
            protected set { _netSeqID = value; }
        }

        /// <summary>Turning animation off affects the sub-steps still to come.</summary>
        public bool AnimationOn
        {
            get { return _animationOn; }
            set { _animationOn = value; }
        }

        protected bool IsNetGame { get { return _gameNode.theApp != null && _gameNode.theApp.IsNetGame; } }
        protected bool IsNetHost { get { return _gameNode.theApp != null && _gameNode.theApp.IsNetHost; } }
        protected bool IsNetClient { get { return _gameNode.theApp != null && _gameNode.theApp.IsNetClient; } }

        /// <summary>The location's board as air strike panel, or null.</summary>
        public AirStrikePanel ASP { get { return _location == null ? null : _location._battleBoard as AirStrikePanel; } }
        /// <summary>The location's board as surface action board, or null.</summary>
        public SurfaceActionBoard SAB { get { return _location == null ? null : _location.SAB; } }
        protected BattleBoard _battleBoard { get { return _location == null ? null : _location._battleBoard; } }

        /// <summary>
        /// Base step does nothing and finishes at once.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            TimerUpdate();
            MarkComplete();
        }

        /// <summary>
        /// Profiling hook the steps call first in Update; the time counters it served (WPP) are
        /// read nowhere, so it does nothing.
        /// </summary>
        protected void TimerUpdate()
        {
        }

        /// <summary>
        /// Finishes the step. Queued animations are ended early first, so that skipped sub-steps
        /// still apply their damage.
        /// </summary>
        public virtual void MarkComplete()
        {
            if (_curSubStep != null && !_curSubStep.IsComplete)
            {
                _curSubStep.EarlyExit();
            }

            while (_subStepQueue.Count > 0)
            {
                _subStepQueue.Dequeue().EarlyExit();
            }

            _curSubStep = null;
            IsComplete = true;
        }

        /// <summary>
        /// Puts the location's battle board on screen. With bInitialize (battle start) the board
        /// is (re)initialized even when it is already current.
        /// </summary>
        protected void ShowBattleBoard(bool bInitialize)
        {
            BattleBoard board = _battleBoard;
            WPP app = _gameNode.theApp;
            if (board == null || app == null)
            {
                return;
            }

            if (app.CurrentState() != board)
            {
                app.SetCurrentState(board);
            }
            else if (!bInitialize)
            {
                return;
            }

            board.Initialize();
        }

        /// <summary>Blocks player input on the board while the step resolves by itself.</summary>
        protected void FreezeBattleBoardInput()
        {
            if (_battleBoard != null)
            {
                _battleBoard.FreezeInput();
            }
        }

        protected void UnfreezeBattleBoardInput()
        {
            if (_battleBoard != null)
            {
                _battleBoard.UnfreezeInput();
            }
        }

        /// <summary>
        /// Every ship present takes its pending damage, then the sunk ships of both sides are
        /// taken out (CheckForSunkenShips).
        /// </summary>
        protected void ApplyPendingDamageAndRemoveSunk()
        {
            foreach (Ship s in _location.AlliedShipsPresent)
            {
                s.ApplyAllPendingDamage();
            }

            foreach (Ship s in _location.JapaneseShipsPresent)
            {
                s.ApplyAllPendingDamage();
            }

            CheckForSunkenShips(sides.Allies);
            CheckForSunkenShips(sides.Japan);
        }

        /// <summary>
        /// Takes the sunk ships of one side out of the location's present list, plays the sunk
        /// sound when any went down, and clears the location's sunk flag.
        /// </summary>
        protected void CheckForSunkenShips(sides side)
        {
            IList<Ship> present = _location.ShipsPresentForSide(side);
            List<Ship> sunk = new List<Ship>();
            foreach (Ship s in present)
            {
                if (s.IsSunk)
                {
                    sunk.Add(s);
                }
            }

            foreach (Ship s in sunk)
            {
                present.Remove(s);
            }

            _location.ShipsSunkThisRound = false;
            if (sunk.Count == 0)
            {
                return;
            }

            if (_gameNode.theApp != null)
            {
                _gameNode.theApp.PlayCue(WPP.AudioCues.Sunk);
            }

            if (_battleBoard != null)
            {
                _battleBoard.UpdateShipGrids();
            }
        }

        /// <summary>
        /// True while the location's action goes on tomorrow: days remain, and attackers are still
        /// present, have not withdrawn and have not finished their raid. Called before WrapDay
        /// advances DaysOfAction; has no side effects.
        /// </summary>
        public virtual bool MoreCombatTomorrow()
        {
            return _location.DaysOfAction < _location.MaxDaysOfAction
                && _location.AttackerForcesPresent() != Location.ForcesPresent.none
                && _location.AttackerActionDecision != Location.ActionDecision.withdraw
                && !_location.RaidComplete;
        }

        /// <summary>Net client: the host's answer to MoreCombatTomorrow (ResolveWrapSAB keeps it).</summary>
        public virtual void SetMoreCombatTomorrow(bool bMore)
        {
        }

        /// <summary>Net play: the other player's close/hold/withdraw decision.</summary>
        public virtual void SetNetworkActionDecision(Location.ActionDecision ad)
        {
        }

        /// <summary>Net client: moves on to the next state of the step when the host says so.</summary>
        public virtual void ClientGotoNextUpdateState()
        {
        }

        /// <summary>The board's skip command: the step's animations are cut short.</summary>
        public virtual void SkipAnimation()
        {
        }

        /// <summary>Net client: the host's battles for this step (seqID was matched by GameNode.GetClientResStep).</summary>
        public bool SetClientBattleList(BattleList battleList, uint seqID)
        {
            return battleList != null && InternalSetClientBattleList(battleList);
        }

        protected virtual bool InternalSetClientBattleList(BattleList battleList)
        {
            return false;
        }

        /// <summary>Net client: drops the battles before the host's are received.</summary>
        public virtual void ClearBattleList()
        {
        }

        protected virtual IList<Battle> GetBattleList()
        {
            return null;
        }

        /// <summary>Adds one battle and queues its animation.</summary>
        public virtual void AddBattle(Battle battle)
        {
        }

        /// <summary>Shows a step received from the other side from this side's view.</summary>
        public virtual void FlipSides()
        {
        }

        /// <summary>
        /// The sub-step now running, or the next queued one once it is complete; null when none
        /// is left.
        /// </summary>
        protected Incremental GetSubStep()
        {
            if (_curSubStep == null || _curSubStep.IsComplete)
            {
                _curSubStep = _subStepQueue.Count > 0 ? _subStepQueue.Dequeue() : null;
            }

            return _curSubStep;
        }

        /// <summary>Reads location (the base name), _dayOfAction and NetSeqID.</summary>
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            if (ciCompare.Compare(AttrName, "location") == 0)
            {
                _locName = AttrValue;
            }
            else if (ciCompare.Compare(AttrName, "_dayOfAction") == 0)
            {
                _dayOfAction = uint.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "NetSeqID") == 0)
            {
                NetSeqID = uint.Parse(AttrValue);
            }
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            if (_location != null)
            {
                WriteAttributeNameValue(writer, "location", _location.name);
            }

            WriteAttributeNameValue(writer, "_dayOfAction", _dayOfAction.ToString());
            WriteAttributeNameValue(writer, "NetSeqID", NetSeqID.ToString());
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write(_location == null ? "" : _location.name);
            writer.Write(_dayOfAction);
            writer.Write(NetSeqID);
            writer.Write(_setDistanceOfAttackers);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            _locName = reader.ReadString();
            _dayOfAction = reader.ReadUInt32();
            NetSeqID = reader.ReadUInt32();
            _setDistanceOfAttackers = reader.ReadBoolean();
        }

        /// <summary>
        /// After a load: links the step to its game and resolves the saved location name.
        /// </summary>
        public override void PostProcess()
        {
            base.PostProcess();
            GameNode root = GetRootAsGameNode();
            if (root != null)
            {
                _gameNode = root;
                if (!string.IsNullOrEmpty(_locName))
                {
                    _location = root.GetLocationList().GetLocationByName(_locName);
                }
            }
        }
    }
}
