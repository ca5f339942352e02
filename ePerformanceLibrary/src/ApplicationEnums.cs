namespace ePerformance.Library
{
	//An enumerated value to handle the various actions that can be performed on the cache;
	public enum ActionType
	{
		/// <summary>
		/// These are the actions available on a cache: listing it or deleting it.
		/// </summary>
		ENUM,
		DEL
	}

	//Enumerated values for the cache-type being handled:
	public enum CacheType
	{
		TMPFILES,
		COOKIES,
		HISTORY
	}	

	//An enumerated value to handle the various units of size to be displayed:
	public enum SizeEnum
	{
		Bytes,
		KB,
		MB,
		GB,
		TB,
		/// <summary>
		/// BestFit sits after the fixed units, so it is not one of them.
		/// </summary>
		BestFit
	}

	//An enumerated value to handle the various units of connection-speed to be displayed:
    enum SpeedEnum
	{
		Kbps,
		Mbps,
		Gbps
	}
}
