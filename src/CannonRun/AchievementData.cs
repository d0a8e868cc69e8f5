/*
 * Holds one achievement definition built from a row of text fields. ParseData reads the fields by
 * fixed position, trims each one and converts the numeric ones. CurrentSteps is the only property
 * that callers can write, and ParseData never sets it.
 */
namespace CannonRun
{
    using I2.Loc;

    /************************************************************************
    //
    //Class Name : AchievementData
    //
    ***********************************************************************/
    public class AchievementData
    {
		#region CONST FIELDS

		/// <summary>
		/// These are column positions within the array passed to ParseData. The row needs at least
		/// ten entries (indexes 0 to 9), or ParseData throws IndexOutOfRangeException.
		/// </summary>
		const int DATA_ACHIEVEMENT_ID = 0;
		const int DATA_ACHIEVEMENT_NAME = 1;
		const int DATA_ACHIEVEMENT_TRIGGER_STATE = 2;
		const int DATA_ACHIEVEMENT_TRIGGER1 = 3;
		const int DATA_ACHIEVEMENT_TRIGGER_VALUE1 = 4;
		const int DATA_ACHIEVEMENT_TRIGGER2 = 5;
		const int DATA_ACHIEVEMENT_TRIGGER_VALUE2 = 6;
		const int DATA_ACHIEVEMENT_VISIBLE = 7;
		const int DATA_ACHIEVEMENT_INCREMENTAL = 8;
		const int DATA_ACHIEVEMENT_DESCRIPTION = 9;

		#endregion

		#region PROPERTIES

		public string Id { get; private set; }
		public string Name { get; private set; }
        public string State { get; private set; }
        public string Trigger1 { get; private set; }
        public int TriggerValue1 { get; private set; }
        public string Trigger2 { get; private set; }
        public int TriggerValue2 { get; private set; }
		public bool Visible { get; private set; }
        public bool Incremental { get; private set; }
        public string Description { get; private set; }
        public int CurrentSteps { get; set; }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Each field is trimmed before use, so " 5 " parses as 5. int.Parse throws FormatException
        /// on an empty or non-numeric value in a numeric column, and any properties assigned before
        /// that point keep their new values.
        /// </summary>
        public void ParseData(string[] _achievementData)
        {
            Id = _achievementData[DATA_ACHIEVEMENT_ID].Trim();
            Name = _achievementData[DATA_ACHIEVEMENT_NAME].Trim();
            State = _achievementData[DATA_ACHIEVEMENT_TRIGGER_STATE].Trim();

            Trigger1 = _achievementData[DATA_ACHIEVEMENT_TRIGGER1].Trim();
            TriggerValue1 = int.Parse(_achievementData[DATA_ACHIEVEMENT_TRIGGER_VALUE1].Trim());

            Trigger2 = _achievementData[DATA_ACHIEVEMENT_TRIGGER2].Trim();
            TriggerValue2 = int.Parse(_achievementData[DATA_ACHIEVEMENT_TRIGGER_VALUE2].Trim());

            // Any number above zero means true: "1" or "3" gives true, while "0" or "-1" gives
            // false.
            Visible = int.Parse(_achievementData[DATA_ACHIEVEMENT_VISIBLE].Trim()) > 0;
            Incremental = int.Parse(_achievementData[DATA_ACHIEVEMENT_INCREMENTAL].Trim()) > 0;
            Description = _achievementData[DATA_ACHIEVEMENT_DESCRIPTION].Trim();
        }

        #endregion
    }
}
