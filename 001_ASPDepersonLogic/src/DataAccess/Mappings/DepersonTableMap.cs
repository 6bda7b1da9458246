/*
 * Maps DepersonTableEntity to the DepersonTable table, storing OriginalValueType through its
 * custom type and DataSource as a DataSource_id reference.
 */
using ASP.Deperson.Logic.DomainModel;
using ASP.Deperson.Logic.Types;

namespace ASP.Deperson.Logic.DataAccess.Mappings
{
	public class DepersonTableMap : EntityBaseMap<DepersonTableEntity>
	{
		public DepersonTableMap()
			: base("DepersonTable")
		{
			Map(x => x.OriginalValueType)
				.CustomType<OriginalValueType>();

			Map(x => x.OriginalValue);

			Map(x => x.DepersonValue);

			References(x => x.DataSource, "DataSource_id");
		}
	}
}
