/*
 * Reads one juice-level row from string columns by fixed position. When each row is chained to the
 * previous one, it keeps a running total of the value needed across levels.
 */
using UnityEngine;
using System;
using GarneRa.utility;

namespace CannonRun
{
	public class JuiceData : IData
	{
		private const int DATA_LEVEL = 0;
		private const int DATA_VALUE_NEEDED = 1;
		private const int DATA_ITEM_UNLOCK = 2;
		private const int DATA_PICKUP_ID = 3;

		public int Level { get; private set; }
		public float ValueNeeded { get; private set; }
		public float AccumulatedValue { get; private set; }
		public string ItemUnlock { get; private set; }
		public int PickupId { get; private set; }
		
		public void ParseData(string[] _data)
		{
			Level = int.Parse(_data[DATA_LEVEL].Trim());
			// The column is parsed as an integer, so a decimal value throws even though the
			// property is a float.
			ValueNeeded = int.Parse(_data[DATA_VALUE_NEEDED].Trim());
			ItemUnlock = _data[DATA_ITEM_UNLOCK].Trim();
			PickupId = int.Parse(_data[DATA_PICKUP_ID].Trim());
		}

		public void CalcAccumulatedValue(JuiceData _data)
		{
			if(_data != null) {
				// Example: a first row needing 10 gets 10; the next, needing 20, gets 0 + 10 + 20
				// = 30.
				AccumulatedValue += _data.AccumulatedValue + ValueNeeded;
				return;
			}
			AccumulatedValue = ValueNeeded;
		}
	}
}
