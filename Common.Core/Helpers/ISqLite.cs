/*
 * Supplies the SQLite connection that repositories resolve through DependencyService and share.
 */
using SQLite;
 
namespace Common.Core.Helpers
{
	public interface ISqLite
	{
		SQLiteConnection Connection { get; }
	}
}
