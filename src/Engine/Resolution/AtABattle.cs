/*
 * Records one air-to-air fight between two squadrons: the attacker, the defender, and how many
 * planes each side lost. ResolveAirtoAir builds it with live squadrons and calls CalcResults,
 * which rolls two or three rounds with the shared Random and adds each round's kills to the
 * squadrons' PendingLosses. The battle can be written as XML attributes or in binary form, but
 * reading either back gives only squadron IDs. PostProcess later turns those IDs into squadron
 * references by searching the strike and CAP lists of a ResolveAirtoAir step, using _defenderIsCAP
 * to pick which list holds which side.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class AtABattle : Battle
    {
        public AirSquadron Attacker;
        public AirSquadron Defender;
        /// <summary>
        /// These counts add up over all rounds of CalcResults. ResolveBattle caps each one at the
        /// opposing plane count of the round in progress.
        /// </summary>
        public uint AttackersDestroyed;
        public uint DefendersDestroyed;
        /// <summary>
        /// Set only when restoring. A value of 0 means no squadron was saved, and PostProcess then
        /// leaves the reference unset.
        /// </summary>
        protected uint AttackerID;
        protected uint DefenderID;
        /// <summary>
        /// True means the attacker is looked up in the strike list and the defender in the CAP
        /// list; false swaps the two lists. ResolveAirtoAir passes true for fighter-versus-fighter
        /// battles and false for CAP fighters intercepting bombers.
        /// </summary>
        protected bool _defenderIsCAP;
        private WPP _theApp;

        /// <summary>
        /// Leaves both squadrons null. SetAttribute or ReadAttributes then supply only IDs, and
        /// PostProcess resolves them into squadrons.
        /// </summary>
        public AtABattle() : base("ATA")
        {
        }

        public AtABattle(AirSquadron attacker, AirSquadron defender, bool bDefenderIsCAP, WPP theApp) : base("ATA")
        {
            Attacker = attacker;
            Defender = defender;
            AttackersDestroyed = 0;
            DefendersDestroyed = 0;
            _defenderIsCAP = bDefenderIsCAP;
            _theApp = theApp;
        }

        /// <summary>
        /// The base handles its own attributes first, and names then match case-insensitively
        /// through ciCompare. uint.Parse and bool.Parse throw on malformed values.
        /// </summary>
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            if (ciCompare.Compare(AttrName, "Attacker") == 0)
                AttackerID = uint.Parse(AttrValue);
            else if (ciCompare.Compare(AttrName, "Defender") == 0)
                DefenderID = uint.Parse(AttrValue);
            else if (ciCompare.Compare(AttrName, "AttackersDestroyed") == 0)
                AttackersDestroyed = uint.Parse(AttrValue);
            else if (ciCompare.Compare(AttrName, "DefendersDestroyed") == 0)
                DefendersDestroyed = uint.Parse(AttrValue);
            else if (ciCompare.Compare(AttrName, "_defenderIsCAP") == 0) _defenderIsCAP = bool.Parse(AttrValue);
        }

        /// <summary>
        /// A null squadron is left out here. After loading, its ID therefore stays 0, and
        /// PostProcess skips it.
        /// </summary>
        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            if (Attacker != null)
                WriteAttributeNameValue(writer, "Attacker", Attacker.ID.ToString());
            if (Defender != null)
                WriteAttributeNameValue(writer, "Defender", Defender.ID.ToString());
            WriteAttributeNameValue(writer, "AttackersDestroyed", AttackersDestroyed.ToString());
            WriteAttributeNameValue(writer, "DefendersDestroyed", DefendersDestroyed.ToString());
            WriteAttributeNameValue(writer, "_defenderIsCAP", _defenderIsCAP.ToString());
        }

        #region Save / Restore

        /// <summary>
        /// Field order must match ReadAttributes exactly. IDs and loss counts are cast to ushort,
        /// so values above 65535 wrap, and a missing squadron is written as 0.
        /// </summary>
        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            if (Attacker != null)
                writer.Write((ushort) Attacker.ID);
            else
                writer.Write((ushort) 0);
            if (Defender != null)
                writer.Write((ushort) Defender.ID);
            else
                writer.Write((ushort) 0);
            writer.Write((ushort) AttackersDestroyed);
            writer.Write((ushort) DefendersDestroyed);
            writer.Write(_defenderIsCAP);
        }


        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            AttackerID = reader.ReadUInt16();
            DefenderID = reader.ReadUInt16();
            AttackersDestroyed = reader.ReadUInt16();
            DefendersDestroyed = reader.ReadUInt16();
            _defenderIsCAP = reader.ReadBoolean();
        }

        #endregion

        /// <summary>
        /// Step types other than ResolveAirtoAir are ignored. Each ID is matched against the list
        /// chosen by _defenderIsCAP. If no squadron in that list has the ID, the reference keeps
        /// its previous value.
        /// </summary>
        public override void PostProcess(ResolutionStep resStep)
        {
            if (resStep is ResolveAirtoAir)
            {
                ResolveAirtoAir raa = resStep as ResolveAirtoAir;
                IList<AirSquadron> attackerList;
                IList<AirSquadron> defenderList;
                if (_defenderIsCAP)
                {
                    attackerList = raa._Strike;
                    defenderList = raa._CAP;
                }
                else
                {
                    attackerList = raa._CAP;
                    defenderList = raa._Strike;
                }

                if (attackerList != null && AttackerID != 0)
                    foreach (AirSquadron attacker in attackerList)
                        if (attacker.ID == AttackerID)
                        {
                            Attacker = attacker;
                            break;
                        }
                if (defenderList != null && DefenderID != 0)
                    foreach (AirSquadron defender in defenderList)
                        if (defender.ID == DefenderID)
                        {
                            Defender = defender;
                            break;
                        }
            }
        }

        /// <summary>
        /// Runs two rounds, plus a third when the defender is a torpedo bomber. Attacker and
        /// Defender must both be set first.
        /// </summary>
        public void CalcResults(Random rand)
        {
            ResolveBattle(rand);
            ResolveBattle(rand);
            if (Defender._type == AirSquadron.type.TorpedoBomber)
                ResolveBattle(rand);
        }

        /// <summary>
        /// A round is skipped when either side has no effective planes. Each attacking plane scores
        /// a kill with probability attack/defense. For example, attack 3 against defense 6 gives
        /// 0.5, so 8 planes score about 4 kills. A ratio above 1 makes every roll succeed.
        /// </summary>
        private void ResolveBattle(Random rand)
        {
            uint attackerPlanes = Attacker.NumEffectivePlanes;
            // Both counts are read once at the start of the round, so kills from the first loop do
            // not reduce the return fire in the second loop.
            uint defensePlanes = Defender.NumEffectivePlanes;
            if (attackerPlanes > 0 && defensePlanes > 0)
            {
                uint attackersBefore = AttackersDestroyed;
                uint defendersBefore = DefendersDestroyed;
                double attackerPortion = ((double) Attacker._attack/Defender._defense);
                double defenderPortion = ((double) Defender._attack/Attacker._defense);
                // Kills stop once DefendersDestroyed reaches defensePlanes. The running total
                // therefore never exceeds this round's defending plane count.
                for (int i = 0; i < attackerPlanes; i++)
                    if (rand.NextDouble() <= attackerPortion)
                        if (DefendersDestroyed < defensePlanes)
                            DefendersDestroyed++;
                // Only as many defenders fire back as there are attackers. With 10 defenders and 4
                // attackers, four rolls are made.
                for (int i = 0; i < Math.Min(defensePlanes, attackerPlanes); i++)
                    if (rand.NextDouble() <= defenderPortion)
                        if (AttackersDestroyed < attackerPlanes)
                            AttackersDestroyed++;
                // Only this round's kills are added, so 2 kills in round 1 and 1 more in round 2
                // add 3 pending losses.
                Attacker.PendingLosses += AttackersDestroyed - attackersBefore;
                Defender.PendingLosses += DefendersDestroyed - defendersBefore;
            }
        }
    }
}
