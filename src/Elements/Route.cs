/*
 * Models a sea route between two named locations, with a distance, plus a routelist container for
 * routes. The distance is kept in nmDistance, filled from the "distance" attribute, while from and
 * to stay as plain attributes. After loading, PostProcess looks up both ends in the game's
 * location list and registers the route on each of them, so travel runs both ways. The XML and
 * binary writers emit from, to and distance after the base attributes, and the binary reader takes
 * them back in that same order.
 */
using System;
using System.IO;
using System.Xml;

namespace WPPXNA.Elements
{
    public class Route : Element
    {
        public uint nmDistance;
        public Route()
            : base("route")
        {
        }
        #region public methods

        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            // Parsed with UInt32.Parse, so a non-numeric or negative value throws instead of
            // leaving the distance at zero.
            if (ciCompare.Compare(AttrName, "distance") == 0)
            {
                nmDistance = UInt32.Parse(AttrValue);
            }

        }
        #region Read, Write
        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "from", GetAttribute("from"));
            WriteAttributeNameValue(writer, "to", GetAttribute("to"));
            WriteAttributeNameValue(writer, "distance", nmDistance.ToString());
        }
        /// <summary>
        /// this is an over-ride so that we can control the serialization of our attributes in our class
        /// </summary>
        /// <param name="writer">the binary writer that will save us</param>
        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write(GetAttribute("from"));
            writer.Write(GetAttribute("to"));
            // Written in 16 bits, so only distances up to 65535 survive a binary round trip
            // unchanged.
            writer.Write((UInt16)this.nmDistance);
        }
        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            // The field order must match WriteAttributes(BinaryWriter) exactly: from, to, then a
            // UInt16 distance.
            SetAttribute("from", reader.ReadString());
            SetAttribute("to", reader.ReadString());
            this.nmDistance = reader.ReadUInt16();
        }
        #endregion

        /// <summary>
        /// Links are added only when the root game node, its location list and both named ends are
        /// all found; otherwise the route adds nothing. The links are added before base.PostProcess
        /// runs.
        /// </summary>
        public override void PostProcess()
        {
            GameNode gn = GetRootAsGameNode();
            if (gn != null)
            {
                LocationList locList = gn.GetLocationList();
                if (locList != null)
                {
                    Location locFrom = locList.GetLocationByName(From());
                    Location locTo = locList.GetLocationByName(To());
                    if (locFrom != null && locTo != null)
                    {
                        locFrom.AddSeaRoute(locTo, this.nmDistance);
                        locTo.AddSeaRoute(locFrom, this.nmDistance);
                    }
                }
            }
            base.PostProcess();
        }

        public string From()
        {
            return GetAttribute("from");
        }
        public string To()
        {
            return GetAttribute("to");
        }
        #endregion
    }

    public class RouteList : Element
    {
        public RouteList()
            : base("routelist")
        {
        }
    }
}
