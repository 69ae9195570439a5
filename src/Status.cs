namespace EvleVo.Data
{
	/// <summary>
	/// Sample status codes, as stored in ANALYSISHEADER.Status and in the settings; DiaUtils
	/// names them.
	/// </summary>
	public enum Status
	{
		Gross,
		RawIntensity,
		Ratio,
		StdRatio,
		CorrRatio,
		AnaHConc,
		CorrAnaHConc,
		AnaConc,
		StdConc
	}
}
