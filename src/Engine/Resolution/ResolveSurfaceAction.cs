using System;
using System.IO;
using System.Xml;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// One round of surface action (the night fight): the surface action board comes up and the
    /// player picks close, hold or withdraw. Completing it queues the AI's plan, the gunnery and
    /// the round's wrap-up.
    /// </summary>
    public class ResolveSurfaceAction : ResolveWithStateChange
    {
        protected int _roundNumber;
        protected bool _IJNTorpedoesFired;

        public ResolveSurfaceAction() : base("ResolveSurfaceAction")
        {
        }

        /// <summary>roundNumber starts at 1; ijnTorpedoesFired records the battle's one IJN torpedo attack.</summary>
        public ResolveSurfaceAction(GameNode gameNode, Location loc, uint dayOfAction, int roundNumber, bool ijnTorpedoesFired)
            : base("ResolveSurfaceAction", gameNode, loc, dayOfAction)
        {
            _roundNumber = roundNumber;
            _IJNTorpedoesFired = ijnTorpedoesFired;
        }

        /// <summary>Reads _roundNumber and _IJNTorpedoesFired.</summary>
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            if (ciCompare.Compare(AttrName, "_roundNumber") == 0)
            {
                _roundNumber = int.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "_IJNTorpedoesFired") == 0)
            {
                _IJNTorpedoesFired = bool.Parse(AttrValue);
            }
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "_roundNumber", _roundNumber.ToString());
            WriteAttributeNameValue(writer, "_IJNTorpedoesFired", _IJNTorpedoesFired.ToString());
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write((Int16)_roundNumber);
            writer.Write(_IJNTorpedoesFired);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            _roundNumber = reader.ReadInt16();
            _IJNTorpedoesFired = reader.ReadBoolean();
        }

        /// <summary>
        /// Sets up the board for the round; the player's decision on it completes the step. A
        /// round with one side gone ends at once, with nothing queued.
        /// </summary>
        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
            if (!IsSurfaceForce(_location.AttackerForcesPresent()) || !IsSurfaceForce(_location.DefenderForcesPresent()))
            {
                IsComplete = true;
                return;
            }
            _location.EnsureSAB(_gameNode.theApp);
            _battleBoard.InvokingStep = this;
            SetOddsMessage();
        }

        private static bool IsSurfaceForce(Location.ForcesPresent fp)
        {
            return fp == Location.ForcesPresent.CBA || fp == Location.ForcesPresent.Surface;
        }

        /// <summary>The round's wrap-up goes beneath the AI's plan, which queues the gunnery.</summary>
        public override void MarkComplete()
        {
            if (!IsComplete)
            {
                _gameNode.PushResolutionStep(new ResolveWrapSAB(_gameNode, _location, _dayOfAction, _roundNumber, _IJNTorpedoesFired));
                _gameNode.PushResolutionStep(new AIPlanSAB(_gameNode, _location, _dayOfAction));
                base.MarkComplete();
            }
        }

        /// <summary>The board is up: the ships present enter the battle and its report.</summary>
        public override void ChangeState()
        {
            base.ChangeState();
            _gameNode.JoinBattleReport(_location);
        }
    }
}
