/*
 * Collects OCR results in insertion order. Add appends without checks, so duplicates stay, and
 * OcredList returns the live list.
 */
using System.Collections.Generic;
using Mivolix.OCR;

namespace Mivolix.OCR
{
	public class OcredDataList
	{
		private List<OcredObject> _list;
		public List<OcredObject> OcredList
		{
			get
			{
				return this._list;
			}
			private set
			{
				this._list = value;
			}
		}

		public OcredDataList()
		{
			this.OcredList = new List<OcredObject>();
		}

		public void Add(OcredObject obj)
		{
			this._list.Add(obj);
		}
	}
}
