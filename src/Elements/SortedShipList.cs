using System.Collections;
using System.Collections.Generic;

namespace WPPXNA.Elements
{
    /// <summary>
    /// A plain list of ships kept sorted by Ship.Type, heaviest first; ships of one type keep the
    /// order they were added in. Unlike ShipGroup it never touches a ship's currentGroup, so it
    /// can hold ships for reports and battle lines without taking them out of their groups.
    /// </summary>
    public class SortedShipList : IList<Ship>
    {
        private List<Ship> _ships = new List<Ship>();

        /// <summary>Ships afloat.</summary>
        public uint NumShips
        {
            get
            {
                uint count = 0;
                foreach (Ship s in _ships)
                {
                    if (!s.IsSunk)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>Carriers (CV and CVL) afloat.</summary>
        public uint NumCarriers
        {
            get
            {
                uint count = 0;
                foreach (Ship s in _ships)
                {
                    if (!s.IsSunk && s.IsCarrier)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>Null for an index out of range, as ShipGroup does.</summary>
        public Ship this[int index]
        {
            get { return index >= 0 && index < _ships.Count ? _ships[index] : null; }
            set { _ships[index] = value; }
        }

        /// <summary>Inserts before the first ship of a higher type.</summary>
        public void Add(Ship item)
        {
            int index = _ships.Count;
            for (int i = 0; i < _ships.Count; i++)
            {
                if (_ships[i].Type > item.Type)
                {
                    index = i;
                    break;
                }
            }
            _ships.Insert(index, item);
        }

        public int Count { get { return _ships.Count; } }
        public bool IsReadOnly { get { return false; } }

        public int IndexOf(Ship item)
        {
            return _ships.IndexOf(item);
        }

        public void Insert(int index, Ship item)
        {
            _ships.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _ships.RemoveAt(index);
        }

        public void Clear()
        {
            _ships.Clear();
        }

        public bool Contains(Ship item)
        {
            return _ships.Contains(item);
        }

        public void CopyTo(Ship[] array, int arrayIndex)
        {
            _ships.CopyTo(array, arrayIndex);
        }

        public bool Remove(Ship item)
        {
            return _ships.Remove(item);
        }

        public IEnumerator<Ship> GetEnumerator()
        {
            return _ships.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _ships.GetEnumerator();
        }
    }
}
