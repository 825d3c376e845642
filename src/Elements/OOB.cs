using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace WPPXNA.Elements
{
    /// <summary>
    /// Order of battle of one side (tag "oob"): every ship of the side (afloat, sunk or still
    /// to come) and its task forces are children of it.
    /// </summary>
    public class OOB : Element
    {
        public List<TaskForce> taskForces = new List<TaskForce>();
        public bool DissallowOffensiveMissions;
        /// <summary>Patrol strength (sum of AIShipValue) a base with a patrol requirement needs.</summary>
        public double RequiredPatrolValue;

        public OOB()
            : base("oob")
        {
        }

        /// <summary>Task force children are also listed in taskForces.</summary>
        public override void AddChild(Element child)
        {
            base.AddChild(child);
            TaskForce tf = child as TaskForce;
            if (tf != null && !taskForces.Contains(tf))
            {
                taskForces.Add(tf);
            }
        }

        public override void RemoveChild(Element child)
        {
            base.RemoveChild(child);
            TaskForce tf = child as TaskForce;
            if (tf != null)
            {
                taskForces.Remove(tf);
            }
        }

        /// <summary>A new empty task force of this side at loc heading for dest, named "TF n" with the lowest free n.</summary>
        public TaskForce CreateTF(Location loc, Location dest)
        {
            TaskForce tf = new TaskForce();
            tf.side = side;
            int n = 1;
            while (HasTaskForceNamed("TF " + n))
            {
                n++;
            }

            tf.name = "TF " + n;
            tf.DissallowOffensiveMissions = DissallowOffensiveMissions;
            GameNode gn = GetRootAsGameNode();
            if (gn != null)
            {
                tf.ID = gn.NextElementID();
            }

            AddChild(tf);
            tf.location = loc;
            tf.destination = dest;
            return tf;
        }

        /// <summary>True when a task force among the children has the name.</summary>
        private bool HasTaskForceNamed(string tfName)
        {
            foreach (Element e in children)
            {
                if (e is TaskForce && e.name == tfName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>A new unnamed ship of this side arriving on turn at port ("" = the side's home port).</summary>
        protected Ship AddFutureShip(Ship.type t, string port, uint turn)
        {
            Ship s = new Ship();
            s.SetAttribute("type", t.ToString());
            s.SetAttribute("arrives", turn.ToString());
            if (!string.IsNullOrEmpty(port))
            {
                s.SetAttribute("port", port);
            }

            s.side = side;
            s.Nationality = side == sides.Japan ? nationality.IJN : nationality.USN;
            GameNode gn = GetRootAsGameNode();
            if (gn != null)
            {
                s.ID = gn.NextElementID();
            }

            AddChild(s);
            s.PostProcess();
            if (gn != null)
            {
                gn.AddReinforcement(s);
            }

            return s;
        }

        /// <summary>Schedules one cargo ship (AK) to arrive at the home port on turn.</summary>
        public void AddAK(uint turn)
        {
            AddFutureShip(Ship.type.AK, "", turn);
        }

        /// <summary>Schedules a replacement LST that takes the lost LST's name; it arrives at the home port.</summary>
        public void AddFutureLST(string name, uint turn)
        {
            Ship s = AddFutureShip(Ship.type.LST, "", turn);
            s.name = name;
        }

        /// <summary>Schedules an extra LST; an empty name is filled in when it arrives (FinalizeName).</summary>
        public void AddEmergencyLST(string name, uint turn)
        {
            Ship s = AddFutureShip(Ship.type.LST, "", turn);
            if (!string.IsNullOrEmpty(name))
            {
                s.name = name;
            }
        }

        /// <summary>
        /// The required patrol is a tenth of the AI value of the side's warships in play, and at
        /// least one cruiser's worth (the value of a CA).
        /// </summary>
        public void CalcRequiredPatrolValue()
        {
            double total = 0;
            GameNode gn = GetRootAsGameNode();
            uint turn = gn != null ? gn.turn : 1;
            Ship cruiser = new Ship();
            cruiser.SetAttribute("type", "CA");
            foreach (Element e in children)
            {
                Ship s = e as Ship;
                if (s != null && s.IsInPlay(turn) && s.Type != Ship.type.LST && s.Type != Ship.type.AK)
                {
                    total += s.AIValue;
                }
            }
            RequiredPatrolValue = Math.Max(cruiser.AIValue, total / 10);
        }

        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            if (ciCompare.Compare(AttrName, "DissallowOffensiveMissions") == 0)
            {
                DissallowOffensiveMissions = Boolean.Parse(AttrValue);
            }
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "DissallowOffensiveMissions", DissallowOffensiveMissions.ToString());
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write(DissallowOffensiveMissions);
            writer.Write(RequiredPatrolValue);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            DissallowOffensiveMissions = reader.ReadBoolean();
            RequiredPatrolValue = reader.ReadDouble();
        }
    }
}
