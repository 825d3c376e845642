using System;
using System.IO;
using System.Xml;

using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// Base battle record, sent from server to client as XML or as binary.
    /// </summary>
    public class Battle : Element
    {
        public Battle(string battletype)
            : base(battletype)
        {

        }

        // place holder, only subclasses will have to worry about this
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            // nothing..
        }

        public virtual void PostProcess(ResolutionStep resStep)
        {
            // override to be notified that this battle was processed on the client
            // from a resolution step
        }

        protected override void WriteAttributeNameValue(XmlWriter writer, string AttrName, string AttrValue)
        {
            writer.WriteStartAttribute(AttrName);
            writer.WriteValue(AttrValue);
            writer.WriteEndAttribute();
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            // The XML form writes only attributes, so subclass fields travel as attributes, not as
            // child nodes.
            WriteAttributeNameValue(writer, "tagtype", tag);
        }

        public override void WriteNode(XmlWriter writer)
        {
            writer.WriteStartElement(tag);
            WriteAttributes(writer);
            writer.WriteEndElement();
        }

        public override void WriteNode(BinaryWriter writer)
        {
            // The binary form starts with a ushort tag id, which the reader uses to choose the
            // type.
            ushort id = (ushort)LookupTag(tag);
            writer.Write(id);
            WriteAttributes(writer);
            WriteChildren(writer);
        }

        // serializes object immediately, rather than having to write it to the network to accomplish this.
        public virtual bool WriteToStream(System.IO.MemoryStream stream)
        {
            bool bret = false;

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            settings.NewLineOnAttributes = true;

            // The writer is closed after use, which may also close the caller's MemoryStream.
            XmlWriter writer = XmlWriter.Create(stream, settings);

            if (writer != null)
            {
                WriteNode(writer);
                writer.Flush();
                writer.Close();
                bret = true;
            }
            return bret;
        }
    }

    /// <summary>
    /// Result of one air squadron attacking one base or ship. Objects are sent as IDs and looked up
    /// again on the client in PostProcess.
    /// </summary>
    public class AtSBattle : Battle
    {
        public uint AttackerLoses;
        public uint DefenderDamage; // represents the total amount applied - possible to have > then the max hits a CV is allowed to take

        public AirSquadronElement Attacker; // to be read in later... assigned on client from resolveTask

        // defender is held elsewhere so no dependency on client/server data structures
        public bool DefenderTop;   // true means its the upper portion of the subtask force that is the defender
        public MoveEffect meAttacker;
        public MoveEffect AttackerLossesMove;
        public MoveEffect DefenderLosesMove;
        public AircraftButton _attackerButton;  // the top button that is displaying the attacker, created in the incrementals
        public Location TargetBase; // We don't target subTaskForces like in TFD, so this will always be a location
        public Ship TargetShip;	    // the ship that is to be attacked

        // into how many torpedo and bomb hits the damage translates into
        public uint TorpedoHits;
        public uint BombHits;


        // IDs to be read in from the network so we can lookup the corresponding data on the client
        protected uint AttackerID;
        protected uint NumAttackerAC;
        protected uint DefenderID;
        /// <summary>
        /// ID 0 means "none" both when written and when read back.
        /// </summary>
        protected bool DefenderIsShip;

        public AtSBattle() : base("ATS")
        {
            AttackerLoses = 0;
            DefenderDamage = 0;
        }

        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            if (ciCompare.Compare(AttrName, "Attacker") == 0)
            {
                AttackerID = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "NumAttackerAC") == 0)
            {
                NumAttackerAC = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "Defender") == 0)
            {
                DefenderID = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "DefenderIsShip") == 0)
            {
                DefenderIsShip = Boolean.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "AttackerLoses") == 0)
            {
                AttackerLoses = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "DefenderDamage") == 0)
            {
                DefenderDamage = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "TorpedoHits") == 0)
            {
                TorpedoHits = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "BombHits") == 0)
            {
                BombHits = UInt32.Parse(AttrValue);
            }
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            if (Attacker != null)
            {
                WriteAttributeNameValue(writer, "Attacker", Attacker._parentAirSquadron.ID.ToString());
                WriteAttributeNameValue(writer, "NumAttackerAC", Attacker._numPlanes.ToString());
            }
            if (TargetBase != null)
            {
                WriteAttributeNameValue(writer, "Defender", TargetBase.ID.ToString());
                WriteAttributeNameValue(writer, "DefenderIsShip", "false");
            }
            else if (TargetShip != null)
            {
                WriteAttributeNameValue(writer, "Defender", TargetShip.ID.ToString());
                WriteAttributeNameValue(writer, "DefenderIsShip", "true");

            }
            WriteAttributeNameValue(writer, "AttackerLoses", AttackerLoses.ToString());

            WriteAttributeNameValue(writer, "DefenderDamage", DefenderDamage.ToString());
            
            WriteAttributeNameValue(writer, "TorpedoHits", TorpedoHits.ToString());
            
            WriteAttributeNameValue(writer, "BombHits", BombHits.ToString());
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            if ( Attacker != null )
            {
                // IDs, plane counts, losses, damage and hits are cut to 16 bits; values above
                // 65535 wrap around.
                writer.Write((UInt16)Attacker._parentAirSquadron.ID);
                writer.Write((UInt16)Attacker._numPlanes);
            }
            else
            {
                // Zeros take the place of missing objects, so the field layout stays fixed for
                // ReadAttributes.
                writer.Write((UInt16)0);
                writer.Write((UInt16)0);
            }
            if (TargetBase != null)
            {
                writer.Write((UInt16)TargetBase.ID);
                writer.Write(false);
            }
            else if (TargetShip != null)
            {
                writer.Write((UInt16)TargetShip.ID);
                writer.Write(true);

            }
            else
            {
                writer.Write((UInt16)0);
                writer.Write(false);
            }

            writer.Write((UInt16)AttackerLoses);

            writer.Write((UInt16)DefenderDamage);

            writer.Write((UInt16)TorpedoHits);
            writer.Write((UInt16)BombHits);
        }

       protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            AttackerID = reader.ReadUInt16();
            NumAttackerAC = reader.ReadUInt16();
            DefenderID = reader.ReadUInt16();
            DefenderIsShip = reader.ReadBoolean();
            AttackerLoses = reader.ReadUInt16();
            DefenderDamage = reader.ReadUInt16();
            TorpedoHits = reader.ReadUInt16();
            BombHits = reader.ReadUInt16();
        }

       // these routines are to be called when a client gets an AtSBattle object
       // and needs to find the AST and TFE correpsonding to its ID (locations are not
       // fleshed out into id's)
       public override void PostProcess(ResolutionStep resStep)
       {
           if (resStep is ResolveAirToSurface)
           {
               ResolveAirToSurface ras = resStep as ResolveAirToSurface;
               
               // If the attacker ID is not in _Strike, Attacker stays null and no AA losses are
               // applied.
               if (ras._Strike != null && AttackerID != 0)
               {
                   foreach (AirSquadron attacker in ras._Strike)
                   {
                       if (attacker.ID == AttackerID)
                       {
                           // we create a new instance of the AirSquadronElement so as to not disturb the
                           // existing airSquadronElements which are maintained by the model
                           Attacker = ras.CreateAirSquadronElementForAttack(attacker, NumAttackerAC);
                           // Losses are added as pending and only applied later, in
                           // ApplyAADamageToAttacker.
                           Attacker.PendingLosses += this.AttackerLoses;
                           break;
                       }
                   }
               }
               if (DefenderID != 0)
               {
                   // A ship defender is only resolved from a ResolveAirToShip step; any other case
                   // uses the step's location as the target base.
                   if (DefenderIsShip && resStep is ResolveAirToShip)
                   {
                       ResolveAirToShip rash = resStep as ResolveAirToShip;
                       if (rash.targets != null)
                       {
                           foreach (Ship target in rash.targets)
                           {
                               if (target.ID == DefenderID)
                               {
                                   TargetShip = target;
                                   break;
                               }
                           }
                       }
                   }
                   else
                   {
                       TargetBase = ras._location;
                   }
                   // The defender is the half opposite the striking half, so the two movers go in
                   // opposite directions.
                   DefenderTop = !ras._bUpperStrike; // we want the defending mover to move in the opposite direction as the TF, so we attack the have the opposite value as the one getting
                                                    // attacked
               }
           }
       }

        public bool TargetStillExists()
        {
            // With no ship target this is always true, so base attacks always count as still
            // existing.
            return TargetShip == null || !TargetShip.WillBeSunk; // not sunk in real life, but will be in incrementals
        }

        // provides the client with the interface to use to update the ships going under damage so that the DamageRecap can be updated
        public void ApplyDamageToShip()
        {
            TargetShip.ApplyDamage(DefenderDamage);
            TargetShip.TorpedoHits += TorpedoHits;
            TargetShip.BombHits += BombHits;

            if (TargetShip.DisplayButton != null)
            {
                TargetShip.ShowDamageRecap = true;
                TargetShip.DisplayButton.UpdateDamageRecapDisplay();
                TargetShip.DisplayButton.UpdateDisplay();
            }
            if (TargetShip._battleLink != null)
            {
                TargetShip._battleLink._numBombHits += (int)BombHits;
                TargetShip._battleLink._numTorpHits += (int)TorpedoHits;
            }
        }

        // applies the results of fighting an air battle with a subtask. The results are
        // damage/sinking of the targeted ship
        public void ApplyDamageToTarget()
        {
            if (TargetShip != null)
            {
                ApplyDamageToShip();
            }
        }

        public void ApplyAADamageToAttacker()
        {
            if ( Attacker != null )
            {
                Attacker.TakeLosses();
                Attacker.ApplyLosesToParent();
            }
        }
    }
}
