/*
 * Maps DepersonDataSourceEntity to the DepersonDataSource table, with a unique Code column.
 */
using ASP.Deperson.Logic.DomainModel;

namespace ASP.Deperson.Logic.DataAccess.Mappings
{
	public class DepersonDataSourceMap : EntityBaseMap<DepersonDataSourceEntity>
	{
		public DepersonDataSourceMap()
			: base("DepersonDataSource")
		{
			Map(x => x.Code)
				.Unique();
		}
	}
}
