namespace SeldaDor.Utility
{
	/// <summary>
	/// アルゴリズム
	/// </summary>
	public interface ISedAlgorithm
	{
		/// <summary>
		/// Computes the result items for the given edit graph.
		/// </summary>
		SedResultItem[] Calculate( IEditGraph editGraph);
	}
}
