using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace WPPXNA.Elements
{
    /// <summary>
    /// Base of every node in the game model. It holds the tag, name, ID, side and nationality,
    /// the child list, and the XML and binary serialization that TagFactory reads back.
    /// Binary node layout: [u16 binaryTag][attributes][u16 child count][children].
    /// </summary>
    public class Element
    {
        /// <summary>
        /// Element name in XML and key for LookupTag; equals a TagFactory.MakeElement key.
        /// </summary>
        public readonly string tag;

        /// <summary>
        /// Display and lookup name, from the XML "name" attribute. Null when not set.
        /// </summary>
        public string name;

        /// <summary>
        /// Unique per element in a game tree; 0 means "none".
        /// </summary>
        public uint ID;

        /// <summary>
        /// Backing field of side; read directly by some callers.
        /// </summary>
        public sides _side;

        /// <summary>
        /// Backing field of Nationality.
        /// </summary>
        public nationality _nationality;

        /// <summary>
        /// Marker set on a whole subtree by FlagTree.
        /// </summary>
        public int flag;

        /// <summary>
        /// Child elements in document order.
        /// </summary>
        public List<Element> children = new List<Element>();

        private Element _parent;

        /// <summary>
        /// The element this one was added to, or null.
        /// </summary>
        public Element Parent
        {
            get { return _parent; }
            protected set { _parent = value; }
        }

        /// <summary>
        /// Case-insensitive comparer used for tag and attribute names.
        /// </summary>
        protected static readonly System.Collections.CaseInsensitiveComparer ciCompare = new System.Collections.CaseInsensitiveComparer();

        private Dictionary<string, string> _attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Element(string tag)
        {
            this.tag = tag;
        }

        /// <summary>
        /// The side this element belongs to.
        /// </summary>
        public virtual sides side
        {
            get { return _side; }
            set { _side = value; }
        }

        /// <summary>
        /// The navy this element belongs to.
        /// </summary>
        public nationality Nationality
        {
            get { return _nationality; }
            set { _nationality = value; }
        }

        #region tree

        /// <summary>Adds a child and makes this element its parent.</summary>
        public virtual void AddChild(Element child)
        {
            children.Add(child);
            child.Parent = this;
        }

        /// <summary>
        /// Removes the child if present; an absent child is ignored.
        /// </summary>
        public virtual void RemoveChild(Element child)
        {
            if (children.Remove(child))
            {
                child.Parent = null;
            }
        }

        /// <summary>
        /// True when _tag names this element's tag (case-insensitive).
        /// </summary>
        public virtual bool IsTagType(string _tag)
        {
            return ciCompare.Compare(_tag, tag) == 0;
        }

        /// <summary>
        /// Runs once after a whole tree is loaded: post-processes every child, in order.
        /// </summary>
        public virtual void PostProcess()
        {
            foreach (Element child in children.ToArray())
            {
                child.PostProcess();
            }
        }

        /// <summary>
        /// Stores flag on this element and every descendant.
        /// </summary>
        public void FlagTree(int flag)
        {
            this.flag = flag;
            foreach (Element child in children)
            {
                child.FlagTree(flag);
            }
        }

        /// <summary>
        /// Unlinks this subtree from the rest of the model. The base only recurses; subclasses
        /// add their own unlinking. The caller removes the top element from its parent.
        /// </summary>
        public virtual void DisconnectFromTree()
        {
            foreach (Element child in children.ToArray())
            {
                child.DisconnectFromTree();
            }
        }

        /// <summary>
        /// Numbers this element and its subtree in pre-order, starting at 1 (0 means none).
        /// </summary>
        public void AssignIDsToElmentTree()
        {
            AssignIDs(1);
        }

        private uint AssignIDs(uint next)
        {
            ID = next++;
            foreach (Element child in children)
            {
                next = child.AssignIDs(next);
            }
            return next;
        }

        /// <summary>
        /// The top of the tree as a GameNode, or null when the top is not a GameNode.
        /// </summary>
        public GameNode GetRootAsGameNode()
        {
            Element e = this;
            while (e.Parent != null)
            {
                e = e.Parent;
            }
            return e as GameNode;
        }

        /// <summary>
        /// Binary code of a tag; binaryTag.none when the tag has none.
        /// </summary>
        public static binaryTag LookupTag(string tag)
        {
            binaryTag bt;
            return Enum.TryParse(tag, true, out bt) ? bt : binaryTag.none;
        }

        #endregion

        #region attributes

        /// <summary>
        /// Stores the raw pair for GetAttribute and sets name, side and nationality.
        /// </summary>
        public virtual void SetAttribute(string AttrName, string AttrValue)
        {
            _attributes[AttrName] = AttrValue;
            if (ciCompare.Compare(AttrName, "name") == 0)
            {
                name = AttrValue;
            }
            else if (ciCompare.Compare(AttrName, "side") == 0)
            {
                Enum.TryParse(AttrValue, true, out _side);
            }
            else if (ciCompare.Compare(AttrName, "nationality") == 0)
            {
                Enum.TryParse(AttrValue, true, out _nationality);
            }
        }

        /// <summary>
        /// The raw value stored by SetAttribute, or "" when the name was never set.
        /// </summary>
        public string GetAttribute(string name)
        {
            string value;
            return _attributes.TryGetValue(name, out value) ? value : "";
        }

        #endregion

        #region XML

        /// <summary>Writes the element, its attributes and its children as XML.</summary>
        public virtual void WriteNode(XmlWriter writer)
        {
            writer.WriteStartElement(tag);
            WriteAttributes(writer);
            WriteChildren(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes only the Element fields: name when set, side and nationality when not None.
        /// </summary>
        protected virtual void WriteAttributes(XmlWriter writer)
        {
            WriteAttributeNameValue(writer, "name", name);
            if (_side != sides.None)
            {
                WriteAttributeNameValue(writer, "side", _side.ToString());
            }
            if (_nationality != nationality.None)
            {
                WriteAttributeNameValue(writer, "nationality", _nationality.ToString());
            }
        }

        /// <summary>
        /// Writes name="value"; a null value is skipped.
        /// </summary>
        protected virtual void WriteAttributeNameValue(XmlWriter writer, string AttrName, string AttrValue)
        {
            if (AttrValue != null)
            {
                writer.WriteAttributeString(AttrName, AttrValue);
            }
        }

        protected virtual void WriteChildren(XmlWriter writer)
        {
            foreach (Element child in children)
            {
                child.WriteNode(writer);
            }
        }

        #endregion

        #region binary

        /// <summary>Writes the element in binary: its tag code, attributes and children.</summary>
        public virtual void WriteNode(BinaryWriter writer)
        {
            writer.Write((ushort)LookupTag(tag));
            WriteAttributes(writer);
            WriteChildren(writer);
        }

        /// <summary>
        /// Writes ID (u32), name ("" for null), side and nationality (a byte each).
        /// </summary>
        protected virtual void WriteAttributes(BinaryWriter writer)
        {
            writer.Write(ID);
            writer.Write(null != name ? name : "");
            writer.Write((byte)_side);
            writer.Write((byte)_nationality);
        }

        /// <summary>
        /// Reads what WriteAttributes wrote, in the same order.
        /// </summary>
        protected virtual void ReadAttributes(BinaryReader reader)
        {
            ID = reader.ReadUInt32();
            string s = reader.ReadString();
            name = s.Length > 0 ? s : null;
            _side = (sides)reader.ReadByte();
            _nationality = (nationality)reader.ReadByte();
        }

        /// <summary>
        /// Writes a ushort count, then each child. Children whose tag has no binary code are left
        /// out, since they could not be read back.
        /// </summary>
        protected virtual void WriteChildren(BinaryWriter writer)
        {
            List<Element> coded = new List<Element>();
            foreach (Element child in children)
            {
                if (LookupTag(child.tag) != binaryTag.none)
                {
                    coded.Add(child);
                }
            }
            writer.Write((ushort)coded.Count);
            foreach (Element child in coded)
            {
                child.WriteNode(writer);
            }
        }

        /// <summary>
        /// Reads this node's attributes and children; the leading tag code was already read.
        /// </summary>
        public virtual void ReadNode(BinaryReader reader, WPPXNA.Parser.TagFactory factory)
        {
            ReadAttributes(reader);
            int count = reader.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                binaryTag code = (binaryTag)reader.ReadUInt16();
                Element child = factory.MakeElement(code.ToString());
                if (child == null)
                {
                    throw new InvalidDataException("Unknown binary tag " + (ushort)code);
                }
                child.ReadNode(reader, factory);
                AddChild(child);
            }
        }

        /// <summary>
        /// Writes this tree in binary to stream; the stream is left open.
        /// </summary>
        public void WriteToBinaryStream(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            WriteNode(writer);
            writer.Flush();
        }

        #endregion
    }
}
