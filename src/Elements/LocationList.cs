/*
 * Collects the location elements among its children and offers them as an IList<Location>.
 * PostProcess appends each child tagged "location" to the locations linked list, and the list
 * interface members work on that linked list, not on the children. GetLocationByName searches the
 * children directly, so it can answer before PostProcess has run. The interface is implemented
 * explicitly, so callers reach those members only through an IList<Location>,
 * ICollection<Location> or IEnumerable reference.
 */
using System;
using System.Collections.Generic;

namespace WPPXNA.Elements
{
    public class LocationList : Element, IList<Location>
    {
        /// <summary>
        /// Filled by PostProcess and by ICollection.Add; the positions seen through the indexer
        /// follow insertion order.
        /// </summary>
        protected LinkedList<Location> locations = new LinkedList<Location>();
        public LocationList()
            : base("locationlist")
        {
        }
        #region public methods
        /// <summary>
        /// Both name and tag are matched with ciCompare. The first match wins, and null comes back
        /// when no child matches.
        /// </summary>
        public Location GetLocationByName(string name)
        {
            Location location = null;
            foreach (Element e in this.children)
            {
                if (ciCompare.Compare(e.name, name) == 0 &&
                     ciCompare.Compare(e.tag, "location") == 0)
                {
                    location = e as Location;
                    break;
                }
            }
            return location;
        }
        /// <summary>
        /// Base post-processing runs before the copy. Each call appends again, with no check for
        /// entries already present.
        /// </summary>
        public override void PostProcess()
        {
            base.PostProcess();
            foreach (Element el in this.children)
            {
                if (ciCompare.Compare(el.tag, "location") == 0)
                {
                    this.locations.AddLast(el as Location);
                }
            }
        }
        #endregion
        #region IList<Location> Members
        int IList<Location>.IndexOf(Location loc)
        {
            throw new NotImplementedException("ShipGroup doesnt implement IndexOf");
        }

        void IList<Location>.Insert(int index, Location loc)
        {
            throw new NotImplementedException("ShipGroup doesnt implement Insert");
        }

        void IList<Location>.RemoveAt(int index)
        {
            throw new NotImplementedException("ShipGroup doesnt implement RemoveAt");
        }

        /// <summary>
        /// A linked list has no random access, so the getter counts nodes from First: index 2 takes
        /// two steps. An index below zero or past the end yields null instead of throwing.
        /// </summary>
        Location IList<Location>.this[int index]
        {
            get
            {
                Location locationAtIndex = null;
                int i = 0;
                LinkedListNode<Location> node = locations.First;
                while (node != null)
                {
                    if (i == index)
                    {
                        locationAtIndex = node.Value;
                        break;
                    }
                    node = node.Next;
                    i += 1;
                }
                return locationAtIndex;
            }
            // The setter walks the list the same way and replaces the location at index.
            set
            {
                LinkedListNode<Location> node = locations.First;
                for (int i = 0; i != index && node != null; i++)
                {
                    node = node.Next;
                }
                node.Value = value;
            }
        }

        #endregion
        #region ICollection<Location> Members

        /// <summary>
        /// Null items are ignored, so Add never puts a null into the list.
        /// </summary>
        void ICollection<Location>.Add(Location item)
        {
            if (item != null)
            {
                locations.AddLast(item);
            }
        }

        void ICollection<Location>.Clear()
        {
            locations.Clear();
        }

        bool ICollection<Location>.Contains(Location item)
        {
            return locations.Contains(item);
        }

        void ICollection<Location>.CopyTo(Location[] array, int arrayIndex)
        {
            throw new NotImplementedException("ShipGroup doesnt implement CopyTo");
        }

        /// <summary>
        /// Removes the first node equal to item and reports whether one was found.
        /// </summary>
        bool ICollection<Location>.Remove(Location item)
        {
            return locations.Remove(item);
        }

        int ICollection<Location>.Count
        {
            get
            {
                return locations.Count;
            }
        }

        bool ICollection<Location>.IsReadOnly
        {
            get { return false; }
        }

        #endregion
        #region IEnumerable<Location> Members

        IEnumerator<Location> IEnumerable<Location>.GetEnumerator()
        {
            return locations.GetEnumerator();
        }

        #endregion
        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return locations.GetEnumerator();
        }

        #endregion
    }
}
