/*
 * JSON array node backed by a list. Reading an index out of range returns a lazy placeholder node,
 * and writing one appends. String keys are ignored, so Add and string-indexed writes also append.
 * The node can be printed as compact or indented text, or written in binary form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

namespace SimpleJSON
{
	public class JSONArray : JSONNode, IEnumerable
    {
		private List<JSONNode> m_List = new List<JSONNode>();

		/// <summary>
		/// For example, with 2 items, this[5] = x stores x at index 2, not index 5.
		/// </summary>
		public override JSONNode this[int aIndex]
		{
			get
			{ 
				if (aIndex<0 || aIndex >= m_List.Count)
					return new JSONLazyCreator(this);
				return m_List[aIndex];
			}
			set
			{
				if (aIndex<0 || aIndex >= m_List.Count)
					m_List.Add(value);
				else
					m_List[aIndex] = value;
			}
		}
        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this); }
            set { m_List.Add(value); }
        }
		public override int Count
		{
			get { return m_List.Count; }
		}
		
		public override void Add(string aKey, JSONNode aItem)
		{
			m_List.Add(aItem);
		} 
		public override JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= m_List.Count)
				return null;
			var tmp = m_List[aIndex];
			m_List.RemoveAt(aIndex);
			return tmp;
		}
		/// <summary>
		/// Returns aNode whether or not it was found in the list.
		/// </summary>
		public override JSONNode Remove (JSONNode aNode)
		{
			m_List.Remove (aNode);
			return aNode;
		}
        public override IEnumerable<JSONNode> Childs {
            get {
                foreach (JSONNode N in m_List) {
                    yield return N;
                }
            }
        }
        public IEnumerator GetEnumerator()
        {
            foreach (JSONNode N in m_List)
                yield return N;
        }
        public override string ToString()
        {
            string s = "[ ";
            foreach (JSONNode N in m_List)
            {
                if (s.Length > 2) s += ", ";
                s += N.ToString();
            }
            s += " ]";
            return s;
        }
		/// <summary>
		/// The length check only skips the comma before the first item, because s is still "[ " at
		/// that point. Each item goes on its own line, indented three spaces more than aPrefix.
		/// </summary>
		public override string ToString(string aPrefix)
		{
			string s = "[ ";
			foreach (JSONNode N in m_List)
			{
				if (s.Length > 3) s += ", ";
				s += "\n" + aPrefix + "   ";
				s += N.ToString(aPrefix+"   ");
			}
			s += "\n" + aPrefix + "]";
			return s;
		}

		/// <summary>
		/// Writes the Array tag byte, then the item count as a 4-byte int, then each child in
		/// order.
		/// </summary>
		public override void Serialize (System.IO.BinaryWriter aWriter)
		{
			aWriter.Write((byte)JSONBinaryTag.Array);
			aWriter.Write(m_List.Count);
			for( int i=0; i < m_List.Count; i++ )
				m_List[i].Serialize(aWriter);
		}
	}
}
