/*
 * Reads one pickup row from string columns by fixed position: type id, name, value, selection
 * probability and unlock height in meters.
 */
using UnityEngine;
using System;
using System.Globalization;
using GarneRa.utility;

namespace CannonRun
{
	public class PickupData : IData
	{
		private const int DATA_TYPE = 0;
		private const int DATA_NAME = 1;
		private const int DATA_VALUE = 2;
		private const int DATA_PROBABILITY = 3;
		private const int DATA_METER = 4;

		public Pickup.PickupType Type { get; private set; }
		public int Value { get; private set; }
		public string Name { get; private set; }
		public float Probablity { get; set; }
		public float Meter { get; set; }
		
		public void ParseData(string[] _data)
		{
			// The type column is an integer cast straight to the enum.
			Type = (Pickup.PickupType)int.Parse(_data[DATA_TYPE].Trim());
			Name = _data[DATA_NAME].Trim();
			Value = int.Parse(_data[DATA_VALUE].Trim());
			// Parsed with the invariant culture, so a value such as 0.5 reads the same under any
			// device locale; a malformed column throws.
			Probablity = float.Parse(_data[DATA_PROBABILITY].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture);
			Meter = float.Parse(_data[DATA_METER].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture);
		}
	}
}
