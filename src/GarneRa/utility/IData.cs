namespace GarneRa.utility
{
    /// <summary>
    /// One row of a data file, filled from its fields (see Utils.LoadTextData).
    /// </summary>
    public interface IData
    {
        void ParseData(string[] _data);
    }
}
