/*
 * Builds trees of game elements from XML or from a binary stream. MakeElement turns a tag name
 * into a fresh element instance, or null for an unknown name, and all the parsing paths go through
 * it. For XML, each recognized start tag becomes an element: its attributes are copied in, and it
 * is attached as a child of the innermost element still open on a stack. Unknown tags are passed
 * over, and the first element created is returned as the root. The reader, stack and root live in
 * instance fields shared by the helper methods, so each entry point sets them up before reading.
 * The partial parses stop at the first recognized element, and the binary path reads a 16-bit tag
 * code and lets the element read the rest.
 */
namespace WPPXNA.Parser
{
    public class TagFactory
    {
        /// <summary>
        /// Compare returns 0 when two strings are equal ignoring case under the current culture.
        /// Both tag lookup and end-tag matching use this comparer, so "Ship" and "SHIP" are treated
        /// alike.
        /// </summary>
        protected System.Collections.CaseInsensitiveComparer ciC = new System.Collections.CaseInsensitiveComparer();

        public WPPXNA.Elements.Element MakeElement(System.String tag)
        {
            // Stays null when no name matches, which tells every caller to skip the node.
            WPPXNA.Elements.Element e = null;

            // the order of these if's determines the lookup order, so use higher
            // probability first to speed things up
            if (ciC.Compare("ship", tag) == 0)
            {
                e = new WPPXNA.Elements.Ship();
            }
            else
            {
                if (ciC.Compare("route", tag) == 0)
                {
                    e = new WPPXNA.Elements.Route();
                }
                else
                {
                    if (ciC.Compare("location", tag) == 0)
                    {
                        e = new WPPXNA.Elements.Location();
                    }
                    else
                    {
                        if (ciC.Compare("taskforce", tag) == 0)
                        {
                            e = new WPPXNA.Elements.TaskForce();
                        }
                        else
                        {
                            if (ciC.Compare("oob", tag) == 0)
                            {
                                e = new WPPXNA.Elements.OOB();
                            }
                            else
                            {
                                if (ciC.Compare("airsquadron", tag) == 0)
                                {
                                    e = new WPPXNA.Elements.AirSquadron();
                                }
                                else
                                {
                                    if (ciC.Compare("game", tag) == 0)
                                    {
                                        // The "game" tag yields a GameNode, so a saved game tree
                                        // is rooted at whatever element carries this name.
                                        e = new WPPXNA.Elements.GameNode();
                                    }
                                    else
                                    {
                                        if (ciC.Compare("locationlist", tag) == 0)
                                        {
                                            e = new WPPXNA.Elements.LocationList();
                                        }
                                        else
                                        {
                                            if (ciC.Compare("routelist", tag) == 0)
                                            {
                                                e = new WPPXNA.Elements.RouteList();
                                            }
                                            else
                                            {
                                                // Resolution steps from the engine namespace are
                                                // built by the same lookup, so they can be nested in
                                                // saved trees alongside game elements.
                                                if (ciC.Compare("AIPlanASP", tag) == 0)
                                                {
                                                    e = new WPPXNA.Engine.Resolution.AIPlanASP();
                                                }
                                                else
                                                {
                                                    if (ciC.Compare("AIPlanSAB", tag) == 0)
                                                    {
                                                        e = new WPPXNA.Engine.Resolution.AIPlanSAB();
                                                    }
                                                    else
                                                    {
                                                        if (ciC.Compare("PrepDay", tag) == 0)
                                                        {
                                                            e = new WPPXNA.Engine.Resolution.PrepDay();
                                                        }
                                                        else
                                                        {
                                                            if (ciC.Compare("ResolveAirtoAir", tag) == 0)
                                                            {
                                                                e = new WPPXNA.Engine.Resolution.ResolveAirtoAir();
                                                            }
                                                            else
                                                            {
                                                                if (ciC.Compare("ResolveAirToBase", tag) == 0)
                                                                {
                                                                    e = new WPPXNA.Engine.Resolution.ResolveAirToBase();
                                                                }
                                                                else
                                                                {
                                                                    if (ciC.Compare("ResolveAirToShip", tag) == 0)
                                                                    {
                                                                        e = new WPPXNA.Engine.Resolution.ResolveAirToShip();
                                                                    }
                                                                    else
                                                                    {
                                                                        if (ciC.Compare("ResolveASPBattle", tag) == 0)
                                                                        {
                                                                            e = new WPPXNA.Engine.Resolution.ResolveASPBattle();
                                                                        }
                                                                        else
                                                                        {
                                                                            if (ciC.Compare("ResolveInvasion", tag) == 0)
                                                                            {
                                                                                e = new WPPXNA.Engine.Resolution.ResolveInvasion();
                                                                            }
                                                                            else
                                                                            {
                                                                                if (ciC.Compare("ResolveShipToShip", tag) == 0)
                                                                                {
                                                                                    e = new WPPXNA.Engine.Resolution.ResolveShipToShip();
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (ciC.Compare("ResolveSurfaceAction", tag) == 0)
                                                                                    {
                                                                                        e = new WPPXNA.Engine.Resolution.ResolveSurfaceAction();
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (ciC.Compare("ResolveSurfaceTorpedoAttack", tag) == 0)
                                                                                        {
                                                                                            e = new WPPXNA.Engine.Resolution.ResolveSurfaceTorpedoAttack();
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if (ciC.Compare("ResolveWrapASP", tag) == 0)
                                                                                            {
                                                                                                e = new WPPXNA.Engine.Resolution.ResolveWrapASP();
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (ciC.Compare("ResolveWrapSAB", tag) == 0)
                                                                                                {
                                                                                                    e = new WPPXNA.Engine.Resolution.ResolveWrapSAB();
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    if (ciC.Compare("WrapDay", tag) == 0)
                                                                                                    {
                                                                                                        e = new WPPXNA.Engine.Resolution.WrapDay();
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if (ciC.Compare("WrapTurn", tag) == 0)
                                                                                                        {
                                                                                                            e = new WPPXNA.Engine.Resolution.WrapTurn();
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            if (ciC.Compare("TestNetResolve", tag) == 0)
                                                                                                            {
                                                                                                                e = new WPPXNA.Engine.Resolution.TestNetResolve();
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                // The short codes ATA, ATS, STS and StSTorpedo build
                                                                                                                // battle classes whose names differ from the tag.
                                                                                                                // ParseBinaryStream relies on binaryTag member names
                                                                                                                // matching these strings.
                                                                                                                if (ciC.Compare("ATA", tag) == 0)
                                                                                                                {
                                                                                                                    e = new WPPXNA.Engine.Resolution.AtABattle();
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    if (ciC.Compare("ATS", tag) == 0)
                                                                                                                    {
                                                                                                                        e = new WPPXNA.Engine.Resolution.AtSBattle();
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        if (ciC.Compare("STS", tag) == 0)
                                                                                                                        {
                                                                                                                            e = new WPPXNA.Engine.Resolution.StSBattle();
                                                                                                                        }
                                                                                                                        else
                                                                                                                        {
                                                                                                                            if (ciC.Compare("StSTorpedo", tag) == 0)
                                                                                                                            {
                                                                                                                                e = new WPPXNA.Engine.Resolution.StSTorpedoAttack();
                                                                                                                            }
                                                                                                                            else
                                                                                                                            {
                                                                                                                                if (ciC.Compare("UserSettings", tag) == 0)
                                                                                                                                {
                                                                                                                                    e = new WPPXNA.Elements.UserSettings();
                                                                                                                                }
                                                                                                                                else
                                                                                                                                {
                                                                                                                                    if (ciC.Compare("BattleReport", tag) == 0)
                                                                                                                                    {
                                                                                                                                        e = new WPPXNA.Elements.BattleReport();
                                                                                                                                    }
                                                                                                                                    else
                                                                                                                                    {
                                                                                                                                        if (ciC.Compare("BattleParticipant", tag) == 0)
                                                                                                                                        {
                                                                                                                                            e = new WPPXNA.Elements.BattleParticipant();
                                                                                                                                        }
                                                                                                                                        else
                                                                                                                                        {
                                                                                                                                            if (ciC.Compare("navalgun", tag) == 0)
                                                                                                                                            {
                                                                                                                                                e = new WPPXNA.Elements.NavalGun();
                                                                                                                                            }
                                                                                                                                            else
                                                                                                                                            {
                                                                                                                                                if (ciC.Compare("AirSquadronList", tag) == 0)
                                                                                                                                                {
                                                                                                                                                    e = new WPPXNA.Elements.AirSquadronList();
                                                                                                                                                }
                                                                                                                                                else
                                                                                                                                                {
                                                                                                                                                    if (ciC.Compare("BattleList", tag) == 0)
                                                                                                                                                    {
                                                                                                                                                        e = new WPPXNA.Elements.BattleList();
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Each call returns a new instance; no element is shared between calls.
            return e;
        }

        /// <summary>
        /// Created by each entry point and set to null once closed. The FileStream partial parse
        /// leaves it open here after a successful find.
        /// </summary>
        private System.Xml.XmlReader reader;

        /// <summary>
        /// Holds only the recognized elements that are still open. Unknown and self-closing
        /// elements are never pushed, so the top is always the element that should receive the next
        /// child.
        /// </summary>
        private System.Collections.Generic.Stack<WPPXNA.Elements.Element> tagStack;

        /// <summary>
        /// The first element created during the current parse. It is never replaced later in the
        /// same parse, so it is what the parse returns.
        /// </summary>
        private WPPXNA.Elements.Element rootElement;

        private void PushElement(WPPXNA.Elements.Element e)
        {
            tagStack.Push(e);
        }

        private void PopElement()
        {
            tagStack.Pop();
        }

        /// <summary>
        /// Moving to the attributes leaves the reader on the last attribute, where Name and
        /// IsEmptyElement describe the attribute rather than the element. Callers therefore read
        /// both before calling this. Each name and value is passed to the element as strings, in
        /// document order.
        /// </summary>
        private void HandleAttributes(WPPXNA.Elements.Element e)
        {
            if (reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    e.SetAttribute(reader.Name, reader.Value);
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is open, either before the root starts or after it has closed.
        /// </summary>
        private WPPXNA.Elements.Element currentElement
        {
            get
            {
                if (tagStack.Count > 0)
                {
                    return tagStack.Peek();
                }

                return null;
            }
        }

        /// <summary>
        /// An element met while the stack is empty, for example a second top-level element in a
        /// fragment, is neither the root nor attached to it, so it is lost from the result.
        /// Children of unknown elements attach to the nearest recognized open ancestor instead.
        /// </summary>
        private void AddToTree(WPPXNA.Elements.Element e)
        {
            if (rootElement == null)
            {
                rootElement = e;
            }

            if (currentElement != null)
            {
                currentElement.AddChild(e);
            }
        }

        private void HandleElement()
        {
            // Read before HandleAttributes moves the reader. A self-closing tag such as <ship/>
            // produces no EndElement node, so pushing it would leave it open and swallow later
            // siblings as its children.
            bool hasEndTag = !reader.IsEmptyElement;
            // The name is also taken before the attributes are walked, for the same reason.
            WPPXNA.Elements.Element e = MakeElement(reader.Name.ToString());

            if (e != null)
            {
                HandleAttributes(e);
                AddToTree(e);

                // Self-closing elements are added to the tree but never become a parent.
                if (hasEndTag)
                {
                    PushElement(e);
                }
            }
        }

        /// <summary>
        /// Pops only when the end tag names the open element. End tags of skipped, unrecognized
        /// elements leave the stack as it is, also when it is empty.
        /// </summary>
        private void HandleEndElement()
        {
            WPPXNA.Elements.Element e = currentElement;
            if (e != null)
            {
                if (ciC.Compare(reader.Name.ToString(), e.tag) == 0)
                {
                    PopElement();
                }
            }
        }

        /// <summary>
        /// Resets the root and stack so a factory can be reused for another parse. Only start and
        /// end tags drive the tree; text, CDATA and other node kinds are read past and ignored.
        /// </summary>
        protected WPPXNA.Elements.Element ParseCurrentReader()
        {
            rootElement = null;
            tagStack = new System.Collections.Generic.Stack<WPPXNA.Elements.Element>();

            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            {
                                HandleElement();
                                break;
                            }

                        case System.Xml.XmlNodeType.EndElement:
                            {
                                HandleEndElement();
                                break;
                            }
                    }
                }

                // A reader made from a caller's stream does not close that stream by default,
                // while a reader made from a file name closes its own file here.
                reader.Close();
                reader = null;
            }
            catch (System.Exception e)
            {
                e.ToString();
                // Any failure while reading, such as malformed XML or an error thrown from
                // SetAttribute, discards the whole tree. The caller gets null rather than a partly
                // built root.
                rootElement = null;
                reader.Close();
                reader = null;
            }

            return rootElement;
        }

        /// <summary>
        /// Create is outside any try, so a bad stream argument throws to the caller. Errors during
        /// reading are turned into null by ParseCurrentReader.
        /// </summary>
        public WPPXNA.Elements.Element Parse(System.IO.Stream stream)
        {
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            // Fragment level accepts input with more than one top-level element, though AddToTree
            // keeps only the first in the returned tree.
            settings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            reader = System.Xml.XmlReader.Create(stream, settings);
            return ParseCurrentReader();
        }

        /// <summary>
        /// Unlike the stream overload, failures from Create, such as a missing file, also come back
        /// as null. Callers cannot tell a missing file from a malformed one.
        /// </summary>
        public WPPXNA.Elements.Element Parse(string fileName)
        {
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            settings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            try
            {
                reader = System.Xml.XmlReader.Create(fileName, settings);
                return ParseCurrentReader();
            }
            catch
            {
                return null;
            }
        }

        // stops after parsing root node
        public WPPXNA.Elements.Element PartialParseRootOnly(string fileName)
        {
            // The stack is reset but never pushed in this method, so AddToTree only records the
            // root and adds no parent link.
            rootElement = null;
            tagStack = new System.Collections.Generic.Stack<WPPXNA.Elements.Element>();
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            settings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            // Create sits outside the try, so a missing or locked file throws to the caller
            // instead of returning null.
            reader = System.Xml.XmlReader.Create(fileName, settings);

            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            {
                                // Unrecognized leading elements are passed over until a known tag
                                // appears. The reader is closed before the root is returned, so the
                                // file is let go.
                                WPPXNA.Elements.Element e = MakeElement(reader.Name.ToString());
                                if (e != null)
                                {
                                    HandleAttributes(e);
                                    AddToTree(e);
                                    reader.Close();
                                    reader = null;
                                    // Only the root's attributes are set; its children are never
                                    // read, so the returned element has no child nodes.
                                    return e;

                                }
                                break;
                            }
                    }
                }

                // Reached when the file holds no recognized element at all, and rootElement is
                // then still null.
                reader.Close();
                reader = null;
            }
            catch (System.Exception e)
            {
                e.ToString();
                reader.Close();
                reader = null;
                // Errors before a known tag is found yield null.
                rootElement = null;
            }

            return rootElement;
        }

        /// <summary>
        /// Same as the file-name overload, for an already open file stream, except that the reader
        /// is left open when the root is found.
        /// </summary>
        public WPPXNA.Elements.Element PartialParseRootOnly(System.IO.FileStream stream)
        {
            rootElement = null;
            tagStack = new System.Collections.Generic.Stack<WPPXNA.Elements.Element>();
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            settings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            // Like the stream Parse, this reader does not close the caller's FileStream, which
            // stays open in all outcomes.
            reader = System.Xml.XmlReader.Create(stream, settings);

            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            {
                                WPPXNA.Elements.Element e = MakeElement(reader.Name.ToString());
                                if (e != null)
                                {
                                    HandleAttributes(e);
                                    AddToTree(e);
                                    // The reader stays in the reader field, positioned just past
                                    // the root's start tag. It is not closed until another entry
                                    // point on this factory replaces the field.
                                    return e;
                                }

                                break;
                            }
                    }
                }

                // With no recognized element, the reader is closed and null is returned, while the
                // caller's stream stays open.
                reader.Close();
                reader = null;
            }
            catch (System.Exception e)
            {
                e.ToString();
                reader.Close();
                reader = null;
                rootElement = null;
            }

            return rootElement;
        }

        // Binary serialization code:
        public WPPXNA.Elements.Element ParseBinaryStream(System.IO.Stream bstream)
        {
            // The BinaryReader is not disposed here, so bstream stays open for the caller and for
            // ReadNode.
            System.IO.BinaryReader breader = new System.IO.BinaryReader(bstream);
            // Reads two bytes as a little-endian unsigned value. ToString on the enum gives the
            // member name that MakeElement matches. A value with no named member prints as digits,
            // which match no tag, so the result is null.
            WPPXNA.Elements.binaryTag thetag = (WPPXNA.Elements.binaryTag)breader.ReadUInt16();
            WPPXNA.Elements.Element e = MakeElement(thetag.ToString());
            if (e != null)
            {
                // The element receives the same reader and this factory, so anything it reads
                // further continues from the bytes after the tag.
                e.ReadNode(breader, this);
            }

            // For an unknown code nothing past the two tag bytes is consumed, and null is
            // returned.
            return e;
        }
    }
}
