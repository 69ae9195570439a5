namespace EvleVo.Data
{
	/// <summary>
	/// ANALYSISHEADER.Type: a repeat measurement, or the sample's result that follows its repeats.
	/// </summary>
	public enum eAnaType
	{
		eAnaStd = 0,
		eAnaSmpl = 1
	}
}
