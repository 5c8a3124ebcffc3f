/*
 * Holds achievement stats as a string-to-float dictionary so they can be serialized, and copies
 * them to and from the live dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Tether
{
	[System.Serializable]
	public class AchiveStatsSaveData
	{
		public Dictionary<string, float> dataDic;

		public AchiveStatsSaveData()
		{
		}

		public void copyFrom(Dictionary<string, float> rawData)
		{
			// The dictionary is created on the first copy, so later copies add to what is already
			// stored.
			if(dataDic == null) { dataDic = new Dictionary<string, float>(); }
			foreach(KeyValuePair<string, float> pair in rawData)
			{
				// Dictionary.Add throws on a key that is already present, so copying the same key
				// twice fails.
				dataDic.Add(pair.Key, pair.Value);
			}
		}

		public void copyTo(Dictionary<string, float> dic)
		{
			// Adds every stored pair into dic, so dic must not already contain any of these keys.
			foreach(KeyValuePair<string, float> pair in dataDic)
			{
				dic.Add(pair.Key, pair.Value);
			}
		}
	}
}
