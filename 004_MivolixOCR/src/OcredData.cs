/*
 * Holds OCR results keyed by string. Add assigns through the indexer, so an existing key has its
 * object replaced instead of throwing.
 */
using System.Collections.Generic;
using Mivolix.OCR;

namespace Mivolix.OCR
{
	public class OcredData
	{
		private Dictionary<string, OcredObject> _dictionary;
		public Dictionary<string, OcredObject> OcredDictionary
		{
			get
			{
				return this._dictionary;
			}
			private set
			{
				this._dictionary = value;
			}
		}

		public OcredData()
		{
			this.OcredDictionary = new Dictionary<string, OcredObject>();
		}

		public void Add(string key, OcredObject obj)
		{
			this._dictionary[key] = obj;
		}
	}
}
