/// <summary>
/// Holds one process-wide static hashtable, which stays null until code assigns it.
/// </summary>
internal class Registry
{
	static internal System.Collections.Hashtable Entries;
}
