/*
 * Formats the current local date and time with culture short patterns.
 */
using System;

public class Generate
{
	private Generate()
	{}

	public static String TimeStamp
	{
		get
		{
			return DateTime.Now.ToShortDateString()
				+" : "+DateTime.Now.ToShortTimeString();
		}
	}
}
