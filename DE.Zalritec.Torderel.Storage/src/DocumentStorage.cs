namespace DE.Zalritec.Torderel.Storage
{
	/// <summary>
	/// Imported with "using static" by the agent's status view model; the storage models live in
	/// DE.Zalritec.Torderel.Storage.Models.
	/// </summary>
	public static class DocumentStorage
	{
	}
}
