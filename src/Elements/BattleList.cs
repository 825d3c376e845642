/*
 * Holds Battle objects in a public List under the element name "BattleList" and exposes them
 * through IList<Battle>. Adding through Add or the ICollection Add skips nulls, while AddChild
 * adds whatever the cast gives. WriteChildren writes a count followed by each battle's own node,
 * and PostProcess sets IsProcessed after the base work. Through an IList reference, IndexOf,
 * Insert, RemoveAt and CopyTo throw NotImplementedException.
 */
using System.Collections.Generic;
using WPPXNA.Engine.Resolution;
using System.IO;

namespace WPPXNA.Elements
{
    public class BattleList:Element,IList<Battle>
    {
        /// <summary>
        /// False from construction until PostProcess has run.
        /// </summary>
        public bool IsProcessed;
        public List<Battle> battles = new List<Battle>();

        public BattleList()
            :
            base("BattleList")
        {
            IsProcessed = false;
        } // constructor

        public override void PostProcess()
        {
            base.PostProcess();
            IsProcessed = true;
        }

        /// <summary>
        /// The `as` cast yields null for an element that isn't a Battle, and that null is added to
        /// the list.
        /// </summary>
        public override void AddChild(Element child)
        {
            battles.Add(child as Battle);
        }

        protected override void WriteChildren(BinaryWriter writer)
        {
            // The count is written as 16 bits, so only its low 16 bits survive. The nodes follow
            // in list order.
            writer.Write((ushort)battles.Count);
            foreach (Battle b in battles)
            {
                // Each entry writes itself, so a null entry would throw here.
                b.WriteNode(writer);
            }
        }

        public void Clear()
        {
            battles.Clear();
        }

        public void Add(Battle item)
        {
            if (item != null)
            {
                battles.Add(item);
            }
        }

        public int Count
        {
            get { return battles.Count; }
        }

        /// <summary>
        /// These members are reached only through an IList&lt;Battle&gt; reference and always
        /// throw.
        /// </summary>
        int IList<Battle>.IndexOf(Battle battle)
        {
            throw new System.NotImplementedException("ShipGroup doesnt implement IndexOf");
        }

        void IList<Battle>.Insert(int index, Battle battle)
        {
            throw new System.NotImplementedException("ShipGroup doesnt implement Insert");
        }

        void IList<Battle>.RemoveAt(int index)
        {
            throw new System.NotImplementedException("ShipGroup doesnt implement RemoveAt");
        }

        /// <summary>
        /// Reading by index always returns null; setting by index replaces the entry there.
        /// </summary>
        Battle IList<Battle>.this[int index]
        {
            get
            {
                return null;
            }
            set
            {
                battles[index] = value;
            }
        }

        void ICollection<Battle>.Add(Battle item)
        {
            if (item != null)
            {
                battles.Add(item);
            }
        }

        void ICollection<Battle>.Clear()
        {
            battles.Clear();
        }

        bool ICollection<Battle>.Contains(Battle item)
        {
            return battles.Contains(item);
        }

        void ICollection<Battle>.CopyTo(Battle[] array, int arrayIndex)
        {
            throw new System.NotImplementedException("ShipGroup doesnt implement CopyTo");
        }

        bool ICollection<Battle>.Remove(Battle item)
        {
            return battles.Remove(item);
        }

        int ICollection<Battle>.Count
        {
            get { return battles.Count; }
        }

        /// <summary>
        /// Reports the list as writable, which matches Add, Remove and Clear.
        /// </summary>
        bool ICollection<Battle>.IsReadOnly
        {
            get { return false; }
        }

        IEnumerator<Battle> IEnumerable<Battle>.GetEnumerator()
        {
            return battles.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return battles.GetEnumerator();
        }
    }
}
